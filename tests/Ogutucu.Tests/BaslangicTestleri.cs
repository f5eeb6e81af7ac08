using Xunit;

namespace Ogutucu.Tests
{
    public class BaslangicTestleri
    {
        [Fact]
        public void OyunBaslarVeEkranHudVeMenuyuGosterir()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            var ekran = o.Ekran("bekle 0.5");
            string log = o.Bitir();
            Assert.DoesNotContain("Exception", log);
            Assert.DoesNotContain("Warning:", log);
            Assert.Contains("KK: aletler birinci kişi ele taşındı: 3", log);
            Assert.Contains("Y I Ğ I N D A    K A L A N", ekran);
            Assert.Contains("1.000.000.000", ekran);
            Assert.Contains("0  /  5.000", ekran);
            Assert.Contains("AYARLAR", ekran);
        }
    }
}
