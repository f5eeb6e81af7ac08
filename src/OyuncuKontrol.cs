/*
 * First-person player control on a CharacterController; Kur wires in body, camera, pile and dump
 * box, and until it runs Update does nothing because cc is null. Each Update turns yaw and pitch,
 * moves with gravity and jumping, resets the player after a fall, handles dumping with E, then
 * drives digging. The hand and vacuum act on per-frame timers through Eylem, while shovel and
 * bucket run a 0..1 cycle that fires one hit per turn. Every hit ends in KaziYap or SuperCek,
 * which take pieces from the pile, hand them to OyunDurumu.Topla and raise Aldi. LateUpdate hides
 * head, neck and shoulder bones and puts the camera at the eye.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ogutucu
{
    [RequireComponent(typeof(CharacterController))]
    public class OyuncuKontrol : MonoBehaviour
    {
        /// <summary>
        /// yercekimi is subtracted from dikeyHiz per second; hassasiyet scales mouse delta into
        /// degrees of yaw and pitch.
        /// </summary>
        public float yercekimi = 22f, hassasiyet = 0.09f;
        public float gozYuksek = 2.45f, gozIleri = 0.22f;
        /// <summary>
        /// KaziYap is given uzanma for tools and elUzanma for the hand as its raycast length.
        /// </summary>
        public float uzanma = 4.5f, elUzanma = 4.3f;
        public Transform govde;
        public Camera kamera;
        public YiginCizici yigin;
        /// <summary>
        /// Only the x and z extent is used for distance, and a zero-size box counts as infinitely
        /// far.
        /// </summary>
        public Bounds bosaltmaAlani;

        CharacterController cc;
        Animator anim;
        Transform bas, boyun;
        /// <summary>
        /// Slot 0 stays null because the hand has no model; slots 1..3 are filled in Kur from
        /// ALET_MODEL.
        /// </summary>
        readonly GameObject[] aletler = new GameObject[ALET_SAYISI];
        float yaw, pitch, dikeyHiz;

        // ---- Testlere: doğrudan giriş ----
        public static bool TestKaz, TestIleri, TestZipla;
        public static float TestDonHiz;
        /// <summary>
        /// Only entries 1 and 2 are read, since AletDongusu runs only for shovel and bucket. With
        /// KaziHiz 1 a shovel cycle lasts 0.9 s and its hit lands at 0.30 of it, 0.27 s in.
        /// </summary>
        public static readonly float[] VURUS_ANI  = { 0f, 0.30f, 0.40f, 0f };
        public static readonly float[] DONGU_SURE = { 0f, 0.9f,  1.1f,  0f };
        public static float DunyaFov = 92f;

        // ---- SÜPER VAKUM ----
        public const float SUPER_UZANMA = 9f;
        /// <summary>
        /// Seconds of KaziHiz-scaled time between super pulls.
        /// </summary>
        public const float SUPER_ARALIK = 0.10f;
        public const float SUPER_YARICAP = 1.15f;
        Transform omuzSag, omuzSol;
        /// <summary>
        /// bosaltmaBitis is the time until which digging is blocked while the dump animation plays.
        /// </summary>
        float vakumSayac, bosaltmaBitis;
        /// <summary>
        /// Set when the cycle's hit has fired, so each cycle hits once.
        /// </summary>
        bool vurdu;
        /// <summary>
        /// Recorded in Kur and used by BasaDon and the fall reset.
        /// </summary>
        Vector3 baslangic;
        float baslangicYon;

        public const int ALET_SAYISI = 4;
        public static Vector3 SonKaziNokta;
        public static float SonKaziZaman = -9f;

        /// <summary>
        /// ALET_MODEL gives the child name under Alet_Soket for each tool; EYLEM gives the animator
        /// state played while that tool acts.
        /// </summary>
        static readonly string[] ALET_MODEL = { null, "Kurek", "Kova", "Vakum" };
        static readonly string[] EYLEM = { "Durus", "Kurek_Kaz", "Kova_Dok", "Vakum" };

        /// <summary>
        /// Raised with the amount that OyunDurumu.Topla accepted.
        /// </summary>
        public static event System.Action<long> Aldi;

        public int Alet { get; private set; } = 0;
        public bool PencereAcik { get; set; }
        public bool IzgaraYakin { get; private set; }
        public int SonBosaltilan { get; private set; }
        public float Yurume01 { get; private set; }
        public bool Yerde { get { return cc && cc.isGrounded; } }
        public bool Cekiyor { get; private set; }
        public bool CekimHedefVar { get; private set; }
        public Vector3 CekimHedef { get; private set; }
        public string Ipucu { get; private set; } = "";
        public float SonElAlis { get; private set; } = -10f;
        public float SonBosaltma { get; private set; } = -10f;
        public float EylemFaz { get; private set; } = -1f;   // 0..1 tur, -1 serbest
        public Vector3 SonAletNokta { get; private set; }
        public float Yaw => yaw;
        public float Pitch => pitch;

        /// <summary>
        /// Used as the length of the vacuum aiming ray in Update: 9 with super vacuum, elUzanma for
        /// the hand, otherwise uzanma.
        /// </summary>
        public float Erisim
        {
            get
            {
                if (Alet == 3 && OyunDurumu.SuperVakum) return SUPER_UZANMA;
                return Alet == 0 ? elUzanma : uzanma;
            }
        }

        /// <summary>
        /// Name of the current animator state, so Durum does not restart a crossfade already
        /// playing.
        /// </summary>
        string durum = "";
        int sonDongu = -1;
        /// <summary>
        /// elSayac starts high, so the first hand grab can fire at once; dusmeSiniri is set in Kur.
        /// </summary>
        float elSayac = 99f, dusmeSiniri = -50f;
        /// <summary>
        /// Below zero means no shovel or bucket cycle is running.
        /// </summary>
        float aletDongu = -1f;
        /// <summary>
        /// Copies of yigin.SonAlinan after a hand grab, and after a shovel or bucket hit, each
        /// stamped with its time.
        /// </summary>
        public readonly System.Collections.Generic.List<(Matrix4x4 m, int seri, int renk)> SonElDesteler
            = new System.Collections.Generic.List<(Matrix4x4, int, int)>();
        public readonly System.Collections.Generic.List<(Matrix4x4 m, int seri, int renk)> SonAletDesteler
            = new System.Collections.Generic.List<(Matrix4x4, int, int)>();
        public float SonAletAlis { get; private set; } = -10f;

        // Tek tuşla: 1 el · 2 kürek · 3 kova · 4 vakum.
        // Silah tekeri de (scroll) aynı kapıyı kullanır; açılmayan atlanır.
        public void AletSec(int i, bool zorla = false)
        {
            if (!zorla)
            {
                if (!OyunDurumu.AletAcik(i) || i == Alet) return;
            }
            Alet = i; aletDongu = -1;
            OyunDurumu.AktifAlet = i;
            Ses.Cal("alet", 0.5f, 0, 0.15f, 0.05f);
            for (int a = 1; a < ALET_SAYISI; a++)
                if (aletler[a]) aletler[a].SetActive(a == i);
        }

        public Bounds BosaltmaAlani => bosaltmaAlani;

        /// <summary>
        /// Horizontal distance from the player to the box footprint, 0 when inside. With the box x
        /// from 0 to 2 and p.x 3.5, dx is max(-3.5, 0, 1.5) = 1.5; with z inside, the result is
        /// 1.5.
        /// </summary>
        float BosaltmaUzaklik()
        {
            Bounds alan = bosaltmaAlani;
            if (alan.size == Vector3.zero) return float.MaxValue;
            Vector3 p = transform.position;
            float dx = Mathf.Max(alan.min.x - p.x, 0f, p.x - alan.max.x);
            float dz = Mathf.Max(alan.min.z - p.z, 0f, p.z - alan.max.z);
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        public void BasaDon()
        {
            // Faces the spawn heading with pitch 10.
            TestIsinla(baslangic, baslangicYon, 10f);
            dikeyHiz = 0f;
        }

        /// <summary>
        /// Must be called before Update acts. Every renderer outside Alet_Soket is disabled, so
        /// only tool models show; without a socket all are hidden.
        /// </summary>
        public void Kur(Transform govde, Camera kam, YiginCizici yigin,
                        Bounds bosaltma)
        {
            this.govde = govde; kamera = kam; this.yigin = yigin;
            this.bosaltmaAlani = bosaltma;
            cc  = GetComponent<CharacterController>();
            anim = govde.GetComponent<Animator>();
            anim.applyRootMotion = false;
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;    // kamera-dönükken ön yüz animasyonu donmasın

            Transform aletSoket = Bul(govde, "Alet_Soket");
            foreach (Renderer r in govde.GetComponentsInChildren<Renderer>(true))
                if (!aletSoket || !r.transform.IsChildOf(aletSoket)) r.enabled = false;

            bas = Bul(govde, "Head"); boyun = Bul(govde, "Neck");
            omuzSag = Bul(govde, "RightShoulder");
            omuzSol = Bul(govde, "LeftShoulder");
            Transform soket = Bul(govde, "Alet_Soket");
            for (int a = 1; a < ALET_SAYISI; a++)
                aletler[a] = soket ? Bul(soket, ALET_MODEL[a])?.gameObject : null;
            yaw = transform.eulerAngles.y;
            baslangic = transform.position;
            baslangicYon = yaw;
            // Falling 6 m below the pile base, or below the start height when there is no pile,
            // triggers the reset in Update.
            dusmeSiniri = yigin ? yigin.tabanY : transform.position.y;
            dusmeSiniri -= 6f;
            kamera.usePhysicalProperties = false;
            kamera.lensShift = Vector2.zero;
            DunyaFov = OyunAyar.F("fov"); kamera.fieldOfView = DunyaFov;
            kamera.nearClipPlane = 0.08f;
            // Paired with the unsubscribe in OnDestroy.
            OyunAyar.Degisti += AyarDegisti;
            // Forced because Alet is already 0 and the same-tool check would return.
            AletSec(0, true);
            Durum("Durus", 0.15f); Imlec(true);
        }

        void OnDestroy() { OyunAyar.Degisti -= AyarDegisti; }

        void AyarDegisti(string a)
        {
            // A null name is handled like a fov change.
            if (a != null && a != "fov") return;
            DunyaFov = OyunAyar.F("fov");
            if (kamera) kamera.fieldOfView = DunyaFov;
        }

        /// <summary>
        /// Depth-first search that includes k itself and returns the first match in child order.
        /// </summary>
        static Transform Bul(Transform k, string ad)
        { if (k.name == ad) return k;
          foreach (Transform c in k) { Transform r = Bul(c, ad); if (r) return r; }
          return null; }

        public void Imlec(bool kilit)
        {
            Cursor.lockState = kilit ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !kilit;
        }

        void Durum(string ad, float gecis = 0.15f)
        {
            if (durum == ad) return;                    // zaten bu durumda — dokunma
            durum = ad;
            anim.CrossFadeInFixedTime(ad, gecis);
            sonDongu = -1;
        }

        void Update()
        {
            Keyboard klavye = Keyboard.current;
            Mouse fare = Mouse.current;
            if (klavye == null || fare == null || cc == null) return;

            // A click relocks the cursor when no window is open.
            if (!PencereAcik && Cursor.lockState != CursorLockMode.Locked && fare.leftButton.wasPressedThisFrame)
                Imlec(true);
            bool giris = TestIleri || TestKaz || (!PencereAcik && Cursor.lockState == CursorLockMode.Locked);

            if (giris)
            {
                Vector2 fareHareket = fare.delta.ReadValue();
                float carpan = hassasiyet * OyunAyar.Oran("hassasiyet");
                yaw += fareHareket.x * carpan;
                // Moving the mouse up lowers pitch; it stays within ±80°.
                pitch = Mathf.Clamp(pitch - fareHareket.y * carpan, -80f, 80f);
            }
            // Applied in degrees per second, whether or not input is open.
            yaw += TestDonHiz * Time.deltaTime;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            if (giris)
            {
                if (klavye.digit1Key.wasPressedThisFrame) AletSec(0);
                if (klavye.digit2Key.wasPressedThisFrame) AletSec(1);
                if (klavye.digit3Key.wasPressedThisFrame) AletSec(2);
                if (klavye.digit4Key.wasPressedThisFrame) AletSec(3);
                float teker = fare.scroll.ReadValue().y;
                if (Mathf.Abs(teker) > 0.1f)
                {
                    for (int adim = 1; adim < ALET_SAYISI; adim++)
                    {
                        // Scrolling down steps forward: from tool 1 it tries 2, 3, 0. Scrolling up
                        // steps back: (1+3)%4 = 0, then 3, then 2. Locked tools are skipped, and
                        // nothing changes when none is open.
                        int sira = (Alet + (teker < 0f ? adim : ALET_SAYISI - adim)) % ALET_SAYISI;
                        if (OyunDurumu.AletAcik(sira)) { AletSec(sira); break; }
                    }
                }
            }

            Vector2 yon = Vector2.zero;
            if (giris)
            {
                if (klavye.wKey.isPressed || TestIleri) yon.y++;
                if (klavye.sKey.isPressed) yon.y--;
                if (klavye.dKey.isPressed) yon.x++;
                if (klavye.aKey.isPressed) yon.x--;
            }
            // Running needs Shift plus forward input.
            bool kos = giris && klavye.leftShiftKey.isPressed && yon.y > 0f;
            float hiz = (kos ? OyunAyar.F("kosu") : OyunAyar.F("yurume")) * OyunDurumu.HizCarpan;
            Vector3 hareket = transform.forward * yon.y + transform.right * yon.x;
            // Diagonal input (1,1) of length 1.41 is scaled to 1, so it is not faster.
            if (hareket.sqrMagnitude > 1f) hareket.Normalize();

            if (cc.isGrounded)
            {
                // A small downward speed keeps the controller pressed to the ground; gravity is
                // still applied below in the same frame.
                dikeyHiz = -2f;
                if (giris && (klavye.spaceKey.wasPressedThisFrame || TestZipla))
                {
                    dikeyHiz = OyunAyar.F("ziplama");
                    TestZipla = false;
                }
            }
            dikeyHiz -= yercekimi * Time.deltaTime;
            cc.Move((hareket * hiz + Vector3.up * dikeyHiz) * Time.deltaTime);
            // Eases toward 1 when running, 0.6 when walking and 0 when still, at 4 per second, so
            // 0 to 0.6 takes 0.15 s.
            Yurume01 = Mathf.MoveTowards(Yurume01,
                hareket.sqrMagnitude > 0.01f ? (kos ? 1f : 0.6f) : 0f, Time.deltaTime * 4f);

            if (transform.position.y < dusmeSiniri)
            {
                // The controller is disabled while teleporting because an enabled
                // CharacterController overrides direct position writes.
                cc.enabled = false;
                transform.position = baslangic;
                cc.enabled = true;
                dikeyHiz = 0f;
                Debug.LogWarning("KK: oyuncu zeminin altına düştü, başlangıca alındı.");
            }

            OyunDurumu.TasaniAktar();
            IzgaraYakin = BosaltmaUzaklik() < OyunDurumu.BosaltmaMenzil;
            bool dolu = OyunDurumu.Yuk >= OyunDurumu.Kapasite;

            if (IzgaraYakin && OyunDurumu.Yuk > 0 && giris && klavye.eKey.wasPressedThisFrame)
            {
                int bosaltilan = OyunDurumu.Bosalt();
                SonBosaltma = Time.time;
                SonBosaltilan = bosaltilan;
                Ses.Cal("bosalt", 1f, 2, 0.3f, 0.03f);
                OyunArayuz.Bildir(OyunDurumu.Sayi(bosaltilan) + " öğütücüde");
                bosaltmaBitis = Time.time + 1.2f;
                Durum("Kova_Dok", 0.1f);
            }

            bool superVakum = Alet == 3 && OyunDurumu.SuperVakum;
            // Digging needs the button or TestKaz, no panel under the pointer, free load (super
            // vacuum ignores this) and no dump in progress.
            bool kaz = giris && !OyunArayuz.PanoHedefte && (fare.leftButton.isPressed || TestKaz)
                       && (!dolu || superVakum) && Time.time > bosaltmaBitis;
            Cekiyor = kaz && Alet == 3;
            CekimHedefVar = false;
            // The aim point only counts on yigin.zemin within Erisim; SuperCek needs it.
            if (Cekiyor && yigin && yigin.zemin
                && yigin.zemin.Raycast(new Ray(kamera.transform.position, kamera.transform.forward), out RaycastHit hedef, Erisim))
            {
                CekimHedefVar = true;
                CekimHedef = hedef.point;
            }

            anim.speed = 1f;
            EylemFaz = -1f;
            // Capping at the grab interval keeps idle time from banking, so after a pause only one
            // grab fires at once.
            elSayac = Mathf.Min(elSayac + Time.deltaTime, Mathf.Max(0.05f, OyunDurumu.ElAralik));
            bool bosaltiyor = Time.time < bosaltmaBitis;
            // Hand and vacuum have no cycle, and dumping cancels any running one.
            if (bosaltiyor || Alet == 0 || Alet == 3) aletDongu = -1f;
            else AletDongusu(kaz);

            if (!bosaltiyor)
            {
                // A running cycle keeps the tool animation to its end even after the button is
                // released.
                if (kaz || aletDongu >= 0f)
                {
                    Durum(EYLEM[Alet], 0.12f);
                    if (kaz) Eylem();
                    if (Alet == 3 && kaz) EylemFaz = 0f;
                }
                else if (!cc.isGrounded) Durum("Zipla", 0.1f);
                else if (hareket.sqrMagnitude > 0.01f) Durum(Alet == 2 ? "Kova_Tasi" : kos ? "Kos" : "Yuru", 0.15f);
                else Durum("Durus", 0.25f);
            }
            Ipucu = IzgaraYakin && OyunDurumu.Yuk > 0 ? "E: öğütücüye boşalt" : "";
        }

        void Eylem()
        {
            // The hand grabs at most once per ElAralik.
            if (Alet == 0)
            {
                if (elSayac < OyunDurumu.ElAralik) return;
                elSayac = 0f;
                ElAl();
            }
            else if (Alet == 3)
            {
                bool superMi = OyunDurumu.SuperVakum;
                // The vacuum timer is scaled by KaziHiz; at KaziHiz 2 a normal pull (0.2) happens
                // every 0.1 s of real time.
                vakumSayac += Time.deltaTime * OyunDurumu.KaziHiz;
                if (vakumSayac < (superMi ? SUPER_ARALIK : 0.2f)) return;
                vakumSayac = 0f;
                if (superMi) SuperCek();
                else KaziYap(0.38f, 0.05f, 6, uzanma);
            }
        }

        /// <summary>
        /// Advances the cycle by KaziHiz over the tool's cycle length; KaziHiz is floored at 0.1.
        /// At the end, if still held, it wraps to the overshoot but at most 0.9 of the hit point
        /// (0.27 for the shovel), so the next hit still fires. When released it returns to idle.
        /// </summary>
        void AletDongusu(bool kaz)
        {
            if (aletDongu < 0f)
            {
                if (!kaz) return;
                aletDongu = 0f;
                vurdu = false;
            }
            aletDongu += Time.deltaTime * Mathf.Max(0.1f, OyunDurumu.KaziHiz) / DONGU_SURE[Alet];
            if (!vurdu && aletDongu >= VURUS_ANI[Alet])
            {
                vurdu = true;
                AletVurusu();
            }
            if (aletDongu >= 1f)
            {
                vurdu = false;
                aletDongu = kaz ? Mathf.Min(aletDongu - 1f, VURUS_ANI[Alet] * 0.9f) : -1f;
            }
            EylemFaz = aletDongu;
        }

        void AletVurusu()
        {
            // The shovel's radius grows with the root of KurekCarpan and its piece count linearly:
            // at 4 the radius is 1.0 and up to 40 pieces.
            if (Alet == 1)
                KaziYap(0.5f * Mathf.Sqrt(OyunDurumu.KurekCarpan), 0.16f,
                        Mathf.RoundToInt(10f * OyunDurumu.KurekCarpan), uzanma);
            else
                KaziYap(0.75f, 0.24f, 26, uzanma);
        }

        void ElAl()
        {
            // Pieces are copied only when something was taken.
            if (KaziYap(0.32f, 0.025f, OyunDurumu.Avuc, elUzanma) <= 0) return;
            SonElDesteler.Clear();
            SonElDesteler.AddRange(yigin.SonAlinan);
            SonElAlis = Time.time;
        }

        /// <summary>
        /// Aims at the pile floor; without a hit it falls back to the pile surface 1.1 m ahead, and
        /// gives up if that is more than 1.5 m above or below the player. Returns the accepted
        /// load, or 0.
        /// </summary>
        int KaziYap(float r, float derinlik, int enCok, float erisim)
        {
            if (!yigin) return 0;
            Ray isin = new Ray(kamera.transform.position, kamera.transform.forward);
            Vector3 nokta;
            if (yigin.zemin && yigin.zemin.Raycast(isin, out RaycastHit carpma, erisim))
            {
                nokta = carpma.point;
            }
            else
            {
                Vector3 on = transform.position + transform.forward * 1.1f;
                nokta = new Vector3(on.x, yigin.Yuzey(on), on.z);
                if (Mathf.Abs(nokta.y - transform.position.y) > 1.5f) return 0;
            }

            int bosYer = OyunDurumu.Kapasite - OyunDurumu.Yuk;
            if (bosYer <= 0) return 0;

            float basla = Time.realtimeSinceStartup;
            int yukCarpan = OyunDurumu.YUK_CARPAN[Mathf.Clamp(Alet, 0, 3)];
            // The piece count is capped by free space over the tool's multiplier, rounded up and
            // at least 1. With 7 free and a multiplier of 3 that is ceil(2.33) = 3, then limited
            // by enCok.
            int sinir = Mathf.Min(enCok, Mathf.Max(1, Mathf.CeilToInt(bosYer / (float)yukCarpan)));
            YiginCizici.KazSonuc sonuc = yigin.Kaz(nokta, r, derinlik, sinir);
            // The vortex receives the taken pieces before the result is checked.
            if (Alet == 3 && VakumGirdap.Ornek) VakumGirdap.Ornek.DesteCek(yigin.SonAlinan);
            // Olcum.KaziMs keeps the slowest dig seen, in milliseconds.
            Olcum.KaziMs = Mathf.Max(Olcum.KaziMs, (Time.realtimeSinceStartup - basla) * 1000f);
            if (sonuc.deste <= 0 && sonuc.deger <= 0) return 0;

            // A hit with value but no pieces still counts as one piece.
            int alinan = OyunDurumu.Topla(Mathf.Max(1, sonuc.deste) * yukCarpan, sonuc.katman);
            if (alinan <= 0) return 0;
            Aldi?.Invoke(alinan);
            SonKaziNokta = nokta;
            SonKaziZaman = Time.time;
            // Only shovel and bucket record pieces and point for SonAletDesteler.
            if (Alet == 1 || Alet == 2)
            {
                SonAletDesteler.Clear();
                SonAletDesteler.AddRange(yigin.SonAlinan);
                SonAletAlis = Time.time;
                SonAletNokta = nokta;
            }
            if (DarbeEfekti.Ornek) DarbeEfekti.Ornek.Darbe(nokta, Alet, r);
            if (Dokulme.Ornek) Dokulme.Ornek.KaziDokul(nokta, r, Alet);
            return alinan;
        }

        /// <summary>
        /// Uses the aim point from this frame's Update and ignores free space; whatever Topla does
        /// not accept goes to YuktenTasan unless OyunDurumu.Kilitli is set.
        /// </summary>
        void SuperCek()
        {
            if (!yigin || !CekimHedefVar) return;
            YiginCizici.KazSonuc sonuc = yigin.Kaz(CekimHedef, SUPER_YARICAP, 0.1f, 24);
            if (VakumGirdap.Ornek) VakumGirdap.Ornek.DesteCek(yigin.SonAlinan);
            if (sonuc.deste <= 0 && sonuc.deger <= 0) return;

            int istenen = Mathf.Max(1, sonuc.deste) * OyunDurumu.YUK_CARPAN[3];
            int alinan = OyunDurumu.Topla(istenen, sonuc.katman);
            Aldi?.Invoke(alinan);
            if (alinan < istenen && !OyunDurumu.Kilitli)
                OyunDurumu.YuktenTasan(istenen - alinan, sonuc.katman);
            if (Dokulme.Ornek) Dokulme.Ornek.KaziDokul(CekimHedef, SUPER_YARICAP, 3);
        }

        /// <summary>
        /// Changes only the height and clears vertical speed, keeping x and z.
        /// </summary>
        public void YukariAl(float y)
        {
            cc.enabled = false;
            Vector3 p = transform.position;
            p.y = y;
            transform.position = p;
            cc.enabled = true;
            dikeyHiz = 0f;
        }

        /// <summary>
        /// y becomes yaw and x becomes pitch.
        /// </summary>
        public void TestIsinla(Vector3 p, float y, float x)
        {
            cc.enabled = false;
            transform.position = p;
            cc.enabled = true;
            yaw = y;
            pitch = x;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        /// <summary>
        /// Calls the hit methods directly, skipping the timers, cycle and input checks, and returns
        /// how much Yuk grew.
        /// </summary>
        public int TestTopla(int kez)
        {
            int once = OyunDurumu.Yuk;
            for (int n = 0; n < kez; n++)
            {
                if (Alet == 0) ElAl();
                else AletVurusu();
            }
            return OyunDurumu.Yuk - once;
        }

        /// <summary>
        /// Unlike the E path it does not require Yuk &gt; 0, and only notifies and locks digging
        /// when something was dumped.
        /// </summary>
        public string TestBosalt()
        {
            if (BosaltmaUzaklik() >= OyunDurumu.BosaltmaMenzil)
                return "uzak (" + BosaltmaUzaklik().ToString("0.0") + " m)";
            int bosaltilan = OyunDurumu.Bosalt();
            SonBosaltma = Time.time;
            SonBosaltilan = bosaltilan;
            Ses.Cal("bosalt", 1f, 2, 0.3f, 0.03f);
            if (bosaltilan > 0)
            {
                OyunArayuz.Bildir(OyunDurumu.Sayi(bosaltilan) + " öğütücüde");
                bosaltmaBitis = Time.time + 1.2f;
                Durum("Kova_Dok", 0.1f);
            }
            return bosaltilan + " boşaltıldı";
        }

        void LateUpdate()
        {
            if (!kamera) return;
            // Reapplied every frame after animation has run, so the first-person view shows no
            // head, neck or shoulders.
            if (bas) bas.localScale = Vector3.zero;
            if (boyun) boyun.localScale = Vector3.zero;
            if (omuzSag) omuzSag.localScale = Vector3.zero;
            if (omuzSol) omuzSol.localScale = Vector3.zero;

            // Only looking down tilts the eye: at pitch 80 it drops 0.1 and moves 0.3 forward, at
            // 40 half of that, and looking up adds nothing.
            float egim = Mathf.Clamp01(pitch / 80f);
            Vector3 goz = transform.position
                          + Vector3.up * (gozYuksek - 0.1f * egim)
                          + transform.forward * (gozIleri + 0.3f * egim);
            kamera.transform.SetPositionAndRotation(goz, Quaternion.Euler(pitch, yaw, 0f));
        }
    }
}
