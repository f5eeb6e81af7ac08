using System;
using System.IO;
using System.Text.RegularExpressions;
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
            Assert.Contains("AYARLAR", ekran);
        }

        // -kk_yavas adds 26 ms to every frame: the measurement log reads the real rate, about 1000/26 ≈ 38 fps.
        [Fact]
        public void OlcumYavasAnahtariylaGercekFpsYazar()
        {
            using var o = new Oyun(null, "-kk_varsayilan", "-kk_yavas");
            string log = o.Yaz("bekle 5").Bitir();
            var fps = Regex.Match(log, @"KK ölçüm: fps (\d+)[.,]\d");
            Assert.True(fps.Success, log);
            Assert.True(int.Parse(fps.Groups[1].Value) < 45, fps.Value);
        }

        // -kk_otodeneme DIR: one screenshot a tool after digging with it at the heap, a last one, then the game quits.
        [Fact]
        public void OtoDenemeHerAletleKazipEkranGoruntusuAlirVeKapanir()
        {
            // Gifts of the offline demo viewers switched off first (a saved setting), so that none empties the pit.
            string veri = Oyun.YeniVeri(), klasor = Path.Combine(veri, "kareler");
            using (var ayar = new Oyun(veri)) ayar.Ekran("bekle 0.3\ntikla Anahtar_hediyeAcik\ntikla YAYINA HAZIRIM\nbekle 0.2");
            using var o = new Oyun(veri, "-kk_otodeneme", klasor);
            o.Yaz("bekle 120");
            Assert.True(o.KendiKapanir(TimeSpan.FromSeconds(110)), "oyun kendiliğinden kapanmadı");
            string log = o.Cikti;
            Assert.Contains("KK otodeneme: bitti", log);
            foreach (var ad in new[] { "el", "kurek", "kova", "vakum" })
                Assert.DoesNotMatch($"otodeneme: {ad} alet \\d, yük 0/", log);
            Assert.DoesNotContain("Warning:", log);
            foreach (var ad in new[] { "0_menu", "1_el", "2_kurek", "3_kova", "4_vakum", "5_son" })
            {
                byte[] png = File.ReadAllBytes(Path.Combine(klasor, ad + ".png"));
                Assert.Equal(0x89, png[0]);
                Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
            }
        }
    }
}
