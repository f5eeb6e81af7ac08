/*
 * Keeps the game's settings as a registry of AyarTanim definitions and a gift-name-to-action
 * table, both persisted in PlayerPrefs. The static constructor builds the registry through T, S
 * and A, which add to Liste and index by key in sozluk. The first read (D) or write (Ata) triggers
 * Yukle. Yukle fills each value from its "pt2_" key, clamps it through Kirp, loads HediyeEslem,
 * then raises Degisti. Kisa, Yazi, SinirYazi and Coz turn values into Turkish display text and
 * parse shorthand input back. Starting with -kk_varsayilan sets Gecici, which stops every read and
 * write of stored data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Ogutucu
{
    public static class OyunAyar
    {
        /// <summary>
        /// Definitions in registration order, which is the order Yukle and SekmeyiSifirla walk
        /// them.
        /// </summary>
        public static readonly List<AyarTanim> Liste = new List<AyarTanim>();
        /// <summary>
        /// Lookup by key; T overwrites on a repeated key, so a duplicate would stay in Liste while
        /// only the later definition is reachable by key.
        /// </summary>
        static readonly Dictionary<string, AyarTanim> sozluk = new Dictionary<string, AyarTanim>();

        /// <summary>
        /// Prefix for every stored setting key; the migration marker "pt2_surum" shares it.
        /// </summary>
        const string ON = "pt2_";
        /// <summary>
        /// Turkish culture for display text and for lowercasing input in Coz.
        /// </summary>
        static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");
        /// <summary>
        /// Stored values are written and parsed with the invariant culture, so saves read back the
        /// same under any system locale.
        /// </summary>
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        /// <summary>
        /// Set at the start of Yukle, so handlers of Degisti that read values again do not re-enter
        /// the load.
        /// </summary>
        static bool yuklendi;

        /// <summary>Sekmeler bu sırayla görünür.</summary>
        public static readonly (string id, string ad)[] SEKME =
        {
            ("genel", "GENEL"), ("oyun", "OYUN"), ("eylem", "EYLEMLER"),
            ("hediye", "HEDİYELER"), ("oyuncu", "OYUNCU"), ("ses", "SES")
        };

        /// <summary>
        /// SES sekmesindeki tek tek satırlar: anahtar, ad ve o satırın açıp kapattığı ses
        /// kaynaklarının adları.
        /// </summary>
        public static readonly (string anahtar, string ad, string[] kaynak)[] SES_GRUP =
        {
            ("sesAlet", "Alet değiştirme", new[] { "alet" }),
            ("sesTik", "Pencere açılış tıkı", new[] { "tik" }),
            ("sesBosalt", "Öğütücüye boşaltma", new[] { "bosalt" }),
            ("sesDolu", "Çanta dolu uyarısı", new[] { "dolu" }),
            ("sesOgutucu", "Öğütücü motoru", new[] { "ogutucu_dongu" }),
            ("sesVakum", "Vakum", new[] { "vakum_dongu", "super_dongu" }),
            ("sesDron", "Dron pervanesi", new[] { "dron_dongu" }),
            ("sesHediye", "Hediye etkileri", new[] { "yagmur", "hortum", "hediye", "kilit", "afis" }),
            ("sesYukseltme", "Yükseltme sesleri", new[] { "satinal", "olmaz" }),
            ("sesAltin", "Altın deste", new[] { "altin_gel", "altin_al" }),
            ("sesWin", "Yığın bitti kutlaması", new[] { "win" })
        };

        /// <summary>
        /// "-kk_varsayilan": ayarları diskten okumadan ve hiçbir şey kaydetmeden, her sayıyı
        /// tanımda yazılı ilk değerde tutar.
        /// </summary>
        public static readonly bool Gecici;

        /// <summary>
        /// Raised with the key after Ata changes a value, and with null after a full load, meaning
        /// any value may have changed.
        /// </summary>
        public static event Action<string> Degisti;

        /// <summary>
        /// Starts deger at the default, so a definition reads its default until Yukle replaces it.
        /// </summary>
        static AyarTanim T(string sekme, string bolum, string anahtar, string ad, string aciklama,
            AyarTur tur, double min, double max, double vars, string birim = "", double adim = 1)
        {
            var t = new AyarTanim
            {
                sekme = sekme, bolum = bolum, anahtar = anahtar, ad = ad, aciklama = aciklama,
                tur = tur, min = min, max = max, varsayilan = vars, deger = vars, birim = birim, adim = adim
            };
            Liste.Add(t);
            sozluk[anahtar] = t;
            return t;
        }

        /// <summary>
        /// A choice is stored as an option index; min 0 and max Length-1 let Kirp keep it valid,
        /// e.g. "kalite" with four options gets max 3.
        /// </summary>
        static AyarTanim S(string sekme, string bolum, string anahtar, string ad, string aciklama,
            int vars, params string[] secenek)
        {
            var t = T(sekme, bolum, anahtar, ad, aciklama, AyarTur.Secim, 0, secenek.Length - 1, vars);
            t.secenek = secenek;
            return t;
        }

        /// <summary>
        /// An on/off setting is stored as 1 or 0; B reads it back with a 0.5 threshold.
        /// </summary>
        static AyarTanim A(string sekme, string bolum, string anahtar, string ad, string aciklama, bool vars)
        {
            return T(sekme, bolum, anahtar, ad, aciklama, AyarTur.AcikKapali, 0, 1, vars ? 1 : 0);
        }

        static OyunAyar()
        {
            // Read before any definition is made so Yukle and HediyeEslem can honour it from the
            // first load.
            Gecici = Array.IndexOf(Environment.GetCommandLineArgs(), "-kk_varsayilan") >= 0;

            // ----------------------------------------------- GENEL
            T("genel", "YIĞIN", "baslangic", "Başlangıç parası", "Her yeni yığının değeri",
              AyarTur.Para, 10000000, 50000000000L, OyunDurumu.CUKUR_DOLU);
            // The upper bound is a long literal that is converted to double when passed to T.
            T("genel", "YIĞIN", "jeton", "1 jetonun değeri", "Her jeton yığına bu kadar ekler / siler",
              AyarTur.Para, 100000, 1000000000L, 10000000);
            T("genel", "TUR", "whedef", "WIN hedefi", "Ekrandaki WIN sayacının hedefi (0: hedef yok)",
              AyarTur.Tam, 0, 100, 5);
            T("genel", "TUR", "bitisSure", "Tur sonu bekleme", "Yığın bitince yeni tura geçmeden önce",
              AyarTur.Saniye, 5, 60, 15, "sn");
            A("genel", "YAYIN", "hediyeAcik", "Hediye eylemleri",
              "Kapalıyken hiçbir hediye oyunu etkilemez", true);
            S("genel", "YAYIN", "nasil", "Nasıl oynanır tablosu",
              "YAYINA HAZIRIM'dan sonra 8 sn görünür", 0, "Kapalı", "Kısa");
            S("genel", "GÖRÜNTÜ", "kalite", "Görüntü kalitesi",
              "Otomatik: bilgisayar yetişemezse kendiliğinden düşer", 0, "Otomatik", "Yüksek", "Orta", "Düşük");

            // ----------------------------------------------------- OYUN (oyuncu dengesi)
            T("oyun", "TOPLAMA", "kapasiteKat", "Çanta kapasitesi", "Bütün aletlerin taşıma sınırı",
              AyarTur.Yuzde, 25, 500, 100, "%");
            T("oyun", "TOPLAMA", "toplamaKat", "Toplama hızı", "El, kürek, kova ve vakumun hızı",
              AyarTur.Yuzde, 25, 300, 100, "%");
            T("oyun", "TOPLAMA", "ogutucuKat", "Öğütücü hızı", "Haznedeki paranın öğütülme hızı",
              AyarTur.Yuzde, 25, 400, 100, "%");
            T("oyun", "KIRPINTI", "verimKat", "Kırpıntı kazancı", "Öğütülen paradan gelen kırpıntı",
              AyarTur.Yuzde, 10, 1000, 100, "%");
            T("oyun", "KIRPINTI", "bedelKat", "Yükseltme fiyatları", "Tab penceresindeki yükseltmelerin fiyatı",
              AyarTur.Yuzde, 10, 1000, 100, "%");
            A("oyun", "ALTIN DESTE", "altinAcik", "Altın deste", "Ara ara ışık sütunuyla yığına iner", true);
            T("oyun", "ALTIN DESTE", "altinIlk", "İlk gelişi", "Oyun başladıktan sonra",
              AyarTur.Saniye, 10, 600, 45, "sn");
            T("oyun", "ALTIN DESTE", "altinAralik", "Sonrakiler", "Alındıktan sonra yenisi",
              AyarTur.Saniye, 20, 1200, 80, "sn");
            T("oyun", "ALTIN DESTE", "altinKat", "Değeri", "Alınınca o anki çantanın kaç katı öğütülür",
              AyarTur.Tam, 1, 20, 6, "çanta");

            // --------------------------------------------- EYLEMLER
            T("eylem", "PARA EKLE", "ekle1Kat", "Deste Yağmuru", "Jeton değerinin katı",
              AyarTur.Ondalik, 0.1, 100, 1, "kat", 0.5);
            // Ondalik definitions step by 0.5 here, and Kirp rounds them to two decimals.
            T("eylem", "PARA EKLE", "ekle2Kat", "Deste Seli", "Jeton değerinin katı",
              AyarTur.Ondalik, 0.1, 100, 3, "kat", 0.5);
            T("eylem", "PARA EKLE", "ekle3Kat", "Dev Yığın", "Jeton değerinin katı",
              AyarTur.Ondalik, 0.1, 100, 10, "kat", 0.5);
            T("eylem", "PARA SİL", "sil1Kat", "Rüzgâr", "Jeton değerinin katı",
              AyarTur.Ondalik, 0.1, 100, 1, "kat", 0.5);
            T("eylem", "PARA SİL", "sil2Kat", "Fırtına", "Jeton değerinin katı",
              AyarTur.Ondalik, 0.1, 100, 3, "kat", 0.5);
            T("eylem", "PARA SİL", "sil3Kat", "Kasırga", "Jeton değerinin katı",
              AyarTur.Ondalik, 0.1, 100, 10, "kat", 0.5);
            // Unlike the other multipliers, this one may be 0.
            T("eylem", "SÜPER VAKUM", "superKat", "Silme gücü", "Jeton değerinin katı (0: yalnız vakum)",
              AyarTur.Ondalik, 0, 100, 1, "kat", 0.5);
            T("eylem", "SÜPER VAKUM", "superSure", "Hediye başına süre", "Her hediyede eklenen süre",
              AyarTur.Saniye, 5, 120, 30, "sn");
            T("eylem", "SÜPER VAKUM", "superEnCok", "En uzun süre", "Üst üste gelse de en çok",
              AyarTur.Saniye, 10, 600, 120, "sn");
            // The lower bound of 1.1 keeps the boost faster than normal speed.
            T("eylem", "KOŞU HIZI", "kosuKat", "Hız", "Yürüme ve koşu hızının katı",
              AyarTur.Ondalik, 1.1, 2.5, 1.6, "kat", 0.1);
            T("eylem", "KOŞU HIZI", "kosuSure", "Hediye başına süre", "Her hediyede eklenen süre",
              AyarTur.Saniye, 5, 120, 20, "sn");
            T("eylem", "KOŞU HIZI", "kosuEnCok", "En uzun süre", "Üst üste gelse de en çok",
              AyarTur.Saniye, 10, 600, 120, "sn");
            T("eylem", "DEV ÇANTA", "cantaKat", "Büyüklük", "Çanta kapasitesinin katı",
              AyarTur.Ondalik, 1.5, 5, 2, "kat", 0.5);
            T("eylem", "DEV ÇANTA", "cantaSure", "Hediye başına süre",
              "Bitince taşan kısım öğütücüye geçer", AyarTur.Saniye, 5, 120, 30, "sn");
            T("eylem", "DEV ÇANTA", "cantaEnCok", "En uzun süre", "Üst üste gelse de en çok",
              AyarTur.Saniye, 10, 600, 120, "sn");
            T("eylem", "BUZ", "buzYuzde", "Buzdaki hız", "Toplama hızı normalin bu kadarına düşer",
              AyarTur.Yuzde, 10, 90, 40, "%");
            T("eylem", "BUZ", "buzSure", "Hediye başına süre", "Her hediyede eklenen süre",
              AyarTur.Saniye, 5, 120, 15, "sn");
            T("eylem", "BUZ", "buzEnCok", "En uzun süre", "Üst üste gelse de en çok",
              AyarTur.Saniye, 10, 600, 60, "sn");
            T("eylem", "ÖĞÜTÜCÜ KİLİDİ", "kilitSure", "Hediye başına süre", "Öğütücü bu kadar durur",
              AyarTur.Saniye, 3, 120, 15, "sn");
            T("eylem", "ÖĞÜTÜCÜ KİLİDİ", "kilitEnCok", "En uzun süre", "Üst üste gelse de en çok",
              AyarTur.Saniye, 10, 600, 60, "sn");
            // A count limit, stored and clamped as a whole number.
            T("eylem", "DRON", "dronEnCok", "Hediye dronu sınırı", "Aynı anda en çok",
              AyarTur.Tam, 1, 16, 8, "dron");

            // --------------------------------------------- HEDİYELER
            S("hediye", "", "bilinmeyen", "Listede olmayan hediye",
              "Hiçbir eyleme bağlı olmayan hediye gelince", 1, BilinmeyenSecenek());

            // --------------------------------------------- OYUNCU / SES
            T("oyuncu", "HAREKET", "yurume", "Yürüme hızı", "WASD", AyarTur.Ondalik, 1, 12, 4.2, "m/sn", 0.2);
            T("oyuncu", "HAREKET", "kosu", "Koşma hızı", "Shift basılıyken", AyarTur.Ondalik, 2, 20, 7.5, "m/sn", 0.5);
            T("oyuncu", "HAREKET", "ziplama", "Zıplama gücü", "Space", AyarTur.Ondalik, 3, 20, 9.2, "", 0.2);
            T("oyuncu", "BAKIŞ", "hassasiyet", "Fare hassasiyeti", "Bakış hızı", AyarTur.Yuzde, 10, 500, 100, "%", 5);
            T("oyuncu", "BAKIŞ", "fov", "Görüş açısı", "Kameranın dikey açısı", AyarTur.Tam, 60, 110, 92, "°", 1);
            // Volume levels are percent values from 0 to 100; Oran turns them into 0–1 ratios,
            // e.g. 35 → 0.35.
            T("ses", "SES DÜZEYİ", "sesAna", "Ana ses", "Bütün sesler", AyarTur.Yuzde, 0, 100, 100, "%", 5);
            T("ses", "SES DÜZEYİ", "sesEfekt", "Efektler", "Hediye, boşaltma ve yükseltme sesleri", AyarTur.Yuzde, 0, 100, 100, "%", 5);
            T("ses", "SES DÜZEYİ", "sesMakine", "Makine sesleri", "Öğütücü, vakum ve dron (sürekli çalan sesler)", AyarTur.Yuzde, 0, 100, 100, "%", 5);
            // Adds one on/off setting per SES_GRUP row, keyed by the row's anahtar and open by
            // default.
            foreach (var s in SES_GRUP)
                A("ses", "SESLER (TEK TEK)", s.anahtar, s.ad, "", true);
        }

        /// <summary>
        /// Option 0 is "no action" and options 1..n follow EYLEM order, which is how Bul maps the
        /// "bilinmeyen" index back to EYLEM[v-1].
        /// </summary>
        static string[] BilinmeyenSecenek()
        {
            var l = new List<string> { "Hiçbir şey" };
            foreach (var e in HediyeEslem.EYLEM) l.Add(HediyeEslem.Ad(e));
            return l.ToArray();
        }

        // ----------------------------------------------------------------------------- Okuma
        public static AyarTanim Tanim(string anahtar)
        {
            // Does not call Yukle, so before the first load the returned definition still holds
            // its default.
            return sozluk.TryGetValue(anahtar, out var t) ? t : null;
        }

        public static double D(string a) { Yukle(); return sozluk.TryGetValue(a, out var t) ? t.deger : 0; }
        public static float F(string a) { return (float)D(a); }
        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static long L(string a) { return (long)Math.Round(D(a)); }
        public static int I(string a) { return (int)Math.Round(D(a)); }
        public static bool B(string a) { return D(a) >= 0.5; }
        /// <summary>Yüzde tanımını orana çevirir (D/100).</summary>
        public static float Oran(string a) { return (float)(D(a) / 100.0); }

        /// <summary>
        /// Replaces NaN or infinity with the default, clamps to [min, max], then rounds: two
        /// decimals for Ondalik, whole numbers otherwise. Example: kosuKat 3.0 → 2.5; yurume 4.237
        /// → 4.24; a percent of 99.6 → 100.
        /// </summary>
        static double Kirp(AyarTanim t, double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) v = t.varsayilan;
            v = Math.Max(t.min, Math.Min(t.max, v));
            return t.tur == AyarTur.Ondalik ? Math.Round(v, 2) : Math.Round(v);
        }

        /// <summary>Kayıtlı değerleri okur. "-kk_varsayilan" açıkken tanımda yazan ilk değer geçer,
        /// hiçbir şey okunmaz ve kaydedilmez.</summary>
        public static void Yukle(bool zorla = false)
        {
            if (yuklendi && !zorla) return;
            yuklendi = true;

            // Migrates old keys once, only when the marker is missing and storage is in use.
            if (!Gecici && !PlayerPrefs.HasKey("pt2_surum")) EskiyiAktar();

            foreach (var t in Liste)
            {
                // A missing key yields an empty string, which fails to parse, so the default
                // applies.
                string s = Gecici ? "" : PlayerPrefs.GetString(ON + t.anahtar, "");
                // Saved values pass through Kirp again, so a bound narrowed in the definitions
                // also applies to old saves.
                t.deger = double.TryParse(s, NumberStyles.Float, IC, out var v) ? Kirp(t, v) : t.varsayilan;
            }
            // The gift table loads after the numbers, so one Degisti(null) covers both.
            HediyeEslem.Yukle();
            Degisti?.Invoke(null);
        }

        /// <summary>İlk kurulumda eski "pt_" anahtarlarını bir kez aktarır.</summary>
        static void EskiyiAktar()
        {
            // Writes a migrated value under the new prefix after clamping, in the round-trip "R"
            // format; keys with no definition are skipped.
            void Yaz(string eski, double v)
            {
                var t = Tanim(eski);
                if (t != null) PlayerPrefs.SetString(ON + eski, Kirp(t, v).ToString("R", IC));
            }
            // Old money values were strings; missing or unparseable ones are skipped and keep the
            // default.
            if (long.TryParse(PlayerPrefs.GetString("pt_baslangic", ""), out var bs)) Yaz("baslangic", bs);
            if (long.TryParse(PlayerPrefs.GetString("pt_jeton", ""), out var jt)) Yaz("jeton", jt);
            if (PlayerPrefs.HasKey("pt_whedef")) Yaz("whedef", PlayerPrefs.GetInt("pt_whedef", 5));
            if (PlayerPrefs.HasKey("pt_hediye")) Yaz("hediyeAcik", PlayerPrefs.GetInt("pt_hediye", 1));
            if (PlayerPrefs.HasKey("pt_nasil")) Yaz("nasil", PlayerPrefs.GetInt("pt_nasil", 0));
            // Old volumes were 0–1 floats; multiplying by 100 moves them onto the percent scale,
            // e.g. 0.35 → 35.
            if (PlayerPrefs.HasKey("pt_ses_ana")) Yaz("sesAna", PlayerPrefs.GetFloat("pt_ses_ana", 1) * 100);
            if (PlayerPrefs.HasKey("pt_ses_efekt")) Yaz("sesEfekt", PlayerPrefs.GetFloat("pt_ses_efekt", 1) * 100);
            PlayerPrefs.SetString("pt2_surum", "1");   // • sürüm anahtarı — her kurulumda tekrarlanmasın
            // Flushes the migrated keys and the marker at once.
            PlayerPrefs.Save();
        }

        // ------------------------------------------------------------------------- Yazma
        /// <summary>Değeri ayarlar, kaydeder ve değiştiğini duyurur. Dönüş: değer aralık dışındaydı
        /// ve kırpıldı. Aynı değer tekrar atanırsa hiçbir şey kaydedilmez ve event fırlatılmaz.</summary>
        public static bool Ata(string anahtar, double v, bool kaydet = true)
        {
            // Loading first keeps a later first load from overwriting this write with stored data.
            Yukle();
            var t = Tanim(anahtar);
            if (t == null) return false;
            // Compares against half a step because Kirp rounds: a percent of 100.4 becomes 100 and
            // counts as unclamped, while 600 on a 500 maximum counts as clamped.
            double k = Kirp(t, v);
            bool clamp = Math.Abs(k - v) > (t.tur == AyarTur.Ondalik ? 0.005 : 0.5);
            // An equal value returns early, so no key is written and Degisti is not raised.
            if (k == t.deger) return clamp;
            t.deger = k;
            // Sets the key without flushing; Kaydet or SekmeyiSifirla does the PlayerPrefs.Save.
            if (kaydet && !Gecici) PlayerPrefs.SetString(ON + anahtar, k.ToString("R", IC));
            Degisti?.Invoke(anahtar);
            return clamp;
        }

        /// <summary>
        /// Goes through Ata, so resetting an already-default value writes nothing and raises
        /// nothing.
        /// </summary>
        public static void Varsayilana(string anahtar)
        {
            var t = Tanim(anahtar);
            if (t != null) Ata(anahtar, t.varsayilan);
        }

        /// <summary>
        /// Resets every definition whose tab matches; the gift tab also rebuilds the default gift
        /// table. It finishes with one flush for all of them.
        /// </summary>
        public static void SekmeyiSifirla(string sekme)
        {
            foreach (var t in Liste)
                if (t.sekme == sekme) Varsayilana(t.anahtar);
            if (sekme == "hediye") HediyeEslem.Sifirla();
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Flushes values that Ata has set but not yet saved.
        /// </summary>
        public static void Kaydet()
        {
            PlayerPrefs.Save();
        }

        // ----------------------------------------------------------------- Yazı <-> sayı
        /// <summary>Parayı kısa yazar: 5 milyar, 500 milyon, 12 bin.</summary>
        public static string Kisa(double n)
        {
            // Uses the absolute value for the thresholds so negatives shorten the same way.
            // Example: 12500 → "12,5 bin"; 5e9 → "5 milyar"; 9999 stays full as "9.999".
            double m = Math.Abs(n);
            if (m >= 1e9) return (n / 1e9).ToString("0.##", TR) + " milyar";
            if (m >= 1e6) return (n / 1e6).ToString("0.##", TR) + " milyon";
            if (m >= 1e4) return (n / 1e3).ToString("0.##", TR) + " bin";
            return n.ToString("N0", TR);
        }

        public static string Yazi(AyarTanim t)
        {
            // A choice index is clamped so an odd value still shows an edge option. Kinds with no
            // case of their own, such as Tam, Yuzde and Saniye, are truncated to long and grouped.
            switch (t.tur)
            {
                case AyarTur.Para: return Kisa(t.deger);
                case AyarTur.Ondalik: return t.deger.ToString("0.##", TR);
                case AyarTur.Secim: return t.secenek[Mathf.Clamp((int)t.deger, 0, t.secenek.Length - 1)];
                case AyarTur.AcikKapali: return t.deger >= 0.5 ? "Açık" : "Kapalı";
                default: return ((long)t.deger).ToString("N0", TR);
            }
        }

        public static string SinirYazi(AyarTanim t)
        {
            // Formats a bound the way Yazi formats a value, without the choice and on/off cases.
            Func<double, string> f = v =>
                t.tur == AyarTur.Para ? Kisa(v) :
                t.tur == AyarTur.Ondalik ? v.ToString("0.##", TR) : ((long)v).ToString("N0", TR);
            // % and ° attach with no space and other units take one; % goes before each number.
            // Example: "%25 – %500", "5 – 60 sn", "60 – 110°".
            string b = string.IsNullOrEmpty(t.birim) ? "" : (t.birim == "%" || t.birim == "°" ? t.birim : " " + t.birim);
            return t.birim == "%" ? "%" + f(t.min) + " – %" + f(t.max) : f(t.min) + " – " + f(t.max) + b;
        }

        /// <summary>Kısayollu girdi. Parada "5m" = 5 milyon, "20k" = 20 bin, "2.5b" = 2.5 milyar
        /// olarak anlaşılır.</summary>
        public static bool Coz(AyarTanim t, string s, out double v)
        {
            // On any failure v stays 0 and false is returned.
            v = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Lowercases with Turkish rules and strips percent signs, spaces and no-break spaces
            // before suffix matching.
            s = s.Trim().ToLower(TR).Replace("%", "").Replace(" ", "").Replace("\u00A0", "");
            // Strips at most one unit; "m/sn" is checked before "sn", and a bare unit is kept so
            // it later fails to parse.
            foreach (var e in new[] { "m/sn", "çanta", "dron", "kat", "sn", "°", "x" })
                if (s.EndsWith(e) && s.Length > e.Length) { s = s.Substring(0, s.Length - e.Length); break; }

            double carpan = 1;
            // Money suffixes are tried in order and the first match wins, e.g. "5m" → 5 × 1e6 and
            // "20k" → 20 × 1e3.
            if (t.tur == AyarTur.Para)
            {
                foreach (var (e, c) in new[] { ("milyar", 1e9), ("milyon", 1e6), ("mr", 1e9), ("mn", 1e6), ("bin", 1e3),
                                               ("b", 1e9), ("m", 1e6), ("k", 1e3) })
                    if (s.EndsWith(e) && s.Length > e.Length) { carpan = c; s = s.Substring(0, s.Length - e.Length); break; }
            }

            // Ondalık tanımlarda ya da katsayı varken nokta da virgül de ondalık olabilir;
            // öteki durumlarda nokta binlik, virgül ondalık ayracıdır.
            int nokta = s.Split('.').Length - 1;
            // Counts separators to choose how dots and commas are read.
            int virgul = s.Split(',').Length - 1;
            // Decimal mode traces: "2,5b" → "2.5" → 2.5e9; "1.250,5" → "1250.5"; "1.000.000" →
            // "1000000". Otherwise dots are grouping and a comma is the decimal point, so
            // "10.000.000" → 10000000.
            bool parayaGoreOndalik = t.tur == AyarTur.Ondalik || carpan > 1;
            if (parayaGoreOndalik)
            {
                if (virgul == 1 && nokta == 0) s = s.Replace(',', '.'); // TR ondalık
                else if (virgul == 1 && nokta > 0) s = s.Replace(".", "").Replace(',', '.'); // TR bin+ondalık
                else if (nokta > 1) s = s.Replace(".", "");             // grup ayracı
            }
            else
                s = s.Replace(".", "").Replace(",", ".");

            // NumberStyles.Float does not allow thousands separators, so leftover commas such as
            // in "1,2,3" fail.
            if (!double.TryParse(s, NumberStyles.Float, IC, out var h)) return false;
            // The result is not clamped here; Ata does that.
            v = h * carpan;
            return true;
        }
    }

    /// <summary>
    /// Hediye adından (TikTok'taki hediye adı) eyleme çeviren tablo. Kayıtlı eşleme yoksa
    /// varsayılan eşleme kurulur; elle verilen eşleme kaydedilir ve korunur.
    /// </summary>
    public static class HediyeEslem
    {
        /// <summary>
        /// The order sets the save order and the 1-based indexes used by the "bilinmeyen" setting.
        /// </summary>
        public static readonly string[] EYLEM =
        {
            "Ekle1", "Ekle2", "Ekle3", "Sil1", "Sil2", "Sil3", "SuperVakum", "Kosu",
            "Canta", "Buz", "DronEkle", "DronSil", "AletYukselt", "AletKucult", "Kilitle", "Bitir"
        };

        /// <summary>
        /// Display names; Ad returns an unmatched key as it is and null for null.
        /// </summary>
        static readonly Dictionary<string, string> AD = new Dictionary<string, string>
        {
            { "Ekle1", "Deste Yağmuru" }, { "Ekle2", "Deste Seli" }, { "Ekle3", "Dev Yığın" },
            { "Sil1", "Rüzgâr" }, { "Sil2", "Fırtına" }, { "Sil3", "Kasırga" },
            { "SuperVakum", "Süper Vakum" }, { "Kosu", "Koşu Hızı" }, { "Canta", "Dev Çanta" },
            { "Buz", "Buz" }, { "DronEkle", "Dron Gelir" }, { "DronSil", "Dron Gider" },
            { "AletYukselt", "Alet Büyür" }, { "AletKucult", "Alet Küçülür" },
            { "Kilitle", "Öğütücü Kilidi" }, { "Bitir", "Tur Biter" }
        };

        /// <summary>
        /// Default bindings; an action may hold several gifts, and "Bitir" has none.
        /// </summary>
        static readonly (string eylem, string[] hediye)[] VARSAYILAN =
        {
            ("Ekle1", new[] { "Rose", "TikTok" }), ("Ekle2", new[] { "Paper Crane" }),
            ("Ekle3", new[] { "Money Gun" }), ("Sil1", new[] { "Finger Heart" }),
            ("Sil2", new[] { "Rosa" }), ("Sil3", new[] { "Hand Heart" }),
            ("SuperVakum", new[] { "Game Controller" }), ("Kosu", new[] { "Heart Me" }),
            ("Canta", new[] { "Friendship Necklace" }), ("Buz", new[] { "Cap" }),
            ("DronEkle", new[] { "Doughnut" }), ("DronSil", new[] { "GG" }),
            ("AletYukselt", new[] { "Confetti" }), ("AletKucult", new[] { "Ice Cream Cone" }),
            ("Kilitle", new[] { "Perfume" })
        };

        /// <summary>Bilinen hediye adları.</summary>
        public static readonly string[] BILINEN =
        {
            "Rose", "TikTok", "GG", "Ice Cream Cone", "Heart Me", "Finger Heart", "Rosa",
            "Friendship Necklace", "Perfume", "Doughnut", "Paper Crane", "Cap", "Hand Heart",
            "Confetti", "Game Controller", "Sunglasses", "Corgi", "Money Gun", "Swan", "Galaxy",
            "Lion", "Universe"
        };

        /// <summary>
        /// Action to gift names as typed. Bagla keeps each normalized name under at most one
        /// action.
        /// </summary>
        static readonly Dictionary<string, List<string>> eslem = new Dictionary<string, List<string>>();
        /// <summary>
        /// Normalized gift name to action, the index that Bul and Bagli use.
        /// </summary>
        static readonly Dictionary<string, string> ters = new Dictionary<string, string>();
        /// <summary>
        /// Stored as "Action=gift|gift;Action=..." in one string.
        /// </summary>
        const string ANAHTAR = "pt2_eslem";

        /// <summary>Eylem anahtarından Türkçe ad ("SuperVakum" → "Süper Vakum").</summary>
        public static string Ad(string eylem)
        {
            return eylem != null && AD.TryGetValue(eylem, out var a) ? a : eylem;
        }
        /// <summary>
        /// Raised after every save of the table, not after Yukle.
        /// </summary>
        public static event Action Degisti;

        /// <summary>Karşılaştırma için adı sadeleştirir: küçük harf, boşluk, alt çizgi ve tire
        /// olmadan ("Ice Cream Cone" → "icecreamcone").</summary>
        public static string Sade(string s)
        {
            // Names differing only in case, spaces, underscores or hyphens collide, so binding one
            // moves the other.
            return (s ?? "").ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace("-", "");
        }

        /// <summary>
        /// Strips the separator characters so a name cannot break the stored format, e.g. "a|b" →
        /// "ab".
        /// </summary>
        static string Temiz(string s) { return (s ?? "").Replace("|", "").Replace(";", "").Replace("=", "").Trim(); }

        /// <summary>
        /// Rebuilds from scratch, giving every action an empty list first. A missing or empty
        /// string, or Gecici, installs the defaults without saving them.
        /// </summary>
        public static void Yukle()
        {
            eslem.Clear(); ters.Clear();
            foreach (var e in EYLEM) eslem[e] = new List<string>();
            string s = OyunAyar.Gecici ? null : PlayerPrefs.GetString(ANAHTAR, null);
            if (string.IsNullOrEmpty(s)) { VarsayilaniKur(); return; }
            foreach (var parca in s.Split(';'))
            {
                int i = parca.IndexOf('=');
                // Skips pieces with no '=' or an empty action name; unknown actions are skipped
                // next.
                if (i <= 0) continue;
                string e = parca.Substring(0, i);
                if (!eslem.ContainsKey(e)) continue;
                // Later pieces win on duplicate names through Bagla. Empty entries such as
                // "Bitir=" yield empty names, which Bagla drops.
                foreach (var h in parca.Substring(i + 1).Split('|')) Bagla(Temiz(h), e, false);
            }
        }

        static void VarsayilaniKur()
        {
            foreach (var (e, hl) in VARSAYILAN)
                foreach (var h in hl) Bagla(h, e, false);
        }

        /// <summary>
        /// Rebuilds the default table and saves it, replacing all hand-made bindings.
        /// </summary>
        public static void Sifirla()
        {
            eslem.Clear(); ters.Clear();
            foreach (var e in EYLEM) eslem[e] = new List<string>();
            VarsayilaniKur();
            Kaydet();
        }

        /// <summary>
        /// Writes every action, empty ones included, e.g. "Ekle1=Rose|TikTok;...;Bitir=", so a
        /// saved table is never empty and defaults are not reinstalled on load.
        /// </summary>
        static void Kaydet()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var e in EYLEM)
            {
                if (sb.Length > 0) sb.Append(';');
                sb.Append(e).Append('=').Append(string.Join("|", eslem[e]));
            }
            if (!OyunAyar.Gecici) { PlayerPrefs.SetString(ANAHTAR, sb.ToString()); PlayerPrefs.Save(); }
            Degisti?.Invoke();
        }

        /// <summary>
        /// Drops any earlier binding of the same normalized name, then adds it under the action if
        /// that action exists. A null or unknown action therefore just unbinds. Example: "rose" to
        /// Sil1 removes "Rose" from Ekle1.
        /// </summary>
        static void Bagla(string hediye, string eylem, bool kaydet)
        {
            if (string.IsNullOrEmpty(hediye)) return;
            string k = Sade(hediye);
            // Removes every spelling variant that normalizes to the same name.
            if (ters.TryGetValue(k, out string eski)) eslem[eski].RemoveAll(x => Sade(x) == k);
            ters.Remove(k);
            if (eylem != null && eslem.ContainsKey(eylem)) { eslem[eylem].Add(hediye); ters[k] = eylem; }
            if (kaydet) Kaydet();
        }

        /// <summary>Verilen hediye adını o eyleme bağlar (önceki eşleme kaldırılır) ve kaydeder.</summary>
        public static void Ata(string hediye, string eylem)
        {
            // Ensures the table is built before it is changed.
            OyunAyar.Yukle();
            Bagla(Temiz(hediye), eylem, true);
        }

        public static IReadOnlyList<string> Hediyeler(string eylem)
        {
            OyunAyar.Yukle();
            // Returns the internal list itself typed as read-only, so it reflects later bindings;
            // an unknown action gives an empty array.
            return eslem.TryGetValue(eylem, out var l) ? l : (IReadOnlyList<string>)System.Array.Empty<string>();
        }

        /// <summary>Hediye adından eylem. Tabloda yoksa ayardaki "bilinmeyen" seçimi kullanılır
        /// (1..16 EYLEM sırasıyla, 0: hiçbir şey).</summary>
        public static string Bul(string hediyeAd)
        {
            OyunAyar.Yukle();
            if (ters.TryGetValue(Sade(hediyeAd), out var e)) return e;
            // With the default of 1 an unlisted gift maps to "Ekle1"; the value is rounded by I.
            int v = OyunAyar.I("bilinmeyen");
            return v >= 1 && v <= EYLEM.Length ? EYLEM[v - 1] : null;   // 0 = listede yok → null
        }

        /// <summary>Ad bu tabloda varsa hangi eyleme bağlı. Tabloda yoksa null.</summary>
        public static string Bagli(string hediyeAd)
        {
            // Same lookup as Bul but with no fallback to the "bilinmeyen" setting.
            OyunAyar.Yukle();
            return ters.TryGetValue(Sade(hediyeAd), out var e) ? e : null;
        }
    }
}
