/*
 * Turns gift actions into game effects: changes to the pile value in OyunDurumu, falling decks,
 * upward suction, banners, sounds, drones, tools and timed boosts. Uygula normalizes the action
 * string, scales the amount by jeton × adet and routes it. Ekle actions queue falling Ucan entries
 * through YagmurBaslat. Sil actions enqueue points in hortumNokta, which HortumAdim drains one at
 * a time. Update advances the countdown, drains that queue, spawns fill rain and moves every entry
 * in ucanlar, which is either dropped onto yigin, handed to Dokulme or drawn directly. Kur
 * supplies the references and subscribes to TurBitti; the round-transition coroutine sets gecis,
 * blocking gifts for 3.5 s while the shared lists are cleared and the round resets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ogutucu
{
    /// Hediyenin dünyadaki fiziksel yansıması. Kademe büyüdükçe görsel etki de büyür:
    /// ince serpinti, dolu deste yağmuru, deste seli. Eklemeler gökten yığına yağar,
    /// silmeler hortumla yığından yukarı çekilip kaybolur.
    public class HediyeEylem : MonoBehaviour
    {
        /// <summary>
        /// Set in Kur and cleared in OnDestroy only while it still points to this instance.
        /// </summary>
        public static HediyeEylem Ornek;
        YiginCizici yigin;
        OyuncuKontrol oyuncu;
        Light kilitIsik;
        /// <summary>
        /// True while TurGecisi runs; Uygula then accepts a gift but applies nothing.
        /// </summary>
        bool gecis;
        /// <summary>
        /// Counts down between hortum steps; HortumAdim resets it to 0.14 s after each step.
        /// </summary>
        float hortumSayac;

        /// <summary>
        /// Upper bound on entries in ucanlar. YagmurBaslat, DolguYagmuru and HortumAdim each spawn
        /// only into the remaining room, so Sov asking for EN_COK_UCAN just fills whatever room is
        /// left.
        /// </summary>
        const int EN_COK_UCAN = 360;
        /// <summary>
        /// Indexed by tool number 1..3, and index 0 means no tool, so the loops that use it start
        /// at 1.
        /// </summary>
        static readonly string[] ALET_YETENEK = { null, "kurek", "kova", "vakum" };
        /// <summary>
        /// Indexed by the visual tier 0..4 from GorselKademe; gives the number of decks rained per
        /// Ekle gift.
        /// </summary>
        static readonly int[] DUSEN = { 8, 18, 34, 70, 140 }; // (ince→dev) kademeli yağmur
        /// <summary>
        /// Number of hortum points queued per Sil gift, indexed by the same tier.
        /// </summary>
        static readonly int[] HORTUM = { 1, 2, 4, 8, 14 };

        /// <summary>
        /// Fractional accumulator for DolguYagmuru, filled at 70 units per second; each whole unit
        /// spawns one deck.
        /// </summary>
        float dolguYagmurSayac;

        static bool EkleMi(string a) => a != null && a.StartsWith("Ekle");
        static bool SilMi(string a) => a != null && a.StartsWith("Sil");
        /// <summary>
        /// Level 3 or 2 needs both the trailing digit and an exact length (5 for Ekle, 4
        /// otherwise); "Sil3" gives 3, while "Ekle", "Ekle12" or "Ekle9" give 1.
        /// </summary>
        static int Seviye(string a) => a != null && a.EndsWith("3") && a.Length == (EkleMi(a) ? 5 : 4) ? 3
            : a != null && a.EndsWith("2") && a.Length == (EkleMi(a) ? 5 : 4) ? 2 : 1;

        /// Ekle/Sil eylemlerini Ekle1/2/3 ve Sil1/2/3 biçimine indirger; diğerleri bilinen eylemlerden olmalı
        public static string Normal(string a)
        {
            if (string.IsNullOrEmpty(a)) return null;
            // Any Ekle-prefixed string collapses to one of three forms, e.g. "EkleX" becomes
            // "Ekle1".
            if (EkleMi(a)) return "Ekle" + Seviye(a);
            if (SilMi(a)) return "Sil" + Seviye(a);
            // Other names survive only if listed in HediyeEslem.EYLEM; null makes Tanir false and
            // makes Uygula return false.
            return System.Array.IndexOf(HediyeEslem.EYLEM, a) >= 0 ? a : null;
        }

        public static long Miktar(string aksiyon, long toplamJeton)
        {
            // Value is max(1, toplamJeton) × JetonBasina × a config multiplier picked by level.
            // Sil2 reads "sil2Kat" and SuperVakum reads "superKat", while other actions get 0 and
            // thus 0. With 50 jetons, JetonBasina 2 and a multiplier of 3, Ekle yields 300 and Sil
            // yields −300.
            string a = Normal(aksiyon);
            double deger = System.Math.Max(1, toplamJeton) * (double)OyunDurumu.JetonBasina;
            double kat = EkleMi(a) ? OyunAyar.D("ekle" + Seviye(a) + "Kat") : SilMi(a) ? OyunAyar.D("sil" + Seviye(a) + "Kat") :
                a == "SuperVakum" ? OyunAyar.D("superKat") : 0;
            // The cap is applied before the cast so a huge product cannot overflow long.
            long m = (long)System.Math.Min(1.0e14, System.Math.Round(deger * kat));
            // Only Ekle is positive; callers negate the result for Sil and SuperVakum to pass a
            // positive amount to YigindanSil.
            return EkleMi(a) ? m : -m;
        }

        /// 10 / 100 / 500 / 5000 jeton kademeleri aynı zamanda yağmur ve hortum miktarını belirler
        public static int Kademe(long jeton) => jeton < 10 ? 0 : jeton < 100 ? 1 : jeton < 500 ? 2 : jeton < 5000 ? 3 : 4;
        /// <summary>
        /// Gift level raises the floor of the jeton tier. Ekle2 with 40 jetons has Kademe 1, which
        /// is lifted to 2, so DUSEN[2] = 34 decks fall.
        /// </summary>
        static int GorselKademe(string a, long jeton) { int s = Seviye(a), k = Kademe(jeton); return s >= 3 ? Mathf.Max(k, 3) : s == 2 ? Mathf.Max(k, 2) : k; }
        public static bool Tanir(string aksiyon) => Normal(aksiyon) != null;

        /// <summary>
        /// Stores the pile and player references used by every effect, publishes Ornek and builds
        /// the lock light.
        /// </summary>
        public void Kur(YiginCizici y, OyuncuKontrol o)
        {
            Ornek = this;
            yigin = y;
            oyuncu = o;
            // Kilit ışığı: ağzın üstünde kırmızı nokta ışık
            GameObject agiz = GameObject.Find("Ogutucu_Agiz");
            GameObject kl = new GameObject("Kilit_Isik");
            kl.transform.position = (agiz ? agiz.transform.position : Vector3.zero) + Vector3.up * 1.2f;
            kilitIsik = kl.AddComponent<Light>();
            kilitIsik.type = LightType.Point;
            kilitIsik.color = new Color(1f, 0.12f, 0.08f);
            kilitIsik.range = 14f;
            // Starts dark and disabled; Update enables it and pulses its intensity while
            // OyunDurumu.Kilitli holds.
            kilitIsik.intensity = 0;
            kilitIsik.shadows = LightShadows.None;
            kilitIsik.enabled = false;
            // Removed again in OnDestroy so a destroyed instance stops receiving round ends.
            OyunDurumu.TurBitti += TurBitti;
        }

        void OnDestroy()
        {
            OyunDurumu.TurBitti -= TurBitti;
            if (Ornek == this) Ornek = null;
        }

        /// <summary>
        /// Returns the display name from HediyeEslem for a recognized action, null otherwise.
        /// </summary>
        public static string EylemAdi(string aksiyon, long jeton = 1)
        {
            string a = Normal(aksiyon);
            return a == null ? null : HediyeEslem.Ad(a);
        }

        /// <summary>
        /// Returns false only for unrecognized actions; during a round transition it still returns
        /// true. adet is clamped to 1..999 and jeton to at least 1, so jeton 0 with adet 5 gives
        /// paket 5.
        /// </summary>
        public bool Uygula(string aksiyon, int adet, string kisiAd, string avatar, int jeton = 1)
        {
            string a = Normal(aksiyon);
            if (a == null) return false;
            if (gecis) return true; // tur geçişi sürerken hediye uygulanmaz
            adet = Mathf.Clamp(adet, 1, 999);
            long paket = (long)Mathf.Max(1, jeton) * adet;
            if (EkleMi(a))
            {
                int s = Seviye(a), kd = GorselKademe(a, paket);
                // The pile value changes at once; the rain that follows is only visual.
                OyunDurumu.YiginaEkle(Miktar(a, paket));
                YagmurBaslat(DUSEN[kd]);
                // Level 2+ gifts play "afis" with a second argument rising 0.12 per level; level 1
                // uses a value rising 0.1 per visual tier.
                Ses.Cal(s >= 2 ? "afis" : "yagmur", s >= 2 ? .75f + .12f * (s - 2) : .55f + .1f * kd, s >= 2 ? 3 : 2, .35f, .05f);
                if (s >= 2) Ses.Cal("yagmur", .9f, 2, .35f, .05f);
                if (yigin) yigin.HedefGuncelle(1.4f);
                // A banner and an extra wave appear only for level 2+ gifts or tier 3+ packets.
                if (s >= 2 || kd >= 3) Sov(true, s, kd, kisiAd);
            }
            else if (SilMi(a))
            {
                int s = Seviye(a), kd = GorselKademe(a, paket);
                HortumBaslat(HORTUM[kd]);
                Ses.Cal(s >= 2 ? "afis" : "hortum", s >= 2 ? .75f + .12f * (s - 2) : .55f + .1f * kd, s >= 2 ? 3 : 2, .35f, .05f);
                if (s >= 2) Ses.Cal("hortum", .9f, 2, .35f, .05f);
                // Miktar is negative for Sil, so it is negated here before the removal.
                OyunDurumu.YigindanSil(-Miktar(a, paket));
                if (s >= 2 || kd >= 3) Sov(false, s, kd, kisiAd);
            }
            else
            {
                // Timed gifts add adet × the configured duration to a shared end time in
                // OyunDurumu, capped by the matching "EnCok" key. DronEkle stops at "dronEnCok"
                // drones per gift.
                switch (a)
                {
                    case "DronEkle": Ses.Cal("hediye", .6f, 1, .25f, .05f); for (int i = 0; i < Mathf.Min(adet, OyunAyar.I("dronEnCok")); i++) DronEkle(kisiAd, avatar); break;
                    case "DronSil": Ses.Cal("hediye", .5f, 1, .25f, .05f); for (int i = 0; i < adet; i++) DronSil(); break;
                    case "AletYukselt": Ses.Cal("satinal", .5f, 1, .25f, .05f); for (int i = 0; i < adet; i++) AletDegis(1); break;
                    case "AletKucult": Ses.Cal("olmaz", .6f, 1, .25f, .05f); for (int i = 0; i < adet; i++) AletDegis(-1); break;
                    case "Kilitle": Ses.Cal("kilit", .8f, 2, .4f, .05f); OyunDurumu.SureEkle(ref OyunDurumu.KilitBitis, OyunAyar.F("kilitSure") * adet, OyunAyar.F("kilitEnCok")); break;
                    case "Kosu": Ses.Cal("hediye", .6f, 1, .25f, .05f); OyunDurumu.SureEkle(ref OyunDurumu.KosuBitis, OyunAyar.F("kosuSure") * adet, OyunAyar.F("kosuEnCok")); break;
                    case "Canta": Ses.Cal("satinal", .5f, 1, .25f, .05f); OyunDurumu.SureEkle(ref OyunDurumu.CantaBitis, OyunAyar.F("cantaSure") * adet, OyunAyar.F("cantaEnCok")); break;
                    case "Buz": Ses.Cal("kilit", .6f, 1, .25f, .05f); OyunDurumu.SureEkle(ref OyunDurumu.BuzBitis, OyunAyar.F("buzSure") * adet, OyunAyar.F("buzEnCok")); break;
                    case "Bitir": OyunDurumu.TuruBitir(); break;
                    case "SuperVakum":
                        SuperVakum(adet, -Miktar(a, paket), kisiAd);
                        break;
                }
            }
            // Runs after every applied branch so listeners see the new state.
            OyunDurumu.Bildir();
            return true;
        }

        /// Kademe yüksekse ekran afişi + ek dökülme/hortum dalgası
        void Sov(bool ekle, int sv, int kd, string kisiAd)
        {
            string kim = string.IsNullOrEmpty(kisiAd) ? "" : "@" + (kisiAd.Length > 16 ? kisiAd.Substring(0, 16) : kisiAd);
            bool buyuk = sv >= 3 || kd >= 4;
            string ad = ekle ? (sv >= 3 ? "DEV YIĞIN!" : sv == 2 ? "DESTE SELİ!" : "DESTE YAĞMURU!")
                             : (sv >= 3 ? "KASIRGA!" : sv == 2 ? "FIRTINA!" : "RÜZGÂR!");
            if (OyunArayuz.Ornek) OyunArayuz.Ornek.AfisHediye(ad, kim, ekle, buyuk ? 1f : .8f);
            if (ekle) YagmurBaslat(buyuk ? EN_COK_UCAN : 120);
            else HortumBaslat(buyuk ? 10 : 5);
        }

        /// Süpervakum: tüm aletleri açar, vakuma geçer, süresini uzatır ve değerini yığından düşer.
        void SuperVakum(int adet, long deger, string kisiAd)
        {
            // Raises every tool skill to at least level 1 before the player is switched to tool 3.
            for (int i = 1; i < ALET_YETENEK.Length; i++)
            {
                Yetenek y = OyunDurumu.Y(ALET_YETENEK[i]);
                if (y != null && y.seviye < 1) y.seviye = 1;
            }
            if (oyuncu) oyuncu.AletSec(3, true);
            // Duration is superSure × adet, capped by superEnCok.
            OyunDurumu.SuperEkle(0, OyunAyar.F("superSure") * adet, OyunAyar.F("superEnCok"));
            // deger arrives already positive from Uygula.
            OyunDurumu.YigindanSil(deger);
            string kim = string.IsNullOrEmpty(kisiAd) ? "" : "@" + (kisiAd.Length > 16 ? kisiAd.Substring(0, 16) : kisiAd);
            if (OyunArayuz.Ornek) OyunArayuz.Ornek.AfisHediye("SÜPER VAKUM!", kim, false, 1f, OyunArayuz.AfisTon.Mavi);
            Ses.Cal("afis", 1f, 3, .5f, 0f);
        }

        /// Yığının alanı; yığın hazır değilse varsayılan kutu
        Bounds YiginAlani() => yigin && yigin.Hazir ? yigin.Alan : new Bounds(Vector3.zero, Vector3.one * 10f);
        /// <summary>
        /// pay is the fraction of the width and depth trimmed from each side, so 0.25 keeps points
        /// in the middle half; y is always 0.
        /// </summary>
        Vector3 RastgeleNokta(float pay)
        {
            Bounds b = YiginAlani();
            return new Vector3(Random.Range(b.min.x + b.size.x * pay, b.max.x - b.size.x * pay), 0, Random.Range(b.min.z + b.size.z * pay, b.max.z - b.size.z * pay));
        }

        /// Havada uçan deste sayısı
        public int UcanSayi => ucanlar.Count;

        /// Kameranın baktığı zemin noktası; isabet yoksa kameranın önündeki nokta alana kısılır.
        Vector3 GorusNoktasi()
        {
            // Casts from the camera along its forward vector, up to 14 units, against the pile
            // floor collider and uses the flattened hit.
            Camera kam = oyuncu ? oyuncu.kamera : Camera.main;
            Bounds alan = YiginAlani();
            if (kam && yigin.zemin && yigin.zemin.Raycast(new Ray(kam.transform.position, kam.transform.forward), out RaycastHit h, 14f))
                return new Vector3(h.point.x, 0, h.point.z);
            // With no camera, a random point in the middle half of the area is used.
            if (!kam) return RastgeleNokta(.25f);
            // Without a hit, takes the point 9 units ahead horizontally, kept 3 units inside the
            // area edges.
            Vector3 ileri = kam.transform.forward; ileri.y = 0; ileri.Normalize();
            Vector3 nokta = kam.transform.position + ileri * 9f;
            return new Vector3(Mathf.Clamp(nokta.x, alan.min.x + 3, alan.max.x - 3), 0,
                               Mathf.Clamp(nokta.z, alan.min.z + 3, alan.max.z - 3));
        }

        /// Görüş noktası çevresinde n deste yağdırır; havadaki deste sayısı EN_COK_UCAN ile sınırlıdır
        void YagmurBaslat(int n)
        {
            if (!yigin) return;
            // Trimmed to the free room; if the list is already full, the loop below does not run.
            n = Mathf.Min(n, EN_COK_UCAN - ucanlar.Count);
            Bounds alan = YiginAlani();
            Vector3 merkez = GorusNoktasi();
            // Spread grows with the square root of the count: n = 34 gives 2.5 + 5.83 × 0.38 ≈
            // 4.72 units.
            float menzil = 2.5f + Mathf.Sqrt(n) * .38f;
            for (int i = 0; i < n; i++)
            {
                Vector3 nokta = merkez + new Vector3(Random.Range(-menzil, menzil), 0f, Random.Range(-menzil, menzil));
                nokta.x = Mathf.Clamp(nokta.x, alan.min.x + 1f, alan.max.x - 1f); nokta.z = Mathf.Clamp(nokta.z, alan.min.z + 1f, alan.max.z - 1f);
                // Landing height is floored just above the pile base so decks never target below
                // it.
                float yerY = yigin.Yuzey(nokta); if (yerY <= yigin.tabanY + .05f) yerY = yigin.tabanY + .05f;
                int kat = yigin.KatmanAt(yerY); int dn = Random.Range(0, 3);
                // Falls back to layer 0's template; if neither exists, that deck is skipped.
                Matrix4x4 k; if (!yigin.Kalip(kat, dn, out k) && !yigin.Kalip(0, dn, out k)) continue;
                // Starts 9 to 17 units above its landing spot, and each deck waits 0.05 s longer
                // than the previous one.
                ucanlar.Add(new Ucan { p = new Vector3(nokta.x, yerY + 9f + Random.Range(0, 8f), nokta.z),
                    v = Vector3.zero, r = Quaternion.Euler(0, Random.Range(0, 360f), 0),
                    dr = Quaternion.Euler(Random.Range(-200f, 200f), Random.Range(-200f, 200f), Random.Range(-200f, 200f)),
                    kalip = k, k = kat, c = dn, hedefY = yerY + .02f, bekle = i * .05f });
            }
            // Adds n/2 + 2 leaves, at most 40, spawned at most 13.5 high.
            if (Dokulme.Ornek) for (int i = 0; i < Mathf.Min(n / 2 + 2, 40); i++)
            {
                Vector3 nokta = merkez + new Vector3(Random.Range(-menzil, menzil), 0f, Random.Range(-menzil, menzil));
                nokta.y = Mathf.Min(yigin.Yuzey(nokta) + Random.Range(5f, 10f), 13.5f);
                Dokulme.Ornek.Yaprak(nokta, new Vector3(Random.Range(-.5f, .5f), -.5f, Random.Range(-.5f, .5f)), yigin.KatmanAt(nokta.y));
            }
        }

        /// Görüş noktası çevresinde sarmal dizilmiş hortum noktalarını sıraya alır.
        void HortumBaslat(int n)
        {
            // Points lie on a spiral stepping 2.4 rad per point with radius 0.8 + 0.35·i; point 2
            // sits 1.5 units out at 4.8 rad.
            Vector3 merkez = GorusNoktasi();
            for (int i = 0; i < n; i++)
            {
                float a = i * 2.4f, t = .8f + i * .35f;
                hortumNokta.Enqueue(merkez + new Vector3(Mathf.Cos(a) * t, 0f, Mathf.Sin(a) * t));
            }
        }

        /// Yığın dolgusu yükselirken sürekli geçici deste yağdırır; yüzeye inenler yığına bırakılır.
        void DolguYagmuru()
        {
            // Runs only while the pile fill is rising. At 60 fps about 1.17 units accrue per
            // frame, so usually one deck spawns and sometimes two.
            if (!yigin || !yigin.DolguYukseliyor) return;
            dolguYagmurSayac += Time.deltaTime * 70f;
            Bounds alan = YiginAlani(); Vector3 merkez = GorusNoktasi();
            while (dolguYagmurSayac >= 1f)
            {
                dolguYagmurSayac -= 1f;
                // Reaching the cap discards the backlog so no burst spawns once room frees up.
                if (ucanlar.Count >= EN_COK_UCAN) { dolguYagmurSayac = 0; return; }
                // Three quarters of the decks fall within ±10 of the view point; the rest fall at
                // a point from yigin.AlanNoktasi.
                Vector3 nokta = Random.value < .75f ? merkez + new Vector3(Random.Range(-10f, 10f), 0f, Random.Range(-10f, 10f)) : yigin.AlanNoktasi();
                nokta.x = Mathf.Clamp(nokta.x, alan.min.x + 1f, alan.max.x - 1f);
                nokta.z = Mathf.Clamp(nokta.z, alan.min.z + 1f, alan.max.z - 1f);
                float hedefY = yigin.HedefYuzey(nokta); int kat = 0; // en alt katman
                int dn = Random.Range(0, 3); Matrix4x4 k;
                if (!yigin.Kalip(kat, dn, out k)) continue;
                // Start height is capped at 14. These decks are temporary: they land when below
                // both the target surface (ustY) and the current surface (hedefY).
                ucanlar.Add(new Ucan { p = new Vector3(nokta.x, Mathf.Min(hedefY + 9f + Random.Range(0, 6f), 14f), nokta.z),
                    v = new Vector3(0, -2f, 0), r = Quaternion.Euler(0, Random.Range(0, 360f), 0),
                    dr = Quaternion.Euler(Random.Range(-200f, 200f), Random.Range(-200f, 200f), Random.Range(-200f, 200f)),
                    kalip = k, k = kat, c = dn, hedefY = yigin.Yuzey(nokta), ustY = hedefY, gecici = true });
            }
        }

        /// <summary>
        /// Every flying deck, shared by the spawners and Update; cleared during the round
        /// transition.
        /// </summary>
        readonly List<Ucan> ucanlar = new List<Ucan>();
        /// <summary>
        /// Pending suction points; HortumAdim removes one per step.
        /// </summary>
        readonly Queue<Vector3> hortumNokta = new Queue<Vector3>();

        /// <summary>
        /// Handles one queued point per 0.14 s. A point whose surface is at the base is dropped
        /// without digging, but the timer has already been reset.
        /// </summary>
        void HortumAdim()
        {
            if (hortumNokta.Count == 0 || !yigin) return;
            if ((hortumSayac -= Time.deltaTime) > 0) return;
            hortumSayac = .14f;
            Vector3 n = hortumNokta.Dequeue();
            n.y = yigin.Yuzey(n);
            if (n.y <= yigin.tabanY + .1f) return; // burada kazılacak yığın yok
            YiginCizici.KazSonuc sonuc = yigin.Kaz(n, .9f, .3f, 24);
            // Shows between 6 and 14 decks whatever was dug (2 shows 6, 30 shows 14), limited by
            // free room.
            int gosterilen = Mathf.Min(Mathf.Max(sonuc.deste, 6), 14, EN_COK_UCAN - ucanlar.Count);
            for (int i = 0; i < gosterilen; i++)
            {
                int dn = Random.Range(0, 3); Matrix4x4 k;
                if (!yigin.Kalip(sonuc.katman, dn, out k) && !yigin.Kalip(0, dn, out k)) continue;
                // Upward decks rise at 4 to 7 units per second and live 1.4 to 2 s, staggered 0.02
                // s apart.
                ucanlar.Add(new Ucan { p = n + new Vector3(Random.Range(-.8f, .8f), .1f, Random.Range(-.8f, .8f)),
                    v = new Vector3(Random.Range(-1f, 1f), Random.Range(4, 7f), Random.Range(-1f, 1f)),
                    r = Quaternion.Euler(0, Random.Range(0, 360f), 0),
                    dr = Quaternion.Euler(Random.Range(-300f, 300f), Random.Range(-300f, 300f), Random.Range(-300f, 300f)),
                    kalip = k, k = sonuc.katman, c = dn, yukari = true, omur = Random.Range(1.4f, 2f), bekle = i * .02f });
            }
        }

        /// <summary>
        /// One deck in flight: position, velocity, rotation and spin per second, template matrix,
        /// layer k and variant c, landing height, wait, remaining life, scale, and whether it rises
        /// or is a temporary fill deck.
        /// </summary>
        class Ucan
        {
            public Vector3 p, v; public Quaternion r, dr;
            /// Destenin yerel kalıp matrisi
            public Matrix4x4 kalip;
            public int k, c; public float hedefY, ustY, bekle, omur, olcek = 1f;
            public bool yukari, gecici;
        }

        /// <summary>
        /// Clones the main drone near it, marks it as a gift drone, wires it to the main drone's
        /// pile and mouth and records it in DronTasiyici.Hediye, up to the configured count.
        /// </summary>
        void DronEkle(string kisiAd, string avatar)
        {
            DronTasiyici ana = DronTasiyici.Ana;
            if (!ana || DronTasiyici.Hediye.Count >= OyunAyar.I("dronEnCok")) return;
            GameObject g = Instantiate(ana.gameObject, ana.transform.position + new Vector3(Random.Range(-3f, 3f), 2.5f, Random.Range(-3f, 3f)), ana.transform.rotation);
            g.name = "Dron_Hediye";
            DronTasiyici d = g.GetComponent<DronTasiyici>();
            d.hediyeDronu = true;
            d.Kur(ana.Yigin, ana.Agiz);
            DronTasiyici.Hediye.Add(d);
            if (!string.IsNullOrEmpty(kisiAd)) IsimEtiketi.Ekle(g.transform, kisiAd, avatar);
        }
        /// <summary>
        /// Scanning from the newest, the first live drone not already leaving is flagged gidiyor
        /// and dropped from the list. Only when none qualifies is the "dron" skill lowered by one,
        /// never below 0.
        /// </summary>
        void DronSil()
        {
            var l = DronTasiyici.Hediye;
            for (int i = l.Count - 1; i >= 0; i--)
                if (l[i] && !l[i].gidiyor) { l[i].gidiyor = true; l.RemoveAt(i); return; }
            Yetenek y = OyunDurumu.Y("dron");
            if (y != null && y.seviye > 0) y.seviye--;
        }
        /// <summary>
        /// Destroys every gift drone object and empties the shared list.
        /// </summary>
        void TumHediyeDronlariniKaldir()
        {
            foreach (DronTasiyici d in DronTasiyici.Hediye)
                if (d) Destroy(d.gameObject);
            DronTasiyici.Hediye.Clear();
        }
        /// <summary>
        /// acik becomes the highest open tool index, or 0 if none. Raising from 2 opens "vakum" and
        /// selects tool 3, while lowering from 2 closes "kova" and selects tool 1; raising at 3 or
        /// lowering at 0 changes nothing.
        /// </summary>
        void AletDegis(int yon)
        {
            int acik = 0;
            for (int i = 1; i < ALET_YETENEK.Length; i++) if (OyunDurumu.AletAcik(i)) acik = i;
            if (yon > 0 && acik < 3)
            {
                OyunDurumu.Y(ALET_YETENEK[acik + 1]).seviye = 1;
                if (oyuncu) oyuncu.AletSec(acik + 1, false);
            }
            else if (yon < 0 && acik > 0)
            {
                OyunDurumu.Y(ALET_YETENEK[acik]).seviye = 0;
                if (oyuncu) oyuncu.AletSec(acik - 1, true);
            }
        }

        /// <summary>
        /// Each round end starts its own transition coroutine.
        /// </summary>
        void TurBitti(bool yiginBitti) => StartCoroutine(TurGecisi(yiginBitti));
        /// <summary>
        /// Blocks gifts, announces the result and waits 3.5 s before resetting. The lists are
        /// emptied before the pile is refreshed so no old deck lands on the new pile. Gift drones
        /// are kept only when the pile was finished, and a fresh 60-deck rain starts before gifts
        /// are allowed again.
        /// </summary>
        IEnumerator TurGecisi(bool yiginBitti)
        {
            gecis = true;
            Ses.Cal(yiginBitti ? "win" : "afis", 1f, 3, 1f, 0f);
            if (yiginBitti) StartCoroutine(Kutlama());
            if (OyunArayuz.Ornek) OyunArayuz.Ornek.Afis(yiginBitti ? "YIĞIN BİTTİ!" : "TUR BİTTİ",
                yiginBitti ? "WIN " + OyunDurumu.W : "yeni yığın geliyor", yiginBitti, yiginBitti ? 1.45f : 1f);
            yield return new WaitForSeconds(3.5f);
            ucanlar.Clear();
            hortumNokta.Clear();
            if (Dokulme.Ornek) Dokulme.Ornek.Temizle(yiginBitti);
            if (!yiginBitti) TumHediyeDronlariniKaldir();
            if (DronTasiyici.Ana) DronTasiyici.Ana.Sifirla();
            foreach (DronTasiyici d in DronTasiyici.Hediye) if (d) d.Sifirla();
            if (yigin) yigin.Yenile();
            OyunDurumu.YeniTur(!yiginBitti);
            if (oyuncu) { oyuncu.BasaDon(); if (!yiginBitti) oyuncu.AletSec(0, true); }
            YagmurBaslat(60);
            gecis = false;
        }

        /// Yığın bitince kameranın önünde darbe ve yukarı fışkıran, oyuncunun önüne yağan yapraklar.
        IEnumerator Kutlama()
        {
            // Aims 6 units ahead of the camera at base height, kept 4 units inside the area. 46
            // waves at 0.055 s last about 2.5 s, inside the 3.5 s wait.
            Bounds alan = YiginAlani(); float taban = yigin ? yigin.tabanY : 0;
            Vector3 odak = new Vector3(alan.center.x, taban, alan.center.z);
            Camera kam = oyuncu ? oyuncu.kamera : Camera.main;
            Vector3 yan = Vector3.right;
            if (kam)
            {
                Vector3 ileri = kam.transform.forward; ileri.y = 0;
                // When the camera looks almost straight down, the area centre and the world right
                // axis stay in use.
                if (ileri.sqrMagnitude > .01f)
                {
                    ileri.Normalize();
                    yan = Vector3.Cross(Vector3.up, ileri);
                    odak = kam.transform.position + ileri * 6f; odak.y = taban;
                }
            }
            odak.x = Mathf.Clamp(odak.x, alan.min.x + 4f, alan.max.x - 4f);
            odak.z = Mathf.Clamp(odak.z, alan.min.z + 4f, alan.max.z - 4f);
            if (DarbeEfekti.Ornek) DarbeEfekti.Ornek.Darbe(odak + Vector3.up * .3f, 2, 1.6f);
            if (!Dokulme.Ornek) yield break;
            for (int dalga = 0; dalga < 46; dalga++)
            {
                // In the first 10 waves, three fountains 2.8 apart each throw 3 leaves, the middle
                // one 15% higher.
                if (dalga < 10) for (int y = -1; y <= 1; y++)
                {
                    Vector3 n = odak + yan * (y * 2.8f) + Vector3.up * .4f;
                    for (int i = 0; i < 3; i++)
                    {
                        float a = Random.Range(0f, Mathf.PI * 2f); Vector3 yon = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                        Dokulme.Ornek.Yaprak(n + yon * Random.Range(0f, .5f), yon * Random.Range(1.2f, 3.2f) + Vector3.up * Random.Range(9, 14f) * (y == 0 ? 1.15f : 1f), Random.Range(0, 5));
                    }
                }
                // From the second wave on, 4 leaves per wave fall 1.2 to 4.5 units in front of the
                // camera.
                if (kam && dalga >= 1)
                {
                    Vector3 oyuncuYeri = kam.transform.position, bakis = kam.transform.forward;
                    bakis.y = 0; bakis = bakis.sqrMagnitude > .01f ? bakis.normalized : Vector3.forward;
                    Vector3 ekranYan = Vector3.Cross(Vector3.up, bakis);
                    for (int i = 0; i < 4; i++)
                    {
                        float mesafe = Random.Range(1.2f, 4.5f), genislik = Random.Range(-.75f, .75f) * mesafe;
                        Vector3 n = oyuncuYeri + bakis * mesafe + ekranYan * genislik + Vector3.up * Random.Range(2.5f, 4.5f);
                        Dokulme.Ornek.Yaprak(n, new Vector3(Random.Range(-.6f, .6f), Random.Range(-5.5f, -3.5f), Random.Range(-.6f, .6f)), Random.Range(0, 5));
                    }
                }
                yield return new WaitForSeconds(.055f);
            }
        }

        /// <summary>
        /// Each frame advances the countdown, runs one suction step and the fill rain, then moves
        /// every deck.
        /// </summary>
        void Update()
        {
            OyunDurumu.GeriSayimAdim();
            HortumAdim();
            DolguYagmuru();
            bool kilitli = OyunDurumu.Kilitli;
            if (kilitIsik)
            {
                kilitIsik.enabled = kilitli;
                // Intensity pulses between 6 and 12 with a period of about 0.63 s.
                if (kilitli) kilitIsik.intensity = 6 + 6 * Mathf.Abs(Mathf.Sin(Time.time * 5f));
            }
            if (ucanlar.Count == 0 || !yigin) return;
            float dt = Time.deltaTime;
            // Walks backward so RemoveAt does not skip the next entry.
            for (int i = ucanlar.Count - 1; i >= 0; i--)
            {
                Ucan u = ucanlar[i];
                // Waiting decks are neither moved nor drawn.
                if (u.bekle > 0) { u.bekle -= dt; continue; }
                if (u.yukari)
                {
                    // Pushes sideways across the horizontal velocity to swirl; the small forward
                    // term keeps the vector nonzero when the deck has no horizontal speed.
                    Vector3 yanItki = Vector3.Cross(Vector3.up, new Vector3(u.v.x, 0, u.v.z).normalized + Vector3.forward * .01f);
                    u.v += yanItki * 9f * dt + Vector3.up * 3f * dt;
                    u.p += u.v * dt;
                    u.r = Quaternion.Normalize(Quaternion.Slerp(Quaternion.identity, u.dr, dt) * u.r);
                    // Shrinks over the last 0.6 s of life, so 0.3 s left gives half scale.
                    u.omur -= dt; u.olcek = Mathf.Clamp01(u.omur / .6f);
                    if (u.omur <= 0) { ucanlar.RemoveAt(i); continue; }
                }
                else
                {
                    // Gravity of 9 with a terminal fall speed of 11.
                    u.v.y = Mathf.Max(u.v.y - 9f * dt, -11f);
                    u.p += u.v * dt;
                    u.r = Quaternion.Normalize(Quaternion.Slerp(Quaternion.identity, u.dr, dt) * u.r);
                    // Re-reads the surface only when the cached height has not yet been reached.
                    // Above 150000 decks on the pile, the temporary deck is removed without being
                    // placed.
                    if (u.gecici && u.p.y <= u.ustY && (u.p.y <= u.hedefY || u.p.y <= (u.hedefY = yigin.Yuzey(u.p))))
                    {
                        if (yigin.Toplam < 150000)
                        {
                            Quaternion egik = Quaternion.Euler(0, u.r.eulerAngles.y, 0) * Quaternion.Euler(Random.Range(-12f, 12f), 0, Random.Range(-12f, 12f));
                            yigin.Birak(u.k, u.c, Matrix4x4.TRS(new Vector3(u.p.x, u.hedefY + .02f, u.p.z), egik, Vector3.one) * u.kalip);
                        }
                        ucanlar.RemoveAt(i); continue;
                    }
                    // Temporary decks are never handed to Dokulme.
                    if (u.gecici) { Ciz(u); continue; }
                    // Within 0.5 of landing, a deck that Dokulme accepts is removed; if it is
                    // refused, the deck keeps falling and is placed on the pile.
                    if (u.p.y <= u.hedefY + .5f && Dokulme.Ornek && Dokulme.Ornek.Deste(Matrix4x4.TRS(u.p, u.r, Vector3.one) * u.kalip, u.k, u.c, u.v, Random.onUnitSphere * Random.Range(2f, 6f), true))
                    { ucanlar.RemoveAt(i); continue; }
                    if (u.p.y <= u.hedefY)
                    {
                        // Yüzeye inen deste hafif eğik olarak yığına bırakılır.
                        Quaternion egik = Quaternion.Euler(0, u.r.eulerAngles.y, 0) * Quaternion.Euler(Random.Range(-12f, 12f), 0, Random.Range(-12f, 12f));
                        yigin.Birak(u.k, u.c, Matrix4x4.TRS(new Vector3(u.p.x, u.hedefY, u.p.z), egik, Vector3.one) * u.kalip);
                        ucanlar.RemoveAt(i); continue;
                    }
                }
                Ciz(u);
            }
        }

        /// <summary>
        /// Looks up the deck's layer and variant, skipping it if either is missing. Each mesh part
        /// is drawn with the material at the same index, at the deck's current scale, with shadows.
        /// </summary>
        void Ciz(Ucan u)
        {
            YiginCizici.Cesit cs = yigin.katman != null && u.k < yigin.katman.Length ? yigin.katman[u.k].cesit[u.c] : null;
            if (cs == null || cs.parca == null || cs.malzeme == null) return;
            Matrix4x4 m = Matrix4x4.TRS(u.p, u.r, Vector3.one * u.olcek) * u.kalip;
            for (int s = 0; s < cs.parca.Length && s < cs.malzeme.Length; s++)
                if (cs.parca[s] && cs.malzeme[s])
                { var rp = new RenderParams(cs.malzeme[s]) { shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, receiveShadows = true }; Graphics.RenderMesh(ref rp, cs.parca[s], 0, m); }
        }
    }
}
