/*
 * Drives the whole game through command scripts and checks the on-screen texts, which Oyun.Ekran
 * returns as a list of lines. Each test builds an Oyun, mostly with -kk_varsayilan, and runs
 * scripts step by step: clicks by name, key presses and holds, typed values and waits in seconds.
 * A value is read as the line a fixed distance after its label, through Sonra. The script
 * constants are joined in order, so HediyeKapat must come before Basla. Every test ends with
 * Bitir, which fails the test if the game's log shows a problem.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Ogutucu.Tests
{
    /// <summary>The game's screens (OyunArayuz) in the running game: HUD, settings menu, upgrade window, board,
    /// notices and the how-to table.</summary>
    public class ArayuzTestleri
    {
        // Gift actions off (so random demo gifts can't change the heap or the tool), then play starts.
        const string HediyeKapat = "bekle 0.3\ntikla Anahtar_hediyeAcik\n";
        /// <summary>
        /// Basla has no trailing newline, so any script appended after it must begin with one, as
        /// the upgrade test does with "\nbas Tab".
        /// </summary>
        const string Basla = "tikla YAYINA HAZIRIM\nbekle 0.2";
        // Walk to the heap, dig by hand, walk back to the grinder.
        const string Kaz = "tut W 2\nbekle 2.1\nsol 3\nbekle 3.1\ntut S 2\nbekle 2.1";

        /// <summary>The n-th line after the first line that is <paramref name="ad"/>.</summary>
        static string Sonra(List<string> e, string ad, int n = 1)
        {
            // IndexOf takes only the first match, so a label shown twice gives the earlier copy.
            // The failure message lists every line so that a missing label can be diagnosed. If n
            // runs past the end of the list, the indexer throws instead of asserting.
            int i = e.IndexOf(ad);
            Assert.True(i >= 0, "yok: " + ad + "\n" + string.Join("\n", e));
            return e[i + n];
        }

        /// <summary>Quits the game; every command found what it named and nothing threw.</summary>
        static void Bitir(Oyun o)
        {
            string log = o.Bitir();
            // The log is prefixed with a newline so that a "? " marker on its very first line is
            // caught as well as one after any line break.
            Assert.DoesNotContain("\n? ", "\n" + log);
            Assert.DoesNotContain("Exception", log);
        }

        static long Sayi(string s) => long.Parse(s.Replace(".", ""));

        [Fact]
        public void HudYiginWinYukVeIpucuGosterir_OgutucuyeBosaltinca()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            var e = o.Ekran(HediyeKapat + Basla);
            // Fresh defaults are one billion in the heap, WIN 0 of 5, an empty bag of 5.000 with
            // the bare hand as tool, and no unload hint yet.
            Assert.Equal("1.000.000.000", Sonra(e, "Y I Ğ I N D A    K A L A N"));
            Assert.Equal("0/5", Sonra(e, "WIN"));
            Assert.Equal("0  /  5.000", Sonra(e, "ÇANTA"));
            Assert.Equal("EL", Sonra(e, "ÇANTA", 2));
            Assert.DoesNotContain("E: öğütücüye boşalt", e);

            e = o.Ekran(Kaz);
            // The bag line reads "<load>  /  5.000" with two spaces on each side. The group
            // captures the load in its dotted form so it can later be matched verbatim in the
            // grinder text.
            var yuk = Regex.Match(Sonra(e, "ÇANTA"), @"^([\d.]+)  /  5\.000$");
            Assert.True(yuk.Success, Sonra(e, "ÇANTA"));
            long a = Sayi(yuk.Groups[1].Value);
            Assert.True(a > 0);
            // The amount dug leaves the heap exactly: a load of 1.234 must leave 999.998.766,
            // formatted with the same Turkish grouping the HUD uses.
            Assert.Equal((1_000_000_000 - a).ToString("N0", new System.Globalization.CultureInfo("tr-TR")), Sonra(e, "Y I Ğ I N D A    K A L A N"));
            Assert.Contains("E: öğütücüye boşalt", e);

            e = o.Ekran("bas E\nbekle 0.3");
            // E empties the whole load into the grinder, shown as the same dotted number, and the
            // bag drops back to 0.
            Assert.Contains(yuk.Groups[1].Value + " öğütücüde", e);
            Assert.Equal("0  /  5.000", Sonra(e, "ÇANTA"));
            Assert.DoesNotContain("E: öğütücüye boşalt", e);
            Bitir(o);
        }

        [Fact]
        public void Yukseltme_PencereVePanoKirpintiYetinceAlirYetmeyinceAlmaz()
        {
            // Ten times the scrap, so one small load pays for two upgrades.
            using var o = new Oyun(null, "-kk_varsayilan");
            // Tab opens the upgrade window, and Al_avuc tries to buy while there is no scrap.
            var e = o.Ekran(HediyeKapat + "tikla Sekme_oyun\nbekle 0.1\nyaz verimKat 1000\n" + Basla + "\nbas Tab\nbekle 0.2\ntikla Al_avuc\nbekle 0.1");
            // The window is open; no scrap: the card refuses and the level stays.
            Assert.Equal("0", Sonra(e, "KIRPINTI"));
            Assert.Contains("Elle bir seferde daha çok", e);
            Assert.Equal("0/8", Sonra(e, "Geniş Avuç"));

            // Tab closes the window again and the load is dug and emptied. Three seconds pass
            // before the mouse moves onto the board at (667, 40).
            e = o.Ekran("bas Tab\nbekle 0.2\n" + Kaz + "\nbas E\nbekle 3\nfare 667 40\nbekle 0.2");
            Assert.DoesNotContain("KIRPINTI", e);
            // Aimed at the board's first row within reach.
            Assert.Contains("Sol tık: Geniş Avuç yükselt", e);
            // The line after YÜKSELTMELER reads like "1.250 kırpıntı"; stripping the suffix and
            // the dots gives 1250.
            long once = Sayi(Sonra(e, "YÜKSELTMELER").Replace(" kırpıntı", ""));
            Assert.True(once >= 350, "kırpıntı " + once);

            // A left click on the aimed row buys one level without opening the window.
            e = o.Ekran("sol 0\nbekle 0.2");
            Assert.Equal("1/8", Sonra(e, "Geniş Avuç"));
            Assert.Equal("225", Sonra(e, "Geniş Avuç", 2));

            e = o.Ekran("bas Tab\nbekle 0.2\ntikla Al_eller\nbekle 0.1");
            Assert.Contains("KIRPINTI", e);
            // Each name appears more than once, so every occurrence is checked, not only the first
            // one Sonra would find. The second purchase raised Çevik Eller, and Geniş Avuç stays
            // at 1/8.
            Assert.All(e.Select((s, i) => (s, i)).Where(x => x.s == "Çevik Eller"), x => Assert.Equal("1/8", e[x.i + 1]));
            Assert.All(e.Select((s, i) => (s, i)).Where(x => x.s == "Geniş Avuç"), x => Assert.Equal("1/8", e[x.i + 1]));
            Bitir(o);
        }

        [Fact]
        public void AyarMenusu_AltiSekmeHerSatirTuruDegistirirEscYalnizOyundaKapatir()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            var e = o.Ekran("bekle 0.3\nbas Escape\nbekle 0.2");
            // Before YAYINA HAZIRIM, Esc leaves the menu open.
            foreach (var s in new[] { "AYARLAR", "GENEL", "OYUN", "EYLEMLER", "HEDİYELER", "OYUNCU", "SES" }) Assert.Contains(s, e);
            // A number row's current value sits four lines after its label.
            Assert.Equal("1 milyar", Sonra(e, "Başlangıç parası", 4));

            // Number row, typed: short form, below the minimum, unreadable; then − / +.
            e = o.Ekran("yaz baslangic 20m\nbekle 0.1");
            Assert.Equal("20 milyon", Sonra(e, "Başlangıç parası", 4));
            // 5m is below the 10 milyon floor, so the value is clamped to the floor and the
            // label's next line shows the limits.
            e = o.Ekran("yaz baslangic 5m\nbekle 0.1");
            Assert.Equal("Sınırlar: 10 milyon – 50 milyar", Sonra(e, "Başlangıç parası"));
            Assert.Equal("10 milyon", Sonra(e, "Başlangıç parası", 4));
            // Unreadable text keeps the clamped 10 milyon and puts Anlaşılmadı before the limits.
            e = o.Ekran("yaz baslangic abc\nbekle 0.1");
            Assert.Equal("Anlaşılmadı. Sınırlar: 10 milyon – 50 milyar", Sonra(e, "Başlangıç parası"));
            Assert.Equal("10 milyon", Sonra(e, "Başlangıç parası", 4));
            // Plus steps the start money from 10 to 20 milyon. Minus lowers the WIN target from 5
            // to 4, which the HUD's WIN counter shows at once as 0/4.
            e = o.Ekran("tikla Arti_baslangic\ntikla Eksi_whedef\nbekle 0.1");
            Assert.Equal("20 milyon", Sonra(e, "Başlangıç parası", 4));
            Assert.Equal("4", Sonra(e, "WIN hedefi", 4));
            Assert.Equal("0/4", Sonra(e, "WIN"));

            // Choice row through its list; on/off switch.
            e = o.Ekran("tikla Secim_nasil\nbekle 0.1");
            // The first two lines after the last "×" are the opened list's first two options.
            Assert.Equal(new[] { "Kapalı", "Kısa" }, e.Skip(e.LastIndexOf("×") + 1).Take(2));
            // S1 picks the second option, Kısa, and the switch click turns gift actions from Açık
            // to Kapalı.
            e = o.Ekran("tikla S1\ntikla Anahtar_hediyeAcik\nbekle 0.1");
            Assert.Equal("Kısa", Sonra(e, "Nasıl oynanır tablosu", 2));
            Assert.Equal("Kapalı", Sonra(e, "Hediye eylemleri", 2));

            // SES volume bar.
            e = o.Ekran("tikla Sekme_ses\nbekle 0.1\ntikla Eksi_sesAna\nbekle 0.1");
            // One minus step takes the main volume from %100 to %95 and leaves the Efektler row at
            // %100.
            Assert.Equal("%95", Sonra(e, "Ana ses", 4));
            Assert.Equal("%100", Sonra(e, "Efektler", 4));

            // Play starts: the button becomes DEVAM; Esc opens and closes the menu.
            e = o.Ekran("tikla YAYINA HAZIRIM\nbekle 0.2");
            Assert.DoesNotContain("AYARLAR", e);
            e = o.Ekran("bas Escape\nbekle 0.2");
            Assert.Contains("AYARLAR", e);
            // Once play has begun, Esc toggles the menu and the start button reads DEVAM.
            Assert.Contains("DEVAM", e);
            e = o.Ekran("bas Escape\nbekle 0.2");
            Assert.DoesNotContain("AYARLAR", e);
            Bitir(o);
        }

        [Fact]
        public void VarsayilanaDon_OnaydanSonraSekmeyiSifirlarVazgecBirakir()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            // Raises the WIN target from 5 to 6 and turns gift actions off, then asks to reset the
            // GENEL tab.
            var e = o.Ekran("bekle 0.3\ntikla Arti_whedef\ntikla Anahtar_hediyeAcik\ntikla Varsayilan\nbekle 0.1");
            Assert.Contains("EMİN MİSİNİZ?", e);
            Assert.Contains("GENEL sekmesindeki ayarlar varsayılan değerlere dönsün mü?", e);
            Assert.Contains("SIFIRLA", e);
            // Hayir closes the dialog, and both changes stay.
            e = o.Ekran("tikla Hayir\nbekle 0.1");
            Assert.DoesNotContain("EMİN MİSİNİZ?", e);
            Assert.Equal("6", Sonra(e, "WIN hedefi", 4));
            Assert.Equal("Kapalı", Sonra(e, "Hediye eylemleri", 2));
            // Evet restores the GENEL defaults: WIN target 5 and gift actions Açık.
            e = o.Ekran("tikla Varsayilan\nbekle 0.1\ntikla Evet\nbekle 0.1");
            Assert.Equal("5", Sonra(e, "WIN hedefi", 4));
            Assert.Equal("Açık", Sonra(e, "Hediye eylemleri", 2));
            Assert.Contains("GENEL: varsayılan değerler yüklendi", e);
            Bitir(o);
        }

        [Fact]
        public void HediyeSekmesi_SeciciIleKartVeElleBaglar()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            // Opens the picker for the Tur Biter action and filters the gift list by "gala".
            // Galaxy is still unbound, and an offer to bind the typed name by hand appears.
            var e = o.Ekran("bekle 0.3\ntikla Sekme_hediye\nbekle 0.1\ntikla Bagla_Bitir\nbekle 0.1\nyaz Ara gala\nbekle 0.1");
            Assert.Contains("→  Tur Biter", e);
            Assert.Equal("boşta", Sonra(e, "Galaxy"));
            Assert.Contains("+  “gala” adlı hediyeyi bağla", e);
            // Oge picks the first listed match, so Galaxy becomes Tur Biter's gift.
            e = o.Ekran("tikla Oge\nbekle 0.1");
            Assert.Equal("Galaxy", Sonra(e, "tur biter"));
            Assert.Contains("Galaxy → Tur Biter", e);

            // A gift bound elsewhere moves; a name not in the list is bound by hand.
            e = o.Ekran("tikla Bagla_Bitir\nbekle 0.1\nyaz Ara rose\nbekle 0.1\ntikla Oge\nbekle 0.1");
            Assert.Equal("Galaxy, Rose", Sonra(e, "tur biter"));
            // Rose leaves Deste Yağmuru, whose row keeps TikTok, and joins Tur Biter after Galaxy;
            // the notice names the action it came from.
            Assert.Equal("TikTok", Sonra(e, "yığına para yağar"));
            Assert.Contains("Rose artık Tur Biter (önce Deste Yağmuru)", e);
            // Elle binds the typed name as it stands and appends it after the two gifts already
            // bound.
            e = o.Ekran("tikla Bagla_Bitir\nbekle 0.1\nyaz Ara Kırmızı Araba\nbekle 0.1\ntikla Elle\nbekle 0.1");
            Assert.Equal("Galaxy, Rose, Kırmızı Araba", Sonra(e, "tur biter"));
            Bitir(o);
        }

        [Fact]
        public void Ayarlar_KaydedilipYeniOyundaGelir_VarsayilanAnahtariOkumaz()
        {
            // One data location is shared by all three games, so the saved settings carry over
            // between them.
            string veri = Oyun.YeniVeri();
            const string Hazir = "tikla YAYINA HAZIRIM\nbekle 0.3";
            using (var o = new Oyun(veri))
            {
                // Sets the WIN target to 7 and the how-to setting to Kısa through S1, before play
                // starts.
                var e = o.Ekran("bekle 0.3\nyaz whedef 7\ntikla Secim_nasil\nbekle 0.1\ntikla S1\n" + Hazir);
                Assert.Equal("0/7", Sonra(e, "WIN"));
                // "Kısa": the how-to table opens after YAYINA HAZIRIM.
                Assert.Contains("NASIL OYNANIR", e);
                Bitir(o);
            }
            using (var o = new Oyun(veri))
            {
                var e = o.Ekran("bekle 0.3");
                Assert.Equal("7", Sonra(e, "WIN hedefi", 4));
                Assert.Equal("Kısa", Sonra(e, "Nasıl oynanır tablosu", 2));
                Bitir(o);
            }
            // With -kk_varsayilan the same data is passed, but the saved 7 and Kısa are ignored
            // and the defaults 5 and Kapalı show.
            using (var o = new Oyun(veri, "-kk_varsayilan"))
            {
                var e = o.Ekran("bekle 0.3");
                Assert.Equal("5", Sonra(e, "WIN hedefi", 4));
                Assert.Equal("Kapalı", Sonra(e, "Nasıl oynanır tablosu", 2));
                Bitir(o);
            }
        }

        [Fact]
        public void NasilOynanirTablosu_DugmeOyunBaslayincaAcar()
        {
            using var o = new Oyun(null, "-kk_varsayilan");
            // Before play, the show-now button only explains that the table waits for YAYINA
            // HAZIRIM.
            var e = o.Ekran("bekle 0.3\ntikla Nasıl oynanır tablosunu şimdi göster\nbekle 0.1");
            Assert.Contains("Önce YAYINA HAZIRIM'a basın: tablo yayına hazır olunca gösterilir.", e);
            Assert.DoesNotContain("NASIL OYNANIR", e);
            // The setting is off: no table after YAYINA HAZIRIM.
            e = o.Ekran("tikla YAYINA HAZIRIM\nbekle 0.3");
            Assert.DoesNotContain("NASIL OYNANIR", e);
            // During play, the same button closes the menu and opens the table at once, even
            // though the setting is still off.
            e = o.Ekran("bas Escape\nbekle 0.2\ntikla Nasıl oynanır tablosunu şimdi göster\nbekle 0.3");
            Assert.DoesNotContain("AYARLAR", e);
            // Rows follow the table title in order: Yorum: katıl first, then yığına para yağar.
            Assert.Equal("Yorum: katıl", Sonra(e, "NASIL OYNANIR"));
            Assert.Equal("yığına para yağar", Sonra(e, "NASIL OYNANIR", 2));
            // Only actions with a bound gift get a row: "Tur Biter" has none.
            Assert.DoesNotContain("tur biter", e);
            Bitir(o);
        }
    }
}
