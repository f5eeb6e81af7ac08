using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Ogutucu.Tests
{
    /// <summary>The heap in the running game: digging with every tool, grinding, buying the next tool.</summary>
    public class YiginOyunTestleri
    {
        // The number on the line after a label ("1.234" → 1234; "a  /  b" → a).
        static long Sayi(List<string> ekran, string etiket)
        {
            int i = ekran.IndexOf(etiket);
            Assert.True(i >= 0 && i + 1 < ekran.Count, etiket + " yok:\n" + string.Join("\n", ekran));
            return long.Parse(ekran[i + 1].Split('/')[0].Trim().Replace(".", ""), CultureInfo.InvariantCulture);
        }

        // The Tab window's exact totals and the HUD's load, read with the window open.
        static (long yuk, long kalan, long kirpinti, long ogutulen, List<string> e) Pencere(Oyun o, string once)
        {
            var e = o.Ekran(once + "\nbas Tab\nbekle 0.2");
            o.Yaz("bas Tab\nbekle 0.2");
            return (Sayi(e, "ÇANTA"), Sayi(e, "YIĞINDA KALAN"), Sayi(e, "KIRPINTI"), Sayi(e, "ÖĞÜTÜLEN"), e);
        }

        [Fact]
        public void HerAletYiginaYurununceDesteBasinaCarpaniKadarAlirOgutucuKirpintiVerir()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            // Gifts and the golden deck off (they change Kalan at random); scrap ×10, prices ×0.1,
            // grinder ×4 and digging ×3: the settings' own range, so a few loads unlock every tool.
            o.Yaz("bekle 0.5\ntikla Anahtar_hediyeAcik\ntikla Sekme_oyun\nbekle 0.1\nyaz verimKat 1000\nyaz bedelKat 10\n" +
                  "yaz ogutucuKat 400\nyaz toplamaKat 300\ntikla Anahtar_altinAcik\nbekle 0.1\ntikla YAYINA HAZIRIM\nbekle 0.2");
            // At the start the heap is out of reach: a click takes nothing.
            var p0 = Pencere(o, "sol 0\nbekle 0.3");
            Assert.Equal((0L, OyunDurumu.CUKUR_DOLU), (p0.yuk, p0.kalan));

            // W walks to the heap; one grab of the hand is one bundle of 500.
            var el = Pencere(o, "tut W 3.2\nbekle 3.3\nsol 0\nbekle 0.4");
            Assert.Equal((500L, OyunDurumu.CUKUR_DOLU - 500), (el.yuk, el.kalan));
            // Holding fills the bag (5.000); back to the grinder, E empties it and it is ground into scrap.
            var dolu = Pencere(o, "sol 2.5\nbekle 2.6");
            Assert.Equal((5000L, OyunDurumu.CUKUR_DOLU - 5000), (dolu.yuk, dolu.kalan));
            var ogut = Pencere(o, "tut S 3.2\nbekle 3.4\nbas E\nbekle 3");
            Assert.Equal(0L, ogut.yuk);
            Assert.InRange(ogut.ogutulen, 4900, 5000);              // still grinding the last bundles
            Assert.InRange(ogut.kirpinti, ogut.ogutulen - 2, ogut.ogutulen + 1);   // Verim 1 (10 % × 10)

            // Shovel and bucket bought with that scrap (250 + 3.000), chosen with 2 and 3.
            o.Yaz("bas Tab\nbekle 0.2\ntikla Al_kurek\ntikla Al_kova\nbekle 0.1\nbas Tab\nbekle 0.2");
            var kurek = Pencere(o, "bas Digit2\ntut W 3.2\nbekle 3.3\nsol 0\nbekle 1.5");
            Assert.Contains("KÜREK", kurek.e);
            Assert.True(kurek.yuk > 0 && kurek.yuk % 600 == 0, "kürek " + kurek.yuk);
            Assert.Equal(OyunDurumu.CUKUR_DOLU - 5000 - kurek.yuk, kurek.kalan);
            var kova = Pencere(o, "bas Digit3\nbekle 0.1\nsol 0\nbekle 1.5");
            Assert.Contains("KOVA", kova.e);
            Assert.True(kova.yuk > kurek.yuk && (kova.yuk - kurek.yuk) % 2500 == 0, "kova " + kova.yuk);
            Assert.Equal(kurek.kalan - (kova.yuk - kurek.yuk), kova.kalan);

            // The bucket's load ground: the layer the dig reached (the top of a full heap, 100'lük) fills.
            var ikinci = Pencere(o, "tut S 3.2\nbekle 3.4\nbas E\nbekle 3");
            Assert.InRange(ikinci.ogutulen, 5000 + kova.yuk * 9 / 10, 5000 + kova.yuk);
            string[] katman = OyunDurumu.KatmanAd.Select(k => ikinci.e[ikinci.e.IndexOf(k) + 1]).ToArray();
            Assert.Equal(new[] { "%0,00", "%0,00", "%0,00", "%0,00" }, katman.Take(4));
            Assert.NotEqual("%0,00", katman[4]);

            // The vacuum (25.000) takes 15.000 a bundle.
            o.Yaz("bas Tab\nbekle 0.2\ntikla Al_vakum\nbekle 0.1\nbas Tab\nbekle 0.2");
            var vakum = Pencere(o, "bas Digit4\ntut W 3.2\nbekle 3.3\nsol 0.3\nbekle 1");
            Assert.Contains("VAKUM", vakum.e);
            Assert.True(vakum.yuk > 0 && vakum.yuk % 15000 == 0, "vakum " + vakum.yuk);
            Assert.Equal(ikinci.kalan - vakum.yuk, vakum.kalan);

            string log = o.Bitir();
            Assert.DoesNotContain("Exception", log);
            Assert.DoesNotContain("Warning:", log);
        }
    }

    /// <summary>The heap's rules, in process: a YiginCizici on a flat 10 × 10 m fill 3 m high (so the
    /// surface is 3 m × Kalan / Baslangic and the layer bands lie at 15/35/55/75 % of its height).</summary>
    [Collection("Durum")]
    public class YiginTestleri : IDisposable
    {
        const float KARE = 1f / 60f;
        readonly GameObject kok;
        readonly YiginCizici y;
        static readonly Vector3 ORTA = new Vector3(0f, 3f, 0f), UZAK = new Vector3(3f, 3f, 3f);

        public YiginTestleri()
        {
            Oyun.MotorBaslat();
            OyunDurumu.Sifirla();
            kok = new GameObject("Yigin_Test");
            y = kok.AddComponent<YiginCizici>();
            var dolgu = new GameObject("Yigin_Dolgu_K0");
            dolgu.transform.SetParent(kok.transform, false);
            var m = new Mesh { name = "Dolgu" };
            m.vertices = new[] { new Vector3(-5, 3, -5), new Vector3(-5, 3, 5), new Vector3(5, 3, 5), new Vector3(5, 3, -5),
                                 new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5) };
            m.triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 };
            m.RecalculateBounds();
            dolgu.AddComponent<MeshFilter>().sharedMesh = m;
            dolgu.AddComponent<MeshRenderer>();
            y.Hazirla(dolgu);
            Kare(1);
        }

        public void Dispose() { UnityEngine.Object.Destroy(kok); Motor.Kare(KARE); }

        static void Kare(float sn) { for (int i = 0; i < Mathf.CeilToInt(sn / KARE); i++) Motor.Kare(KARE); }

        float Isin(Vector3 p)
        {
            Assert.True(y.zemin.Raycast(new Ray(new Vector3(p.x, 10f, p.z), Vector3.down), out RaycastHit h, 20f));
            return h.point.y;
        }

        [Fact]
        public void KazOraliYuzeyiIndirirTabanaInmezAlinanlariVerir()
        {
            Assert.True(y.Hazir);
            Assert.Equal(0f, y.tabanY, 3);
            Assert.Equal(3f, y.Yuzey(ORTA), 3);
            int toplam = y.Toplam;

            var s = y.Kaz(ORTA, 0.75f, 0.24f, 26);
            Assert.True(s.deste > 0 && s.deste <= 26 && s.deger > 0, $"deste {s.deste} değer {s.deger}");
            Assert.Equal(4, s.katman);                                  // the top of a full heap
            Assert.Equal(s.deste, y.SonAlinan.Count);
            Assert.All(y.SonAlinan, a => Assert.True(a.Item2 >= 0 && a.Item2 < 5 && a.Item3 >= 0 && a.Item3 < 3));
            Assert.Equal(toplam - s.deste, y.Toplam);
            Assert.Equal(2.76f, y.Yuzey(ORTA), 2);                        // sunk where dug …
            Assert.Equal(3f, y.Yuzey(UZAK), 3);                           // … and nowhere else
            Kare(0.2f);
            Assert.Equal(y.Yuzey(ORTA), Isin(ORTA), 2);                   // rays hit the heap where it is
            var iki = y.Kaz(ORTA, 0.75f, 0.24f, 3);
            Assert.True(iki.deste <= 3);
            Assert.Equal(iki.deste, y.SonAlinan.Count);

            // Dug on and on, it stops at the floor: no money there, layer 0, nothing for the drone or the gold.
            for (int i = 0; i < 20; i++) { y.Kaz(ORTA, 0.75f, 0.24f, 26); Assert.True(y.Yuzey(ORTA) >= y.tabanY); }
            Assert.Equal(y.tabanY, y.Yuzey(ORTA), 4);
            var bos = y.Kaz(ORTA, 0.05f, 0.24f, 26);          // the bowl's floor only
            Assert.Equal((0L, 0), (bos.deger, bos.katman));
            Assert.False(y.ParaVar(ORTA));
            Assert.True(y.ParaVar(UZAK));
            Assert.False(y.ParaVar(new Vector3(8f, 0f, 0f)));            // outside the pit
            for (int i = 0; i < 20; i++)
            {
                Vector3 a = y.AlanNoktasi();
                Assert.True(y.Alan.min.x <= a.x && a.x <= y.Alan.max.x && y.Alan.min.z <= a.z && a.z <= y.Alan.max.z);
                Assert.Equal(y.Yuzey(a), a.y, 4);
            }

            // Kalan falls (the player's Topla, a gift's YigindanSil): the whole surface falls with it, at once.
            OyunDurumu.YigindanSil(OyunDurumu.Baslangic / 2);
            Assert.Equal(1.5f, y.Yuzey(UZAK), 2);
            Kare(0.2f);
            Assert.Equal(1.5f, Isin(UZAK), 2);
            OyunDurumu.YigindanSil(OyunDurumu.Kalan);
            Assert.Equal(y.tabanY, y.Yuzey(UZAK), 4);
            Assert.False(y.ParaVar(UZAK));
        }

        [Fact]
        public void KaziDokulKopanDesteleriKaziNoktasindanDisariSavurur()
        {
            var dk = kok.AddComponent<Dokulme>();
            dk.Kur(y, null, null);
            dk.KaziDokul(ORTA, 0.75f, 2);                                // the bucket's dig, as OyuncuKontrol.Kaz calls it
            Assert.True(dk.DesteSayi > 0);
            foreach (object g in (IList)typeof(Dokulme).GetField("govdeler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dk))
            {
                if ((bool)g.GetType().GetField("yaprak").GetValue(g)) continue;
                Vector3 p = (Vector3)g.GetType().GetField("p").GetValue(g) - ORTA, v = (Vector3)g.GetType().GetField("v").GetValue(g);
                Assert.True(p.x * v.x + p.z * v.z > 0f, $"deste {p} hız {v}");
            }
        }

        [Fact]
        public void OgutucusuzDronKazdiginiBirakipOgutur()
        {
            // A gift drone set up with no grinder (Kur allows it): it digs, then drops the load where it is.
            var d = new GameObject("Dron").AddComponent<DronTasiyici>();
            d.transform.SetParent(kok.transform, false);
            d.transform.position = new Vector3(0f, 5f, 0f);
            d.hediyeDronu = true;
            d.Kur(y, null);
            Kare(4f);
            Assert.True(OyunDurumu.Ogutulen > 0);
        }

        [Fact]
        public void DesteYagmuruYiginiGecikmeyleYukseltir()
        {
            OyunDurumu.YigindanSil(OyunDurumu.Baslangic / 2);
            Assert.Equal(1.5f, y.Yuzey(UZAK), 2);
            y.Kaz(ORTA, 0.75f, 0.24f, 26);
            // As HediyeEylem does for a Deste Yağmuru: YiginaEkle, then HedefGuncelle(1.4).
            OyunDurumu.YiginaEkle(OyunDurumu.Baslangic / 4);
            y.HedefGuncelle(1.4f);
            Assert.Equal(1.5f, y.Yuzey(UZAK), 2);
            Assert.Equal(2.25f, y.HedefYuzey(UZAK), 2);
            float cukurHedef = y.HedefYuzey(ORTA);    // where rain aims in a crater: the rise fills it too
            Kare(1.3f);
            Assert.False(y.DolguYukseliyor);
            Assert.Equal(1.5f, y.Yuzey(UZAK), 2);
            Kare(0.4f);
            Assert.True(y.DolguYukseliyor);
            float ara = y.Yuzey(UZAK);
            Assert.InRange(ara, 1.5f, 2.2f);
            Kare(3f);
            Assert.False(y.DolguYukseliyor);
            Assert.Equal(2.25f, y.Yuzey(UZAK), 2);
            Assert.Equal(2.25f, Isin(UZAK), 2);
            Assert.Equal(cukurHedef, y.Yuzey(ORTA), 2);
        }

        [Fact]
        public void YenileKalaniHemenOkumazYeniTurdaDoluYiginaYukselir()
        {
            // A round ended with money left (Tur Biter): HediyeEylem calls Yenile and only then YeniTur sets Kalan.
            y.Kaz(ORTA, 0.75f, 0.24f, 26);
            y.Yenile();
            Assert.Empty(y.SonAlinan);
            Assert.Equal(0, y.Toplam);
            OyunDurumu.YeniTur(false);
            Assert.Equal(y.tabanY, y.Yuzey(UZAK), 3);                    // it rises, not jumps
            Kare(3.5f);
            Assert.False(y.DolguYukseliyor);
            Assert.Equal(3f, y.Yuzey(UZAK), 2);
            Assert.Equal(3f, y.Yuzey(ORTA), 2);                          // no crater left
            Assert.True(y.Toplam > 0);                                   // bundles strewn again
        }

        [Fact]
        public void KatmanAtKisilirVeArtarKalipKotuIndekstePasGecer()
        {
            Assert.Equal(0, y.KatmanAt(-50f));
            Assert.Equal(4, y.KatmanAt(50f));
            int once = 0;
            for (float h = -1f; h <= 5f; h += 0.05f) { int k = y.KatmanAt(h); Assert.True(k >= once && k <= 4); once = k; }
            // Bands hold the layers' shares of the volume (15/20/20/20/25 %): on a flat fill, of its height.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, new[] { 0.4f, 0.5f, 1.1f, 1.7f, 2.3f }.Select(h => y.KatmanAt(h)));

            foreach (var (k, c) in new[] { (-1, 0), (5, 0), (0, -1), (0, 4) }) Assert.False(y.Kalip(k, c, out _));
            y.desteBoy = 2f;
            Assert.True(y.Kalip(4, 3, out Matrix4x4 m));
            Assert.Equal(8f, m.determinant, 3);                          // the template includes desteBoy
        }
    }
}
