/*
 * Holds all game state in static fields and moves material along one path. Topla takes material
 * from the pit (Kalan) into the carried load. Bosalt or TasaniAktar moves the load into the
 * hopper, and Isle grinds the hopper into Ogutulen while crediting Kirpinti scrap, which Al spends
 * on Yetenek levels. DronOgut skips load and hopper and grinds straight from the pit. Timed boosts
 * are end times compared with Time.time, and the derived properties combine skill levels with
 * OyunAyar settings. Emptying the pit arms a countdown that GeriSayimAdim must be polled to
 * finish; after that, turBitti blocks Topla and the pit edits until YeniTur or Sifirla clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ogutucu
{
    /// <summary>
    /// Tüm oyun durumu: çukurdaki ham yığın, yük, hazne, öğütme,
    /// kırpıntı, yetenekler ve boost süreleri burada tutuluyor.
    /// Sahne elemanları bu sınıfın state'ini okuyup duruma göre
    /// şekil / boyut değiştiriyor.
    /// </summary>
    public static class OyunDurumu
    {
        /// <summary>Çukurun varsayılan başlangıç dolulugu.</summary>
        public const long CUKUR_DOLU = 1_000_000_000L;
        /// <summary>Çukurdaki malzeme tavanı: yığına eklenirken bu
        /// seviyenin üstüne çıkılmaz.</summary>
        public const long EN_COK = 100_000_000_000L; // 100 milyar

        /// <summary>
        /// Pit fill used by YeniTur, Sifirla and BaslangicUygula; AyarYukle and its change handler
        /// overwrite it from the "baslangic" setting.
        /// </summary>
        public static long Baslangic = CUKUR_DOLU;
        public static long JetonBasina = 10_000_000L;
        /// <summary>
        /// Set on the first AyarYukle so the settings handler is attached once, even though Sifirla
        /// calls AyarYukle on every reset.
        /// </summary>
        private static bool ayarBagli;

        /// <summary>Çukurda kalan ham malzeme (para yapma kaynağı).</summary>
        public static long Kalan = CUKUR_DOLU;
        // Boost'lar: bitiş zamanını tutuyor. Tekrar almak sürenin üzerine
        // EK SÜRE ekler (üst sınırlı).
        public static float SuperBitis;
        /// <summary>Aktif süper vakumun çukurdan çekeceği kalan bütçe.</summary>
        public static long SuperButce;
        /// <summary>
        /// Units per second, set in SuperEkle so the budget would be spent in about 60% of the
        /// remaining boost time.
        /// </summary>
        public static double SuperHiz;
        public static long Ogutulen;
        public static long Kirpinti;
        /// <summary>
        /// Load size in stacks; YukDeger is its value. Topla raises both by the same amount, while
        /// YukEkle can raise them independently.
        /// </summary>
        public static int Yuk;
        public static long YukDeger;
        /// <summary>
        /// Splits YukDeger across five layers; every write clamps the layer index to 0–4.
        /// </summary>
        public static readonly long[] YukKatman = new long[5];
        public static readonly long[] KatmanOgutulen = new long[5];
        /// <summary>
        /// Per-layer totals that sum to 1,000,000,000 (150M + 3×200M + 250M), equal to CUKUR_DOLU;
        /// KatmanAd labels the same indexes.
        /// </summary>
        public static readonly long[] KatmanToplam = new long[] { 150_000_000L, 200_000_000L, 200_000_000L, 200_000_000L, 250_000_000L };
        public static readonly string[] KatmanAd = new string[] { "1'lik", "5'lik", "10'luk", "50'lik", "100'lük" };
        /// <summary>
        /// Incremented only when GeriSayimAdim finishes a round successfully; zeroed by Sifirla,
        /// kept by YeniTur.
        /// </summary>
        public static int W;
        public static int WHedef = 5;
        /// <summary>Çukur boşaldıktan sonra tur bir süre (bitisSure) daha
        /// devam eder; tamamlanınca TurBitti çağrılır.</summary>
        private static bool turBitti;
        /// <summary>
        /// -1 means no countdown is running; otherwise it holds the Time.time at which the pit
        /// reached zero.
        /// </summary>
        private static float bitisBaslangic = -1f;
        /// <summary>
        /// Boost end times: each is active while Time.time is below it, and SureEkle extends it.
        /// </summary>
        public static float KilitBitis;
        public static float KosuBitis;
        public static float CantaBitis;
        public static float BuzBitis;
        /// <summary>
        /// Float because Isle shrinks it by a fraction every frame.
        /// </summary>
        public static float HazneDeste;
        public static long HazneDeger;
        private static readonly long[] hazneKatman = new long[5];
        /// <summary>
        /// Carries fractional scrap between Isle calls. For example, grinding 3 per call at Verim
        /// 0.1 adds 0.3 each time, so the fourth call crosses 1 and pays one scrap.
        /// </summary>
        private static double kirpintiArtik;

        // El > Kürek > Kova > Vakum (sırayla)
        public static readonly string[] ALET = { "EL", "KÜREK", "KOVA", "VAKUM" };
        /// <summary>
        /// Levels start at 0. YeniTur(true) and Sifirla reset them, and AletAcik reads the kurek,
        /// kova and vakum levels to unlock tools 1–3.
        /// </summary>
        public static readonly List<Yetenek> Yetenekler = new List<Yetenek>
        {
            new Yetenek { kimlik = "avuc", ad = "Geniş Avuç", aciklama = "Elle bir seferde daha çok", enCok = 8, tabanBedel = 150, carpan = 1.5f },
            new Yetenek { kimlik = "eller", ad = "Çevik Eller", aciklama = "Elle toplama hızlanır", enCok = 8, tabanBedel = 200, carpan = 1.5f },
            new Yetenek { kimlik = "kapasite", ad = "Taşıma Gücü", aciklama = "Yük sınırı artar", enCok = 10, tabanBedel = 800, carpan = 1.9f },
            new Yetenek { kimlik = "agiz", ad = "Geniş Ağız", aciklama = "Öğütücüye uzaktan boşaltılır", enCok = 8, tabanBedel = 1000, carpan = 1.8f },
            new Yetenek { kimlik = "kurek", ad = "Kürek", aciklama = "Kürek açılır (2)", enCok = 1, tabanBedel = 2500, carpan = 1f },
            new Yetenek { kimlik = "kurekgen", ad = "Geniş Kürek", aciklama = "Kürek daha çok alır", enCok = 8, tabanBedel = 1500, carpan = 1.55f, gerek = "kurek" },
            new Yetenek { kimlik = "hiz", ad = "Çevik Adım", aciklama = "Yürüme ve koşu hızlanır", enCok = 6, tabanBedel = 2000, carpan = 1.8f },
            new Yetenek { kimlik = "verim", ad = "Keskin Bıçak", aciklama = "Öğütmeden daha çok kırpıntı", enCok = 10, tabanBedel = 3000, carpan = 2.2f },
            new Yetenek { kimlik = "kova", ad = "Kova", aciklama = "Kova açılır (3)", enCok = 1, tabanBedel = 30000, carpan = 1f, gerek = "kurek" },
            new Yetenek { kimlik = "kazi", ad = "Seri Kazı", aciklama = "Alet hareketi hızlanır", enCok = 6, tabanBedel = 8000, carpan = 2.1f, gerek = "kurek" },
            new Yetenek { kimlik = "vakum", ad = "Vakum", aciklama = "Vakum açılır (4)", enCok = 1, tabanBedel = 250000, carpan = 1f, gerek = "kova" },
            new Yetenek { kimlik = "dron", ad = "Taşıyıcı Dron", aciklama = "Dron öğütücüye deste taşır", enCok = 5, tabanBedel = 150_000, carpan = 2.5f, gerek = "kova" }
        };
        public static int AktifAlet;

        /// <summary>Başlangıç, jeton ve hedef değerlerini ayarlardan okur;
        /// ayar değişikliklerine bir kez abone olur.</summary>
        public static void AyarYukle()
        {
            // Settings are loaded before the three values below are read from them.
            OyunAyar.Yukle(false);
            Baslangic = OyunAyar.L("baslangic");
            JetonBasina = OyunAyar.L("jeton");
            WHedef = OyunAyar.I("whedef");
            // Ayar değişince değerler anlık güncellenir.
            if (!ayarBagli)
            {
                ayarBagli = true;
                OyunAyar.Degisti += alan =>
                {
                    // A null field name means the whole set changed, so all three values are
                    // re-read.
                    if (alan == null || alan == "jeton") JetonBasina = OyunAyar.L("jeton");
                    if (alan == null || alan == "baslangic") Baslangic = OyunAyar.L("baslangic");
                    if (alan == null || alan == "whedef") WHedef = OyunAyar.I("whedef");
                    // Forwarded so scene subscribers refresh after a settings change.
                    Degisti?.Invoke();
                };
            }
        }

        public static bool SuperVakum => Time.time < SuperBitis;

        public static void SuperEkle(long deger, float sure, float enCok)
        {
            // Example: t=10, expired end, sure=20, enCok=30 gives end = min(40, 10+20) = 30. A
            // budget of 6,000,000 then gives SuperHiz = 6e6 / (0.6×20) = 500,000 per second.
            float t = Time.time;
            if (!SuperVakum) SuperButce = 0L; // süresi bitmiş yarım bütçeyi taşımaz
            // Max(t, SuperBitis) extends from the current end while active, and t+enCok caps the
            // total.
            SuperBitis = Mathf.Min(t + enCok, Mathf.Max(t, SuperBitis) + sure);
            SuperButce += Math.Max(0L, deger);
            // Max(1.0, …) keeps the divisor positive when the remaining time is zero.
            SuperHiz = SuperButce / Math.Max(1.0, 0.6 * (SuperBitis - t));
        }

        /// <summary>Süper vakum çekişi çukurdan — bütçe, hız ve çukurdaki
        /// miktarla sınırlı.</summary>
        public static long SuperCek(float dt)
        {
            // An expired boost discards its leftover budget here as well.
            if (!SuperVakum) { SuperButce = 0L; return 0L; }
            if (turBitti || SuperButce <= 0L || Kalan <= 0L) return 0L;
            // At least 1 per call. At SuperHiz 500,000 and dt 0.02 this draws 10,000, further
            // capped by budget and Kalan.
            long c = (long)Math.Min(SuperButce, Math.Max(1.0, SuperHiz * dt));
            c = Math.Min(c, Kalan);
            SuperButce -= c;
            // YigindanSil lowers Kalan and may start the end countdown.
            YigindanSil(c);
            return c;
        }

        /// <summary>Durum/yetenek değiştiğinde sahne elemanları buraya
        /// abone olup görselini günceller.</summary>
        public static event Action Degisti;
        /// <summary>tamam=true: çukur boşaldı ve geri sayım bitti.
        /// tamam=false: tur TuruBitir ile bitirildi.</summary>
        public static event Action<bool> TurBitti;

        /// <summary>Çukur boşaldıktan sonra tur bitene kadar beklenen süre
        /// (bitisSure ayarı, 5-60 sn arası).</summary>
        public static float BitisSure => Mathf.Clamp(OyunAyar.F("bitisSure"), 5f, 60f);
        public static bool GeriSayimda => bitisBaslangic >= 0f && !turBitti;
        /// <summary>
        /// BitisSure is read on every call, so changing the setting mid-countdown shifts the
        /// remaining time.
        /// </summary>
        public static float GeriSayimKalan
            => GeriSayimda ? Mathf.Max(0f, BitisSure - (Time.time - bitisBaslangic)) : 0f;

        /// <summary>
        /// While locked, Isle does nothing.
        /// </summary>
        public static bool Kilitli => Time.time < KilitBitis;
        public static bool KosuAktif => Time.time < KosuBitis;
        public static bool CantaAktif => Time.time < CantaBitis;
        public static bool BuzAktif => Time.time < BuzBitis;

        /// <summary>Boost'u tekrar almak kalan süreye EK SÜRE ekler
        /// (üst sınırlı).</summary>
        public static void SureEkle(ref float bitis, float sure, float enCok)
        {
            float t = Time.time;
            // Example: t=100, bitis=110, sure=30, enCok=60 gives min(160, 140) = 140. If bitis
            // were 150, the result is capped at 160.
            bitis = Mathf.Min(t + enCok, Mathf.Max(t, bitis) + sure);
            Degisti?.Invoke();
        }

        /// <summary>Öğütülen ile çukurda kalanın toplamı.</summary>
        public static long TurToplam => Math.Max(1L, Ogutulen + Kalan);
        public static bool Isliyor => HazneDeste > 0.01f;
        /// <summary>
        /// Linear search that returns null for an unknown id; Sv turns that into level 0.
        /// </summary>
        public static Yetenek Y(string kimlik) => Yetenekler.Find(y => y.kimlik == kimlik);
        public static int Sv(string kimlik) => Y(kimlik)?.seviye ?? 0;
        public static void Bildir() => Degisti?.Invoke();

        public static int Kapasite
        {
            get
            {
                // Clamped so ALET_KAPASITE is never indexed outside 0–3.
                int ai = Mathf.Clamp(AktifAlet, 0, 3);
                // Example: tool 1 (50,000) with kapasite level 2 gives 50,000 × 1.5 = 75,000
                // before the setting and bag multipliers. An active super vacuum replaces
                // 5,000,000 with 50,000,000 for tool 3.
                double baz = (ai == 3 && SuperVakum ? SUPER_KAPASITE : ALET_KAPASITE[ai])
                    * (1 + Sv("kapasite") * 0.25) * OyunAyar.Oran("kapasiteKat")
                    * (CantaAktif ? OyunAyar.D("cantaKat") : 1.0);
                // The 1.5e9 cap stays below int.MaxValue (about 2.147e9), and the floor keeps
                // capacity at least 1.
                return (int)Math.Max(1.0, Math.Min(1.5e9, Math.Round(baz))); // değerler Int.MaxValue sarmalamasın
            }
        }
        public static int Avuc => 1 + Sv("avuc");
        /// <summary>
        /// The 0.05 floor keeps ElAralik and KaziHiz finite and positive.
        /// </summary>
        public static float ToplamaCarpan
            => Mathf.Max(0.05f, OyunAyar.Oran("toplamaKat") * (BuzAktif ? OyunAyar.Oran("buzYuzde") : 1f));
        /// <summary>
        /// Example: eller level 5 at ToplamaCarpan 1 gives 0.55 / 2 = 0.275.
        /// </summary>
        public static float ElAralik => 0.55f / (1 + Sv("eller") * 0.2f) / ToplamaCarpan;
        public static float KurekCarpan => 1 + Sv("kurekgen") * 0.18f;
        public static float HizCarpan
            => (1 + Sv("hiz") * 0.15f) * (KosuAktif ? OyunAyar.F("kosuKat") : 1f);
        public static float KaziHiz => (1 + Sv("kazi") * 0.15f) * ToplamaCarpan;
        /// <summary>
        /// Stacks per second at base; Isle uses it as its minimum grinding rate.
        /// </summary>
        public static float AgizHiz => 5f * (1 + Sv("agiz") * 0.4f) * OyunAyar.Oran("ogutucuKat");

        public static float BosaltmaMenzil => 2.5f + Sv("agiz") * 0.75f;
        public static readonly int[] YUK_CARPAN = { 500, 600, 2500, 15000 };
        /// <summary>
        /// Indexed by dron level 0–5, matching that skill's enCok of 5.
        /// </summary>
        public static readonly long[] DRON_YUK = { 0L, 30_000L, 70_000L, 150_000L, 320_000L, 650_000L };
        private static readonly int[] ALET_KAPASITE = { 5_000, 50_000, 500_000, 5_000_000 };
        public const int SUPER_KAPASITE = 50_000_000;

        public static long DronYuk(int sv)
            => DRON_YUK[Mathf.Clamp(sv, 0, DRON_YUK.Length - 1)];

        /// <summary>Tam öğütmede çukurdaki değerin bu oranı kırpıntı olur.</summary>
        public static float Verim => 0.1f * (1 + Sv("verim") * 0.25f) * OyunAyar.Oran("verimKat"); // öğütmeyle değerin şu kadarı kırpıntı

        public static bool AletAcik(int i) => i switch
        {
            0 => true,
            1 => Sv("kurek") > 0,
            2 => Sv("kova") > 0,
            3 => Sv("vakum") > 0,
            _ => false
        };

        /// <summary>Yeteneği kırpıntıyla bir seviye yükseltir; tamamlanmış,
        /// kilitli ya da kırpıntı yetmiyorsa false döner.</summary>
        public static bool Al(Yetenek y)
        {
            // All checks run before any scrap is deducted, so a failed purchase changes nothing.
            if (y.Tamam || y.Kilitli || Kirpinti < y.Bedel) return false;
            Kirpinti -= y.Bedel;
            y.seviye++;
            Degisti?.Invoke();
            return true;
        }

        /// <summary>Yığından yüke alır: istenen, boş kapasite ve çukurda
        /// kalanla sınırlı.</summary>
        public static int Topla(int istenen, int katman)
        {
            if (turBitti) return 0;
            // Example: Kapasite 5,000, Yuk 4,800, Kalan 1,000, istenen 500 gives 200. If Yuk
            // exceeds a capacity that has since shrunk, free space is negative and nothing is
            // taken.
            long o = Math.Min(istenen, Math.Min((long)Kapasite - Yuk, Kalan));
            if (o <= 0) return 0;
            // The cast holds because o never exceeds istenen, an int.
            Yuk += (int)o;
            YukDeger += o;
            YukKatman[Mathf.Clamp(katman, 0, 4)] += o;
            Kalan -= o;
            Degisti?.Invoke();
            BitisDenetle();
            return (int)o;
        }

        /// <summary>Yüke sığmayan değer doğrudan öğütülür.</summary>
        public static void YuktenTasan(long deger, int katman)
        {
            // Goes through DronOgut, so the value is drawn from Kalan, not from the load.
            DronOgut(deger, katman);
        }
        /// <summary>Yüke deste, değer ve katman ekler.</summary>
        public static void YukEkle(int deste, long deger, int katman)
        {
            // No capacity check here; TasaniAktar later moves any excess to the hopper.
            Yuk += deste;
            YukDeger += deger;
            YukKatman[Mathf.Clamp(katman, 0, 4)] += deger;
            Degisti?.Invoke();
        }
        /// <summary>Yük kapasiteyi aşmışsa taşan kısım hazneye aktarılır.</summary>
        public static void TasaniAktar()
        {
            int cap = Kapasite;
            if (Yuk <= cap || Yuk <= 0) return;
            int tasanDeste = Yuk - cap;
            // Taşanın katman dağılımı yükteki oranla korunuyor.
            double fr = (double)tasanDeste / Yuk;
            long tasanDeger = (long)(YukDeger * fr);
            HazneDeste += tasanDeste;
            HazneDeger += tasanDeger;
            for (int k = 0; k < 5; k++)
            {
                // Each layer is truncated separately, so the moved layer values can total slightly
                // less than tasanDeger.
                long p = (long)(YukKatman[k] * fr);
                YukKatman[k] -= p;
                hazneKatman[k] += p;
            }
            Yuk = cap;
            YukDeger -= tasanDeger;
            Degisti?.Invoke();
        }
        public static int Bosalt()
        {
            // Returns the number of stacks moved, or 0 when the load is empty.
            int d = Yuk;
            if (d <= 0) return 0;
            HazneDeste += d;
            HazneDeger += YukDeger;
            for (int i = 0; i < 5; i++)
            {
                hazneKatman[i] += YukKatman[i];
                YukKatman[i] = 0L;
            }
            Yuk = 0; YukDeger = 0L;
            Degisti?.Invoke();
            return d;
        }

        public static void Isle(float dt)
        {
            if (HazneDeste <= 0.0001f || Kilitli) return;
            // The rate is the larger of AgizHiz and 0.45×HazneDeste×AgizHiz/5, so a large hopper
            // drains faster. Example: AgizHiz 5, HazneDeste 100, dt 0.02 gives 45×0.02/100 = 0.009
            // of the hopper this frame.
            float c = Mathf.Clamp01(Mathf.Max(AgizHiz, HazneDeste * 0.45f * (AgizHiz / 5f)) * dt / HazneDeste);
            long d = 0;
            long tamD;
            for (int i = 0; i < 5; i++)
            {
                // Tam öğütmede katmanın tamamı alınır, yuvarlama artığı kalmaz.
                long p = c >= 1f ? hazneKatman[i] : (long)(hazneKatman[i] * (double)c);
                hazneKatman[i] -= p;
                KatmanOgutulen[i] += p;
                d += p;
            }
            // c ≥ 1 empties the hopper exactly instead of leaving float residue.
            HazneDeste = c >= 1f ? 0f : HazneDeste * (1f - c);
            HazneDeger = c >= 1f ? 0L : HazneDeger - d;
            // A tiny leftover snaps to zero, together with its layer values.
            if (HazneDeste <= 0.0001f) { HazneDeste = 0f; HazneDeger = 0L; for (int i = 0; i < 5; i++) { hazneKatman[i] = 0L; } }
            Ogutulen += d;
            // Only the whole part of the accumulated scrap is paid; the fraction stays for the
            // next call.
            kirpintiArtik += d * (double)Verim;
            tamD = (long)kirpintiArtik;
            kirpintiArtik -= tamD;
            Kirpinti += tamD;
            Degisti?.Invoke();
            BitisDenetle();
        }

        public static long DronOgut(long deger, int katman)
        {
            // Grinds straight from the pit. Each nonzero grind pays at least 1 scrap: for example,
            // 5 at Verim 0.1 gives 0.5, which truncates to 0 and is raised to 1.
            deger = Math.Min(deger, Kalan);
            if (deger <= 0) return 0;
            Kalan -= deger;
            Ogutulen += deger;
            KatmanOgutulen[Mathf.Clamp(katman, 0, 4)] += deger;
            long kirpinti = Math.Max(1L, (long)(deger * Verim));
            Kirpinti += kirpinti;
            Degisti?.Invoke();
            BitisDenetle();
            return kirpinti;
        }

        /// <summary>Çukur boşalınca geri sayımı başlatır.</summary>
        private static void BitisDenetle()
        {
            if (Kalan > 0 || turBitti) return;
            // Only the first empty moment is recorded; later calls keep it.
            if (bitisBaslangic < 0f) bitisBaslangic = Time.time;
        }

        /// <summary>Geri sayımı ilerletir: çukur yeniden dolduysa iptal eder,
        /// süre dolunca turu başarıyla bitirir.</summary>
        public static void GeriSayimAdim()
        {
            // Must be polled each frame; the round only ends through this call or TuruBitir.
            if (bitisBaslangic < 0f || turBitti) return;
            // A pit refilled by YiginaEkle cancels the countdown.
            if (Kalan > 0) { bitisBaslangic = -1f; return; }
            if (Time.time - bitisBaslangic < BitisSure) return;
            bitisBaslangic = -1f;
            turBitti = true;
            W++;
            TurBitti?.Invoke(true);
        }

        /// <summary>Çukura malzeme geri ekler (EN_COK ile sınırlı) ve
        /// geri sayımı iptal eder.</summary>
        public static void YiginaEkle(long deger)
        {
            if (turBitti || deger <= 0) return;
            // Example: Kalan 99.9e9 plus 0.5e9 is clamped to 100e9; a pit already at the cap
            // ignores the call.
            if (Kalan >= EN_COK) return;
            Kalan = Math.Min(EN_COK, Kalan + deger);
            bitisBaslangic = -1f;
            Degisti?.Invoke();
        }

        public static void YigindanSil(long deger)
        {
            if (turBitti || deger <= 0) return;
            // Clamped at zero; BitisDenetle then starts the countdown if the pit is empty.
            Kalan = Math.Max(0L, Kalan - deger);
            Degisti?.Invoke();
            BitisDenetle();
        }

        /// <summary>Turu başarısız olarak hemen bitirir.</summary>
        public static void TuruBitir()
        {
            if (turBitti) return;
            turBitti = true;
            bitisBaslangic = -1f;
            TurBitti?.Invoke(false);
        }

        /// <summary>Yeni tur başlatırken malzemeyi sıfırlar;
        /// <paramref name="hepsi"/> true ise kırpıntı ve tüm yetenekler de
        /// sıfırlanır.</summary>
        public static void YeniTur(bool hepsi)
        {
            // Keeps W and AktifAlet. Unless hepsi is set, it also keeps Kirpinti, kirpintiArtik
            // and skill levels.
            Kalan = Baslangic;
            Ogutulen = 0;
            Yuk = 0; YukDeger = 0L;
            HazneDeste = 0f; HazneDeger = 0L;
            KilitBitis = SuperBitis = KosuBitis = CantaBitis = BuzBitis = 0f;
            SuperButce = 0L;
            for (int i = 0; i < 5; i++) { KatmanOgutulen[i] = 0; YukKatman[i] = 0; hazneKatman[i] = 0; }
            if (hepsi)
            {
                Kirpinti = 0; kirpintiArtik = 0;
                foreach (var y in Yetenekler) y.seviye = 0;
            }
            turBitti = false; bitisBaslangic = -1f;
            Degisti?.Invoke();
        }

        public static void Sifirla()
        {
            // Settings are reloaded first so Baslangic is current. Unlike YeniTur, this also
            // zeroes W and AktifAlet.
            AyarYukle();
            Kalan = Baslangic;
            Ogutulen = 0; Kirpinti = 0; Yuk = 0; YukDeger = 0L;
            AktifAlet = 0; HazneDeste = 0f; HazneDeger = 0L; kirpintiArtik = 0;
            for (int i = 0; i < 5; i++) { KatmanOgutulen[i] = 0; YukKatman[i] = 0; hazneKatman[i] = 0; }
            foreach (var y in Yetenekler) y.seviye = 0;
            W = 0; KilitBitis = SuperBitis = KosuBitis = CantaBitis = BuzBitis = 0f;
            SuperButce = 0L;
            turBitti = false; bitisBaslangic = -1f;
        }

        /// <summary>Baslangic değeri tur bitmemişse çukura anlık uygulanır.</summary>
        public static void BaslangicUygula()
        {
            // Refills the pit and clears grind totals; the load and hopper are left as they are.
            if (turBitti) return;
            Kalan = Baslangic;
            Ogutulen = 0;
            for (int i = 0; i < 5; i++) KatmanOgutulen[i] = 0;
            Degisti?.Invoke();
        }

        public static void DogrudanOgut(long deger, int katman)
        {
            // Same effect as DronOgut, without returning the scrap amount.
            DronOgut(deger, katman);
        }

        public const int PARA_OLCEK = 100;

        /// <summary>
        /// Groups digits the Turkish way, so 1234567 becomes "1.234.567".
        /// </summary>
        public static string Sayi(long n) => n.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
    }
}
