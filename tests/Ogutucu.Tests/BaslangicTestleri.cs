using System.Linq;
using Xunit;

namespace Ogutucu.Tests
{
    public class BaslangicTestleri
    {
        [Fact]
        public void OyunBaslarVeEkranHudGosterir()
        {
            var o = Oyun.Oyna("bekle 0.5\nekran\ncik", null, "-kk_varsayilan");
            Assert.DoesNotContain("Exception", o.Cikti);
            Assert.DoesNotContain("Warning:", o.Cikti);
            Assert.Contains("KK: aletler birinci kişi ele taşındı: 3", o.Cikti);
            var ekran = o.Ekranlar.Single();
            Assert.Contains("Y I Ğ I N D A    K A L A N", ekran);
            Assert.Contains("1.000.000.000", ekran);
            Assert.Contains("0  /  5.000", ekran);
            Assert.Contains("AYARLAR", ekran);
        }
    }
}
