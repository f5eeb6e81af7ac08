/*
 * Builds first-person arms and held tools under the camera, poses them every frame, and draws the
 * collected bundles flying to the hand or tool and being thrown on emptying. Kur has to run first.
 * It builds the right arm, and the left arm when one exists, from a Resources arm model, or else
 * cuts the right arm out of the character's skinned mesh. It then moves the body's tools into a
 * hand socket and reads the bundle meshes from YiginCizici; until it finishes, hazir stays false
 * and LateUpdate does nothing. LateUpdate compares OyuncuKontrol's pickup and emptying timestamps
 * with the last values it saw to start hand curves, flights and throws. It then places the
 * shoulder, forearm, hand, fingers, socket and left arm in a camera space scaled to a fixed field
 * of view. Bundles are drawn directly with Graphics.RenderMesh, and the cekilen, bekleyenVaris and
 * gosterilenDeste state ties flight arrivals to the number of bundles fanned in the hand.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Linq;

namespace Ogutucu
{
    // Birinci kişi kollar, eller ve eldeki aletler; toplanan destelerin
    // ele ya da alete uçuşu ve boşaltırken fırlatılması.
    [DefaultExecutionOrder(100)]
    public class ElGorunumu : MonoBehaviour
    {
        /// <summary>
        /// Uniform arm scale folded into kok.localScale each frame; YeniKolKur overwrites it with
        /// yeniOlcek when the separate arm model loads.
        /// </summary>
        public float olcek = 0.75f;
        /// <summary>
        /// Empty-hand pose in virtual camera space (position, forearm direction, twist in degrees);
        /// LateUpdate blends it toward the yuk* pose by yukKaris when alet is 0.
        /// </summary>
        public Vector3 bosKonum = new Vector3(0.34f, -0.36f, 0.28f);
        public Vector3 bosYon = new Vector3(-0.35f, 0.45f, 1f);
        public float bosBurgu = 165f;
        public Vector3 yukKonum = new Vector3(0.3f, -0.32f, 0.3f);
        public Vector3 yukYon = new Vector3(-0.45f, 0.45f, 1f);
        public float yukBurgu = 120f;
        /// <summary>
        /// Extra Euler rotation applied over the hand bone's rest rotation every frame.
        /// </summary>
        public Vector3 bilek = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Sign of the finger curl angle; YeniKolKur sets it to -1 for the separate arm model.
        /// </summary>
        public float kivrimYon = 1f;
        /// <summary>
        /// Values below 0.5 curl fingers about the local X axis, anything else about Z; YeniKolKur
        /// resets it to 0.
        /// </summary>
        public float kivrimEkseni;
        /// <summary>
        /// Final size of a fanned bundle; Kur divides it by the stack's desteBoy when that is above
        /// 0.01, e.g. desteBoy 2 turns 0.6 into 0.3.
        /// </summary>
        public float desteOlcek = 0.6f;
        // Elde tutulan destelerin yelpazesi (kamera uzayında)
        public Vector3 yelpazeKonum = new Vector3(0f, 0.01f, 0f);
        /// <summary>
        /// Euler rotation applied to the whole fan before each bundle's own spread angle in
        /// YelpazeMatrisi.
        /// </summary>
        public Vector3 yelpazeDonus = new Vector3(0f, 0f, 0f);
        [Header("Ele uçuş (elle toplama)")]
        public float ucusSure = 0.46f;
        /// <summary>
        /// Upward lift added to the first Bezier control point of a hand flight, making the arc
        /// rise before it comes toward the view.
        /// </summary>
        public float ucusYay = 1.1f;
        /// <summary>
        /// Second Bezier control point of a hand flight, given in virtual camera space and mapped
        /// through sanal each frame.
        /// </summary>
        public Vector3 ucusGecit = new Vector3(0.05f, 0.22f, 0.95f);
        /// <summary>
        /// Colour multiplier at launch; CekilenCiz lerps it down to 1.08 over the first 55% of each
        /// flight.
        /// </summary>
        public float ucusParlak = 1.45f;
        /// <summary>
        /// Spin speed in degrees per second; it falls to 15% of this value as the eased progress
        /// reaches 1.
        /// </summary>
        public float ucusDonus = 900f;
        /// <summary>
        /// Upper limit on the cekilen list, shared by hand flights, tool flights and their crumbs.
        /// </summary>
        public int ucusEnCok = 90;
        [Header("Alete uçuş (kürek / kova)")]
        public float aletUcusSure = 0.36f;
        public float aletUcusYay = 0.75f;
        /// <summary>
        /// Scale a tool flight reaches at 80% of its time before shrinking; Kur divides it by
        /// desteBoy like desteOlcek.
        /// </summary>
        public float aletDesteOlcek = 0.25f;
        /// <summary>
        /// Most real bundles sampled from one tool pickup; larger pickups are thinned evenly.
        /// </summary>
        public int aletUcusEnCok = 18;
        /// <summary>
        /// Per-tool forearm pose (position, direction, twist) used by LateUpdate instead of the
        /// hand pose when alet is 1, 2 or 3.
        /// </summary>
        public Vector3 kurekKonum = new Vector3(0.42f, -0.52f, 0.10f);
        public Vector3 kurekYon = new Vector3(-0.20f, 0.25f, 0.95f);
        public float kurekBurgu = 165f;
        public Vector3 kovaKonum = new Vector3(0.44f, -0.28f, 0.28f);
        public Vector3 kovaYon = new Vector3(-0.20f, 0.35f, 0.91f);
        public float kovaBurgu = 165f;
        public Vector3 vakumKonum = new Vector3(0.64f, -0.43f, 0.12f);
        public Vector3 vakumYon = new Vector3(-0.30f, 0.20f, 0.93f);
        public float vakumBurgu = 165f;
        /// <summary>
        /// Tool rotation in the forearm frame as Euler angles; AletNisan overwrites these at
        /// runtime.
        /// </summary>
        public Vector3 kurekDonus = new Vector3(353.8f, 341.2f, 180f);
        public Vector3 kovaDonus = new Vector3(26.6f, 346f, 353.6f);
        public Vector3 vakumDonus = new Vector3(88f, 341.3f, 180f);
        /// <summary>
        /// Extra turn about the tool's local up axis after the *Donus rotation; AletNisan resets it
        /// to 0.
        /// </summary>
        public float kurekSap;
        public float kovaSap;
        public float vakumSap;
        /// <summary>
        /// Per-tool size factors used for the socket scale; for the separate arm they are
        /// multiplied by aletOlcek.
        /// </summary>
        public float kurekOlcek = 0.52f;
        public float kovaOlcek = 0.5f;
        public float vakumOlcek = 0.45f;
        /// <summary>
        /// Arm scale used once the separate model loads, and the extra tool size factor applied
        /// only with that model.
        /// </summary>
        public float yeniOlcek = 1.15f;
        public float aletOlcek = 1.25f;
        /// <summary>
        /// Grip offset in hand-bone space; the socket parent is placed here, and flights and the
        /// fan aim at this point on the separate arm.
        /// </summary>
        public Vector3 elTutus = new Vector3(0f, 0.075f, -0.03f);
        /// <summary>
        /// Left shoulder and elbow reference points in virtual camera space; SolKol scales their x
        /// by yatayOran as it does for the right arm.
        /// </summary>
        public Vector3 solOmuz = new Vector3(-0.42f, -0.62f, -0.3f);
        public Vector3 solDirsek = new Vector3(-0.3f, -0.5f, 0.1f);
        /// <summary>
        /// Distance along the socket's forward axis where the left hand holds alet 1; solVakumTut
        /// is the socket-space grip point for alet 3.
        /// </summary>
        public float solKurekPay = 0.835f;
        public Vector3 solVakumTut = new Vector3(0f, -0.465f, -0.15f);
        /// <summary>
        /// Fixed finger curl of the left hand, how far its forearm is bent away from the handle
        /// axis (0 none, 1 fully perpendicular), and the fraction of the palm twist applied.
        /// </summary>
        public float solKivrim = 0.82f;
        public float solDik = 0.6f;
        public float solHizala = 1f;
        public float solBurgu;
        public Vector3 solBilek = Vector3.zero;
        /// <summary>
        /// Socket-space distances used by the tool load drawing, the flight targets and AletNisan;
        /// the KOVA_* pairs are blended by YukOran.
        /// </summary>
        private const float KUREK_AGIZ = 1.32f;
        private const float KOVA_ORTA = 0.35f;
        private const float KOVA_DIP = -0.50f;
        private const float KOVA_UST = -0.20f;
        private const float KOVA_IC_DIP = 0.184f;
        private const float KOVA_IC_UST = 0.223f;
        /// <summary>
        /// Offset added to the socket in the tool's base frame and mapped through sanal; AletNisan
        /// rewrites kurekKaydir along the aim axis.
        /// </summary>
        public Vector3 kurekKaydir = new Vector3(0.096f, -0.033f, -0.282f);
        public Vector3 kovaKaydir = Vector3.zero;
        public Vector3 vakumKaydir = Vector3.zero;
        /// <summary>
        /// Right shoulder pivot in virtual camera space; the wrist target is swung around it, and
        /// the upper arm points from it.
        /// </summary>
        public Vector3 omuz = new Vector3(0.42f, -0.62f, -0.30f);
        [Header("Sağ el kavrayışı")]
        public float sagDik = 0.65f;
        public float sagHizala = 1f;
        /// <summary>
        /// Scales both the positional and rotational look sway.
        /// </summary>
        public float bakisSalinim = 1f;
        [Header("Hareket")]
        public float kameraTepme = 1f;
        /// <summary>
        /// Seconds for the tool-switch transition, floored at 0.05 to avoid dividing by zero.
        /// </summary>
        public float gecisSure = 0.42f;
        [Header("Görüş")]
        public float gorunumFov = 70f;
        [Header("Aletteki yük")]
        public float kovaYukDeste = 0.19f, kurekYukDeste = 0.24f;

        /// <summary>
        /// Aspect ratio override shared by all instances; when above 0 it replaces kam.aspect in
        /// the horizontal squeeze and in AletNisan.
        /// </summary>
        public static float OranZorla;

        OyuncuKontrol oyuncu;
        Camera kam;
        YiginCizici yigin;
        /// <summary>
        /// Root under the camera that holds both arm hierarchies; LateUpdate resets its local
        /// transform and scales it by sanalK and olcek.
        /// </summary>
        Transform kok;
        Transform ustKol;
        Transform onKol;
        Transform el;
        /// <summary>
        /// Rest rotation of the hand bone captured at build time; finger and wrist poses are
        /// applied on top of it.
        /// </summary>
        Quaternion elDinlenme;
        /// <summary>
        /// True only after YeniKolKur succeeds; it selects the grip offset, tool tilt, socket
        /// scaling and the left arm.
        /// </summary>
        bool yeniKol;
        Transform solUst;
        Transform solOn;
        Transform solEl;
        Quaternion solElDinlenme;
        GameObject solModel;
        Transform solIsaret1;
        Transform solSerce1;
        Transform sagIsaret1;
        Transform sagSerce1;
        SkinnedMeshRenderer smr;
        /// <summary>
        /// Set at the end of Kur; LateUpdate, VakumAgzi and DenemeHedef return early until then.
        /// </summary>
        bool hazir;
        /// <summary>
        /// Alet_Soket created by AletleriTasi under Alet_R on the hand bone; it stays null when the
        /// body has no Alet_Soket.
        /// </summary>
        Transform soket;
        GameObject kurekYuk;
        GameObject kovaDolu;
        Mesh[] desteParca;
        Material[] desteMalz;
        /// <summary>
        /// Scale-only copy of the stack template, mirrored on z when the template's determinant is
        /// negative so its handedness is kept.
        /// </summary>
        Matrix4x4 desteKalip;
        Vector3 desteMerkez;
        /// <summary>
        /// Turns a bundle so its shortest axis faces forward and its longest faces up.
        /// </summary>
        Quaternion desteYon = Quaternion.identity;
        float desteUzun = 0.3f;
        /// <summary>
        /// Real hand flights that have arrived but are not yet in the fan; LateUpdate moves one per
        /// frame into gosterilenDeste.
        /// </summary>
        int bekleyenVaris;
        /// <summary>
        /// Catch pulse set to 1 on each real arrival and lowered by 7 per second; it dips the hand
        /// and briefly enlarges the tool load.
        /// </summary>
        float yakala;
        float faz;
        float yukKaris;
        float kivrim;
        /// <summary>
        /// Hides the tool load while the first real bundles fly to an empty tool; cleared on their
        /// arrival, when the load becomes 0, or 1.2 s after it was set.
        /// </summary>
        bool aletYukBekle;
        float aletYukZaman;
        bool aletYuklu;
        /// <summary>
        /// Number of bundles fanned in the hand, 0 to 7.
        /// </summary>
        int gosterilenDeste;
        /// <summary>
        /// Camera rotation from the previous frame, used to get the turning speed; kamIlk seeds it
        /// on the first frame so no false jump appears.
        /// </summary>
        Quaternion sonKamDonus;
        bool kamIlk = true;
        Vector2 bakisSal;
        Vector2 bakisSalHiz;
        /// <summary>
        /// Socket rotation, scale and local position captured after the tools are moved; LateUpdate
        /// restores scale and position from these every frame.
        /// </summary>
        Quaternion soketDinlenme;
        Vector3 soketOlcek = Vector3.one;
        Vector3 soketYerel;
        /// <summary>
        /// Vakum transform and its mouth point in socket space, found once on first use and then
        /// cached.
        /// </summary>
        Transform vakumModel;
        Vector3 vakumAgizYerel;
        bool vakumAgizBakildi;
        /// <summary>
        /// Smoothed action offset (position and Euler angles) that follows the pickup, tool or
        /// vakum curves.
        /// </summary>
        Vector3 eylemP;
        Vector3 eylemR;
        /// <summary>
        /// Spring states for pickup hits; impulses go into the velocity fields and Yay pulls them
        /// back to zero.
        /// </summary>
        Vector3 darbeP;
        Vector3 darbeHizP;
        Vector3 darbeR;
        Vector3 darbeHizR;
        /// <summary>
        /// Camera kick spring, in Euler degrees.
        /// </summary>
        Vector3 tepme;
        Vector3 tepmeHiz;
        /// <summary>
        /// Landing dip spring, fed after longer falls.
        /// </summary>
        Vector3 inisP;
        Vector3 inisHiz;
        Vector3 bakisDon;
        Vector3 bakisDonHiz;
        float yurumeKaris;
        float nefes;
        float havaSure;
        float vakumKaris;
        MaterialPropertyBlock ucusMpb;
        /// <summary>
        /// Left arm fade from 0 to 1; its model is hidden while this is at or below 0.01.
        /// </summary>
        float solGorunum;
        /// <summary>
        /// Starts at -1 so the first LateUpdate counts as a tool change and runs the transition.
        /// </summary>
        int sonAlet = -1;
        /// <summary>
        /// Phases from 0 to 1 for tool switching, hand pickup and emptying; 1 means idle.
        /// </summary>
        float aletGecis = 1f;
        float alis = 1f;
        float bosaltma = 1f;
        /// <summary>
        /// Last seen OyuncuKontrol timestamps; the -10 start lets any later time trigger.
        /// </summary>
        float sonAlisGoruldu = -10f;
        float sonBosaltmaGoruldu = -10f;
        float sonAletGoruldu = -10f;
        /// <summary>
        /// Ratio of the real to the virtual half-angle tangents, and the camera matrix with x and y
        /// scaled by it; points built in virtual space go through sanal to reach the world.
        /// </summary>
        float sanalK = 1f;
        Matrix4x4 sanal = Matrix4x4.identity;
        /// <summary>
        /// Aspect divided by 1.7778 and clamped to 0.38–1; it squeezes the arms' x so narrow
        /// screens keep them in view.
        /// </summary>
        float yatayOran = 1f;

        /// <summary>
        /// Finger bones with their rest rotation and curl weight, filled once when the arm is
        /// built.
        /// </summary>
        readonly List<(Transform kemik, Quaternion dinlenme, float agirlik)> parmak = new List<(Transform kemik, Quaternion dinlenme, float agirlik)>();
        readonly List<(Transform kemik, Quaternion dinlenme, float agirlik)> solParmak = new List<(Transform kemik, Quaternion dinlenme, float agirlik)>();
        /// <summary>
        /// Thrown bundles from the fallback throw: position, velocity, rotation and seconds of life
        /// left.
        /// </summary>
        readonly List<(Vector3 konum, Vector3 hiz, Quaternion don, float omur)> ucan = new List<(Vector3 konum, Vector3 hiz, Quaternion don, float omur)>();
        /// <summary>
        /// Bundles and crumbs in flight toward the hand or tool.
        /// </summary>
        readonly List<Cekilen> cekilen = new List<Cekilen>();

        /// <summary>
        /// Bone names in a fixed order; KolKur needs the first three, and its ebeveyn table relies
        /// on this order.
        /// </summary>
        static readonly string[] KEMIK = { "RightArm", "RightForeArm", "RightHand", "RightHandIndex1", "RightHandIndex2", "RightHandIndex3", "RightHandThumb1", "RightHandThumb2" };

        /// <summary>
        /// Action curve keys for alet 1: time, position offset, Euler offset and the vur flag. Zero
        /// first and last keys make the motion start and end at rest.
        /// </summary>
        static readonly Anahtar[] KUREK_EGRI =
        {
            A(0f, 0f, 0f, 0f, 0f, 0f, 0f),
            A(0.17f, 0.018f, 0.04f, -0.075f, -15f, 5f, -8f),
            A(0.3f, -0.03f, -0.09f, 0.215f, 21f, -5f, 6f, true),
            A(0.37f, -0.026f, -0.098f, 0.2f, 24f, -5f, 9f),
            A(0.58f, 0.006f, 0.055f, 0.04f, -17f, 1f, -5f),
            A(0.8f, 0f, -0.008f, -0.008f, 3f, 0f, 1f),
            A(1f, 0f, 0f, 0f, 0f, 0f, 0f),
        };
        /// <summary>
        /// Action curve for alet 2, with its vur key later than in KUREK_EGRI and larger rotations.
        /// </summary>
        static readonly Anahtar[] KOVA_EGRI =
        {
            A(0f, 0f, 0f, 0f, 0f, 0f, 0f),
            A(0.2f, 0.012f, 0.06f, -0.05f, -12f, 3f, 6f),
            A(0.4f, -0.028f, -0.105f, 0.2f, 36f, -4f, -6f, true),
            A(0.48f, -0.026f, -0.112f, 0.19f, 40f, -4f, -8f),
            A(0.7f, 0.004f, 0.07f, 0.01f, -20f, 1f, 4f),
            A(0.86f, 0f, -0.01f, 0f, 4f, 0f, -1f),
            A(1f, 0f, 0f, 0f, 0f, 0f, 0f),
        };
        /// <summary>
        /// Hand pickup curve; LateUpdate weakens it by 1/sqrt(ToplamaHiz), so ToplamaHiz 4 halves
        /// it.
        /// </summary>
        static readonly Anahtar[] EL_EGRI =
        {
            A(0f, 0f, 0f, 0f, 0f, 0f, 0f),
            A(0.32f, -0.045f, -0.05f, 0.15f, 16f, -6f, -10f),
            A(0.46f, -0.04f, -0.058f, 0.14f, 19f, -6f, -14f, true),
            A(0.72f, 0.004f, 0.022f, -0.02f, -6f, 1f, 4f),
            A(1f, 0f, 0f, 0f, 0f, 0f, 0f),
        };
        /// <summary>
        /// Emptying curve, of which only p.x is read as dokme: it dips to -0.18, holds 1 from 0.42
        /// to 0.62, then returns to 0; the 0.42 key matches the throw threshold in LateUpdate.
        /// </summary>
        static readonly Anahtar[] BOSALTMA_EGRI =
        {
            A(0f, 0f, 0f, 0f, 0f, 0f, 0f),
            A(0.18f, -0.18f, 0f, 0f, 0f, 0f, 0f),
            A(0.42f, 1f, 0f, 0f, 0f, 0f, 0f, true),
            A(0.62f, 1f, 0f, 0f, 0f, 0f, 0f),
            A(0.88f, 0.06f, 0f, 0f, 0f, 0f, 0f),
            A(1f, 0f, 0f, 0f, 0f, 0f, 0f),
        };
        // x, y, dönüş (derece), yükseklik payı
        static readonly Vector4[] KOVA_YER =
        {
            new Vector4(0f, 0f, 20f, 0.02f),
            new Vector4(0.075f, 0.045f, 75f, 0f),
            new Vector4(-0.07f, 0.055f, -35f, 0.005f),
            new Vector4(0.06f, -0.07f, 130f, 0f),
            new Vector4(-0.08f, -0.05f, 50f, 0.01f),
            new Vector4(0.005f, 0.1f, -80f, -0.005f),
            new Vector4(0f, -0.105f, 10f, -0.005f),
        };
        /// <summary>
        /// Load bundle spots for alet 1: x, distance along the blade (made z by BS), turn in
        /// degrees, and w, which adds 0.045 more downward offset.
        /// </summary>
        static readonly Vector4[] KUREK_YER =
        {
            new Vector4(0f, -1.3f, 5f, 0f),
            new Vector4(-0.13f, -1.24f, -20f, 0f),
            new Vector4(0.13f, -1.26f, 25f, 0f),
            new Vector4(-0.07f, -1.4f, 40f, 0f),
            new Vector4(0.08f, -1.39f, -35f, 0f),
            new Vector4(0.01f, -1.31f, 75f, 1f),
        };
        /// <summary>
        /// Cached shader property ID so CekilenCiz does not look up _BaseColor by name each draw.
        /// </summary>
        static readonly int BaseRenk = Shader.PropertyToID("_BaseColor");

        /// <summary>
        /// Called once with the player, the body and the stack drawer. The arm must be built before
        /// AletleriTasi, because the socket hangs from the hand bone. The bundle mesh, template
        /// scale and orientation are then read from layer 0, variety 0.
        /// </summary>
        public void Kur(OyuncuKontrol o, Transform govde, YiginCizici y)
        {
            oyuncu = o;
            kam = o.kamera;
            yigin = y;

            var kaynak = govde.GetComponentInChildren<SkinnedMeshRenderer>(true);
            // Disabling the component and returning leaves hazir false, so nothing else in this
            // class runs.
            if (!kaynak || !kaynak.sharedMesh) { Debug.LogWarning("KK: el: karakter modeli yok"); enabled = false; return; }
            if (!kaynak.sharedMesh.isReadable)
            { Debug.LogWarning("KK: el: karakter modeli okunamıyor (IthalAyar)"); enabled = false; return; }
            KolKur(kaynak);
            AletleriTasi(govde);

            // Elde gösterilecek deste: yığının ilk katmanının ilk çeşidi
            if (y && y.katman != null && y.katman.Length != 0 && y.katman[0].cesit[0] != null)
            {
                YiginCizici.Cesit cesit = y.katman[0].cesit[0];
                desteParca = cesit.parca;
                desteMalz = cesit.malzeme;
                // A missing template falls back to identity, so the bundle is drawn at raw mesh
                // size.
                if (!y.Kalip(0, 0, out Matrix4x4 kalip)) kalip = Matrix4x4.identity;
                // Axis scales are the template's column lengths; its rotation is dropped, and only
                // a mirror survives, through the sign on z.
                float sx = ((Vector3)kalip.GetColumn(0)).magnitude;
                float sy = ((Vector3)kalip.GetColumn(1)).magnitude;
                float sz = ((Vector3)kalip.GetColumn(2)).magnitude;
                desteKalip = Matrix4x4.Scale(new Vector3(sx, sy, kalip.determinant < 0f ? -sz : sz));

                // Combined bounds of all non-null parts; the first part seeds them so the origin
                // is not included by mistake.
                var sinir = default(Bounds);
                bool ilk = true;
                foreach (Mesh parca in desteParca)
                {
                    if (!parca) continue;
                    if (ilk) { sinir = parca.bounds; ilk = false; }
                    else sinir.Encapsulate(parca.bounds);
                }
                // The size is scaled like the template, but the centre stays in mesh units because
                // it is removed before desteKalip is applied.
                Vector3 boyut = Vector3.Scale(sinir.size, new Vector3(sx, sy, sz));
                desteMerkez = sinir.center;

                // Picks the shortest and longest axes. For size (0.2, 0.05, 0.3), enKisa is y and
                // enUzun is z, and desteYon maps the mesh's y to forward and z to up.
                var eksenler = new[] { Vector3.right, Vector3.up, Vector3.forward };
                var uzunluk = new[] { boyut.x, boyut.y, boyut.z };
                int enKisa = 0, enUzun = 0;
                for (int t = 1; t < 3; t++)
                {
                    if (uzunluk[t] < uzunluk[enKisa]) enKisa = t;
                    if (uzunluk[t] > uzunluk[enUzun]) enUzun = t;
                }
                desteYon = Quaternion.Inverse(Quaternion.LookRotation(eksenler[enKisa], eksenler[enUzun]));
                desteUzun = uzunluk[enUzun];
                // Dividing by the stack's bundle size keeps the hand and tool sizes relative to
                // it, e.g. desteBoy 1.5 makes aletDesteOlcek 0.25 into about 0.167.
                if (y.desteBoy > 0.01f)
                {
                    desteOlcek /= y.desteBoy;
                    aletDesteOlcek /= y.desteBoy;
                }
                Debug.Log(string.Format("KK el: yığın destesi {0:0.000} x {1:0.000} x {2:0.000} m (boy {3:0.00})", boyut.x, boyut.y, boyut.z, y.desteBoy));
            }
            hazir = true;
        }

        /// <summary>
        /// Depth-first search that includes k itself and returns the first match in child order, or
        /// null.
        /// </summary>
        static Transform Bul(Transform k, string ad)
        {
            if (k.name == ad) return k;
            foreach (Transform c in k) { var s = Bul(c, ad); if (s) return s; }
            return null;
        }

        /// <summary>
        /// Curl weight from the last character and the finger name. Thumb joints get 0.25, 0.45 or
        /// 0.55. Other fingers get 1.15 for joint 2 and 0.85 otherwise, times 0.9 for Index, 1.05
        /// Ring, 1.12 Pinky or 1 for any other; RightHandRing2 gives 1.15 × 1.05 ≈ 1.21.
        /// </summary>
        static float ParmakAgirlik(string ad)
        {
            var son = ad[ad.Length - 1];
            if (ad.Contains("Thumb"))
                return son == '2' ? 0.45f : son == '1' ? 0.25f : 0.55f;
            float eklem = son == '2' ? 1.15f : son == '1' ? 0.85f : 0.85f;
            float konum = ad.Contains("Index") ? 0.90f : ad.Contains("Ring") ? 1.05f :
                          ad.Contains("Pinky") ? 1.12f : 1f;
            return eklem * konum;
        }

        // Ayrı kol modeli (Resources) varsa sağ ve sol kol ondan kurulur.
        bool YeniKolKur()
        {
            // Tries three arm prefabs in this order and uses the first that loads; returning false
            // sends KolKur to the mesh-cutting path.
            var kaynak = Resources.Load<GameObject>("Kollar_Ince");
            if (!kaynak) kaynak = Resources.Load<GameObject>("Kollar_Tripo");
            if (!kaynak) kaynak = Resources.Load<GameObject>("Kollar");
            if (!kaynak) return false;

            // A temporary copy: its arm bones and models are moved under kok, and the rest is
            // destroyed once both sides are taken.
            GameObject ornek = Instantiate(kaynak);
            kok = new GameObject("Birinci_Kisi_El").transform;
            kok.SetParent(kam.transform, false);

            (Transform ust, Transform on, Transform elKemik, GameObject model) KolAl(string taraf, string modelAd, List<(Transform kemik, Quaternion dinlenme, float agirlik)> liste)
            {
                // Returns four nulls when the arm bone or model is missing, leaving that side
                // unbuilt. The model is reset to identity under kok so its skinning follows the
                // moved bones.
                Transform ust = Bul(ornek.transform, taraf + "Arm");
                Transform model = Bul(ornek.transform, modelAd);
                if (!ust || !model) return (null, null, null, null);
                ust.SetParent(kok, false);
                model.SetParent(kok, false);
                model.localPosition = Vector3.zero;
                model.localRotation = Quaternion.identity;
                model.localScale = Vector3.one;
                Transform on = Bul(ust, taraf + "ForeArm");
                Transform elKemik = Bul(ust, taraf + "Hand");
                foreach (Transform k in elKemik.GetComponentsInChildren<Transform>(true))
                {
                    // Every descendant of the hand whose name ends in a digit counts as a finger
                    // joint; the hand bone itself is excluded.
                    if (k != elKemik && char.IsDigit(k.name[k.name.Length - 1]))
                        liste.Add((k, k.localRotation, ParmakAgirlik(k.name)));
                }
                var r = model.GetComponent<SkinnedMeshRenderer>();
                if (r)
                {
                    // Each material is swapped for a Resources material of the same name when one
                    // exists, and kept otherwise.
                    Material[] malz = r.sharedMaterials;
                    for (int i = 0; i < malz.Length; i++)
                    {
                        Material m = malz[i] ? Resources.Load<Material>(malz[i].name) : null;
                        if (m) malz[i] = m;
                    }
                    r.sharedMaterials = malz;
                    r.shadowCastingMode = ShadowCastingMode.Off;
                    r.receiveShadows = true;
                    // Recomputing bounds from the bones stops the arm from being culled as it
                    // moves near the camera.
                    r.updateWhenOffscreen = true;
                }
                return (ust, on, elKemik, model.gameObject);
            }

            var sag = KolAl("Right", "Kol_Sag_Model", parmak);
            var sol = KolAl("Left", "Kol_Sol_Model", solParmak);
            Destroy(ornek);
            // Without a right arm the root is destroyed and the collected fingers dropped, so
            // KolKur can build its own root.
            if (!sag.ust)
            {
                Debug.LogWarning("KK: Kollar: sağ kol yok");
                Destroy(kok.gameObject);
                parmak.Clear();
                return false;
            }
            ustKol = sag.ust;
            onKol = sag.on;
            el = sag.elKemik;
            elDinlenme = el.localRotation;
            sagIsaret1 = Bul(el, "RightHandIndex1");
            sagSerce1 = Bul(el, "RightHandPinky1");
            smr = sag.model.GetComponent<SkinnedMeshRenderer>();
            if (sol.ust)
            {
                solUst = sol.ust;
                solOn = sol.on;
                solEl = sol.elKemik;
                solElDinlenme = solEl.localRotation;
                solModel = sol.model;
                solIsaret1 = Bul(solEl, "LeftHandIndex1");
                solSerce1 = Bul(solEl, "LeftHandPinky1");
            }
            // The separate model uses its own scale and curls fingers about X with the opposite
            // sign.
            yeniKol = true;
            olcek = yeniOlcek;
            kivrimEkseni = 0f;
            kivrimYon = -1f;
            Debug.Log("KK: birinci kişi kollar (" + kaynak.name + ") kuruldu, sol kol " + (solUst ? "var" : "yok"));
            return true;
        }

        // Ayrı kol modeli yoksa karakter modelinin sağ kolu kesilip ayrı bir mesh yapılır.
        void KolKur(SkinnedMeshRenderer kaynak)
        {
            // When no arm model loads, this cuts the right arm out of the character mesh. It keeps
            // triangles whose three vertices mostly follow the kept bones, re-weights them to
            // those bones, and splits them into jacket and glove submeshes. It then builds a new
            // bone chain under the camera from the bind poses.
            if (YeniKolKur()) return;

            Mesh mesh = kaynak.sharedMesh;
            Transform[] kemikler = kaynak.bones;
            Matrix4x4[] bindposes = mesh.bindposes;
            int kemikSayi = kemikler.Length;

            // Index of each KEMIK name in the character's bone array, or -1 when missing.
            int[] sira = new int[KEMIK.Length];
            for (int i = 0; i < KEMIK.Length; i++)
            {
                string ad = KEMIK[i];
                sira[i] = System.Array.FindIndex(kemikler, b => b && b.name == ad);
            }
            // Upper arm, forearm and hand are required; the finger bones are optional.
            if (sira[0] < 0 || sira[1] < 0 || sira[2] < 0)
            {
                Debug.LogWarning("KK: el: kol kemikleri yok");
                enabled = false;
                return;
            }

            // Marks which source bone indices belong to the cut arm.
            var tut = new bool[kemikSayi];
            foreach (int s in sira) if (s >= 0) tut[s] = true;

            BoneWeight[] bw = mesh.boneWeights;
            Vector3[] v = mesh.vertices;
            Vector3[] nr = mesh.normals;
            Vector2[] uv = mesh.uv;
            var yeniSira = new int[v.Length];
            for (int i = 0; i < yeniSira.Length; i++) yeniSira[i] = -1;
            var yv = new List<Vector3>();
            var yn = new List<Vector3>();
            var yuv = new List<Vector2>();
            var ybw = new List<BoneWeight>();

            // A vertex belongs to the arm when its strongest listed bone is kept and carries at
            // least half the weight.
            bool Kolda(int id) => tut[bw[id].boneIndex0] && bw[id].weight0 >= 0.5f;

            // Copies a source vertex once and returns its new index. Weights on bones outside the
            // arm are zeroed and the rest renormalised: 0.6 kept, 0.3 dropped and 0.1 kept become
            // about 0.857 and 0.143. The 1e-05 floor stops a divide by zero.
            int Ekle(int id)
            {
                if (yeniSira[id] >= 0) return yeniSira[id];
                BoneWeight b = bw[id];
                float w0 = tut[b.boneIndex0] ? b.weight0 : 0f;
                float w1 = tut[b.boneIndex1] ? b.weight1 : 0f;
                float w2 = tut[b.boneIndex2] ? b.weight2 : 0f;
                float w3 = tut[b.boneIndex3] ? b.weight3 : 0f;
                float toplam = Mathf.Max(w0 + w1 + w2 + w3, 1e-05f);
                ybw.Add(new BoneWeight
                {
                    boneIndex0 = b.boneIndex0, weight0 = w0 / toplam,
                    boneIndex1 = b.boneIndex1, weight1 = w1 / toplam,
                    boneIndex2 = b.boneIndex2, weight2 = w2 / toplam,
                    boneIndex3 = b.boneIndex3, weight3 = w3 / toplam,
                });
                yv.Add(v[id]);
                // Normals and UVs are copied only when the source arrays match the vertex count;
                // otherwise normals are recalculated later.
                if (nr.Length == v.Length) yn.Add(nr[id]);
                if (uv.Length == v.Length) yuv.Add(uv[id]);
                return yeniSira[id] = yv.Count - 1;
            }

            // A glove vertex has the hand or a finger bone (KEMIK index 2 and up) as its first
            // bone.
            bool Eldiven(int id)
            {
                BoneWeight b = bw[id];
                for (int i = 2; i < KEMIK.Length; i++)
                    if (sira[i] >= 0 && b.boneIndex0 == sira[i]) return true;
                return false;
            }

            // Üçgenler ceket ve eldiven olarak ikiye ayrılır, UV kutu izdüşümüyle yeniden verilir
            var kv = new List<Vector3>();
            var kn = new List<Vector3>();
            var kuv = new List<Vector2>();
            var kbw = new List<BoneWeight>();
            var ucgen = new[] { new List<int>(), new List<int>() };
            for (int alt = 0; alt < mesh.subMeshCount; alt++)
            {
                int[] tri = mesh.GetTriangles(alt);
                for (int j = 0; j + 2 < tri.Length; j += 3)
                {
                    int a = tri[j], b = tri[j + 1], c = tri[j + 2];
                    // Triangles with any vertex off the arm are dropped, which cuts the sleeve at
                    // the shoulder.
                    if (!Kolda(a) || !Kolda(b) || !Kolda(c)) continue;
                    // The largest component of the absolute face normal picks the box projection
                    // plane; a normal of (0.1, 0.9, 0.2) projects onto x and z.
                    Vector3 yuz = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                    yuz = new Vector3(Mathf.Abs(yuz.x), Mathf.Abs(yuz.y), Mathf.Abs(yuz.z));
                    // A triangle goes to the glove group when at least two of its corners are
                    // glove vertices.
                    int grup = (Eldiven(a) ? 1 : 0) + (Eldiven(b) ? 1 : 0) + (Eldiven(c) ? 1 : 0) < 2 ? 0 : 1;
                    foreach (int k in new[] { a, b, c })
                    {
                        int yeni = Ekle(k);
                        // Glove UVs tile at 7 per unit and jacket UVs at 4.
                        Vector3 q = v[k] * (grup == 1 ? 7f : 4f);
                        Vector2 tuv = yuz.x >= yuz.y && yuz.x >= yuz.z ? new Vector2(q.z, q.y)
                                    : yuz.y >= yuz.z ? new Vector2(q.x, q.z) : new Vector2(q.x, q.y);
                        // Every triangle corner gets its own vertex so each face can keep its
                        // projected UV; these lists then replace the shared ones.
                        kv.Add(yv[yeni]);
                        if (yn.Count == yv.Count) kn.Add(yn[yeni]);
                        kuv.Add(tuv);
                        kbw.Add(ybw[yeni]);
                        ucgen[grup].Add(kv.Count - 1);
                    }
                }
            }
            yv = kv;
            yn = kn;
            yuv = kuv;
            ybw = kbw;

            var ceket = Resources.Load<Material>("Kol_Ceket");
            var eldiven = Resources.Load<Material>("Kol_Eldiven");
            // Two submeshes only when both materials load; otherwise all triangles go into one
            // submesh drawn with the character's material.
            bool ikiMalz = ceket && eldiven;
            int altSayi = ikiMalz ? 2 : 1;
            List<int>[] altUcgen = ikiMalz
                ? new[] { ucgen[0], ucgen[1] }
                : new[] { new List<int>(ucgen[0].Concat(ucgen[1])) };

            var kolMesh = new Mesh { name = "Birinci_Kisi_Kol" };
            kolMesh.SetVertices(yv);
            if (yn.Count == yv.Count) kolMesh.SetNormals(yn);
            else kolMesh.RecalculateNormals();
            kolMesh.SetUVs(0, yuv);
            kolMesh.subMeshCount = altSayi;
            for (int i = 0; i < altSayi; i++) kolMesh.SetTriangles(altUcgen[i], i);
            kolMesh.RecalculateTangents();
            kolMesh.boneWeights = ybw.ToArray();
            // Source bind poses and bone indices are kept, so the new bone array must have one
            // slot per source bone.
            kolMesh.bindposes = bindposes;
            kolMesh.RecalculateBounds();

            kok = new GameObject("Birinci_Kisi_El").transform;
            kok.SetParent(kam.transform, false);
            var yeniKemik = new Transform[KEMIK.Length];
            // Parent of each KEMIK entry by index: arm, forearm, hand, index joints 1–3 and thumb
            // joints 1–2.
            int[] ebeveyn = { -1, 0, 1, 2, 3, 4, 2, 6 };
            for (int i = 0; i < KEMIK.Length; i++)
            {
                if (sira[i] < 0) continue;
                Transform t = new GameObject(KEMIK[i]).transform;
                if (ebeveyn[i] < 0) t.SetParent(kok, false);
                else
                {
                    t.SetParent(yeniKemik[ebeveyn[i]], false);
                    // Child pose relative to its parent in bind space, from the parent bind pose
                    // times the child's inverse bind pose.
                    Matrix4x4 yerel = bindposes[sira[ebeveyn[i]]] * bindposes[sira[i]].inverse;
                    t.localPosition = yerel.GetColumn(3);
                    t.localRotation = yerel.rotation;
                }
                yeniKemik[i] = t;
            }
            ustKol = yeniKemik[0];
            onKol = yeniKemik[1];
            el = yeniKemik[2];
            elDinlenme = el.localRotation;
            // Rebuilt fingers use fixed weights: 0.6 for thumbs, 0.7 for joint 1 and 1 for the
            // rest.
            for (int i = 3; i < KEMIK.Length; i++)
            {
                if (yeniKemik[i])
                    parmak.Add((yeniKemik[i], yeniKemik[i].localRotation,
                        KEMIK[i].Contains("Thumb") ? 0.6f : KEMIK[i].EndsWith("1") ? 0.7f : 1f));
            }

            // Every source bone slot points at the upper arm, so indices that keep a zero weight
            // still have a transform; the kept bones then take their own slots.
            var smrKemik = new Transform[kemikSayi];
            for (int i = 0; i < kemikSayi; i++) smrKemik[i] = ustKol;
            for (int i = 0; i < KEMIK.Length; i++)
                if (sira[i] >= 0 && yeniKemik[i]) smrKemik[sira[i]] = yeniKemik[i];

            var model = new GameObject("Kol_Model");
            model.transform.SetParent(kok, false);
            smr = model.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = kolMesh;
            smr.bones = smrKemik;
            smr.rootBone = ustKol;
            smr.sharedMaterials = ikiMalz ? new[] { ceket, eldiven } : new[] { kaynak.sharedMaterial };
            smr.shadowCastingMode = ShadowCastingMode.Off;
            smr.receiveShadows = true;
            smr.updateWhenOffscreen = true;
            // Fixed generous bounds around the root bone so the arm is not culled.
            smr.localBounds = new Bounds(Vector3.zero, Vector3.one * 4f);
            Debug.Log($"KK: birinci kişi kol: {yv.Count} köşe, {kolMesh.triangles.Length / 3} üçgen");
        }

        // Gövdedeki Alet_Soket'in çocukları birinci kişi ele taşınır.
        void AletleriTasi(Transform govde)
        {
            // Needs an Alet_Soket with a parent somewhere under the body, or tools stay where they
            // are and soket stays null.
            Transform eski = Bul(govde, "Alet_Soket");
            Transform eskiUst = eski ? eski.parent : null;
            if (!eski || !eskiUst)
            {
                Debug.LogWarning("KK: el: Alet_Soket yok");
                return;
            }
            // New Alet_R and Alet_Soket under the hand bone. The separate arm takes its grip from
            // elTutus; the cut arm copies the old parent and socket local poses so the tools sit
            // as they did on the body.
            Transform aletR = new GameObject("Alet_R").transform;
            aletR.SetParent(el, false);
            soket = new GameObject("Alet_Soket").transform;
            soket.SetParent(aletR, false);
            if (yeniKol)
            {
                aletR.localPosition = elTutus;
            }
            else
            {
                aletR.localPosition = eskiUst.localPosition;
                aletR.localRotation = eskiUst.localRotation;
                aletR.localScale = eskiUst.localScale;
                soket.localPosition = eski.localPosition;
                soket.localRotation = eski.localRotation;
                soket.localScale = eski.localScale;
            }
            var cocuklar = new List<Transform>();
            // Children are listed first, because reparenting while walking the hierarchy would
            // change it mid-loop.
            foreach (Transform c in eski) cocuklar.Add(c);
            foreach (Transform c in cocuklar)
            {
                c.SetParent(soket, false);
                foreach (var r in c.GetComponentsInChildren<Renderer>(true))
                    r.shadowCastingMode = ShadowCastingMode.Off;
            }
            // Alternative tool models are swapped in before the load objects are looked up, so
            // their renderers are still found under the moved tools.
            AletleriYenile();
            kurekYuk = Bul(soket, "Kurek_Yuk")?.gameObject;
            kovaDolu = Bul(soket, "Kova_Dolu_Yuzey")?.gameObject;
            foreach (GameObject g in new[] { kurekYuk, kovaDolu })
            {
                if (!g) continue;
                // The load objects' renderers are turned off here; LateUpdate only switches their
                // active state, and the visible load comes from AletYukCiz.
                foreach (var r in g.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            }
            // Captured after the move; LateUpdate restores scale and position from these every
            // frame.
            soketDinlenme = soket.localRotation;
            soketOlcek = soket.localScale;
            soketYerel = soket.localPosition;
            Debug.Log("KK: aletler birinci kişi ele taşındı: " + cocuklar.Count);
        }

        // Resources/Aletler altında yeni alet modeli varsa eskisinin yerine konur.
        void AletleriYenile()
        {
            // For each tool found under the socket, loads Aletler/<name>_Yeni and takes its child
            // of the same name. The old renderers are hidden except those under the load objects,
            // and the new model is parented under the old tool.
            foreach (string ad in new[] { "Kurek", "Kova", "Vakum" })
            {
                Transform alet = Bul(soket, ad);
                if (!alet) continue;
                var kaynak = Resources.Load<GameObject>("Aletler/" + ad + "_Yeni");
                if (!kaynak) continue;
                GameObject ornek = Instantiate(kaynak);
                Transform yeni = Bul(ornek.transform, ad + "_Yeni");
                // The root itself is refused, because the whole instance is destroyed after the
                // child is taken out.
                if (!yeni || yeni == ornek.transform)
                {
                    Destroy(ornek);
                    continue;
                }
                foreach (var r in alet.GetComponentsInChildren<Renderer>(true))
                {
                    bool yuk = false;
                    for (Transform t = r.transform; t && t != alet; t = t.parent)
                    {
                        if (t.name == "Kurek_Yuk" || t.name == "Kova_Dolu_Yuzey") { yuk = true; break; }
                    }
                    if (!yuk) r.enabled = false;
                }
                yeni.SetParent(alet, false);
                var mr = yeni.GetComponent<MeshRenderer>();
                if (mr)
                {
                    Material[] malz = mr.sharedMaterials;
                    for (int i = 0; i < malz.Length; i++)
                    {
                        // Materials are looked up by name under the Aletler folder, and the
                        // original is kept when none is found.
                        Material m = malz[i] ? Resources.Load<Material>("Aletler/" + malz[i].name) : null;
                        if (m) malz[i] = m;
                    }
                    mr.sharedMaterials = malz;
                    mr.shadowCastingMode = ShadowCastingMode.Off;
                    mr.receiveShadows = true;
                }
                Destroy(ornek);
                Debug.Log("KK: yeni alet " + ad + " (" + (mr ? mr.sharedMaterial?.name : "-") + ")");
            }
        }

        public bool VakumAgzi(out Vector3 uc, out Vector3 yon)
        {
            // Gives the vakum mouth in world space and the socket's down direction. It returns
            // false before Kur, when alet is not 3, or while the vakum model is inactive.
            uc = default;
            yon = default;
            if (!hazir || !soket || !oyuncu || oyuncu.Alet != 3) return false;
            if (!vakumAgizBakildi)
            {
                vakumAgizBakildi = true;
                AgizBul();
            }
            if (!vakumModel || !vakumModel.gameObject.activeInHierarchy) return false;
            uc = soket.TransformPoint(vakumAgizYerel);
            yon = soket.TransformVector(Vector3.down).normalized;
            return true;
        }

        // Vakumun ağzı: soket uzayında en alttaki köşelerin ortalaması.
        void AgizBul()
        {
            // Works in socket space. The bounds corners of each enabled mesh feed a box, and
            // readable meshes add all their vertices. The mouth is the mean of the vertices in the
            // lowest 3.5% of their height range: with a y range of -0.6 to 0.4, those at or below
            // -0.565.
            vakumModel = Bul(soket, "Vakum");
            if (!vakumModel) return;
            var noktalar = new List<Vector3>();
            float enAlt = float.MaxValue;
            float enUst = float.MinValue;
            var kutu = default(Bounds);
            bool ilk = true;
            foreach (var mf in vakumModel.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = mf.sharedMesh;
                if (!mesh) continue;
                var mr = mf.GetComponent<MeshRenderer>();
                // Meshes with a disabled renderer, such as the model hidden by AletleriYenile, are
                // skipped.
                if (mr && !mr.enabled) continue;
                Matrix4x4 m = soket.worldToLocalMatrix * mf.transform.localToWorldMatrix;
                Bounds b = mesh.bounds;
                for (int n = 0; n < 8; n++)
                {
                    Vector3 kose = m.MultiplyPoint3x4(b.center + Vector3.Scale(b.extents,
                        new Vector3((n & 1) == 0 ? -1 : 1, (n & 2) == 0 ? -1 : 1, (n & 4) == 0 ? -1 : 1)));
                    if (ilk) { kutu = new Bounds(kose, Vector3.zero); ilk = false; }
                    else kutu.Encapsulate(kose);
                }
                if (mesh.isReadable)
                {
                    foreach (Vector3 nokta in mesh.vertices)
                    {
                        Vector3 p = m.MultiplyPoint3x4(nokta);
                        noktalar.Add(p);
                        enAlt = Mathf.Min(enAlt, p.y);
                        enUst = Mathf.Max(enUst, p.y);
                    }
                }
            }
            if (noktalar.Count > 0)
            {
                float esik = enAlt + (enUst - enAlt) * 0.035f;
                Vector3 toplam = Vector3.zero;
                int sayi = 0;
                foreach (Vector3 p in noktalar)
                {
                    if (p.y <= esik) { toplam += p; sayi++; }
                }
                // Max(1, …) guards the division, though the lowest vertex always passes the
                // threshold.
                vakumAgizYerel = toplam / Mathf.Max(1, sayi);
            }
            else
            {
                // Without readable vertices the bottom centre of the box is used, and (0, -0.6, 0)
                // when no mesh was found.
                vakumAgizYerel = ilk ? new Vector3(0f, -0.6f, 0f) : new Vector3(kutu.center.x, kutu.min.y, kutu.center.z);
            }
            Debug.Log("KK: vakum ağzı (soket) " + vakumAgizYerel.ToString("F3") + (noktalar.Count > 0 ? " köşelerden" : " kutudan"));
        }

        /// <summary>
        /// Smoothstep on a clamped input: 0.25 gives 0.15625, 0.5 gives 0.5.
        /// </summary>
        static float Yumusak(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        /// <summary>
        /// Half sine over the clamped input: 0 at both ends and 1 at 0.5.
        /// </summary>
        static float Tepe(float x) => Mathf.Sin(Mathf.Clamp01(x) * Mathf.PI);

        /// <summary>
        /// Ease-out with overshoot that gives 0 at 0 and 1 at 1; with asim 1.4, x = 0.8 gives about
        /// 1.037, so the arm passes its rest pose and settles back.
        /// </summary>
        static float AsipOtur(float x, float asim = 1.4f)
        {
            x = Mathf.Clamp01(x) - 1f;
            return 1f + (asim + 1f) * x * x * x + asim * x * x;
        }

        /// <summary>
        /// Short builder so the curve tables stay one row per key.
        /// </summary>
        static Anahtar A(float t, float px, float py, float pz, float rx, float ry, float rz, bool vur = false)
            => new Anahtar(t, new Vector3(px, py, pz), new Vector3(rx, ry, rz), vur);

        // Anahtarlar arasında Hermite eğrisi; "vur" anahtarında hız kesilir.
        static void Egri(Anahtar[] a, float t, out Vector3 p, out Vector3 r)
        {
            // Cubic Hermite between neighbouring keys, with Catmull-Rom tangents scaled to the
            // segment length. Times outside the keys clamp to the end values.
            int n = a.Length;
            if (t <= a[0].t) { p = a[0].p; r = a[0].r; return; }
            if (t >= a[n - 1].t) { p = a[n - 1].p; r = a[n - 1].r; return; }
            int i = 0;
            while (i < n - 2 && t > a[i + 1].t) i++;
            // Example: t 0.35 on KUREK_EGRI stops at i = 2, the 0.3 key, giving s ≈ 0.714 over the
            // 0.3–0.37 segment.
            Anahtar k0 = a[i];
            Anahtar k1 = a[i + 1];
            float aralik = Mathf.Max(0.0001f, k1.t - k0.t);
            float s = (t - k0.t) / aralik;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            Vector3 m0p = Vector3.zero, m0r = Vector3.zero, m1p = Vector3.zero, m1r = Vector3.zero;
            // Zero start tangent on the first key and on a vur key, so motion leaves an impact
            // from rest.
            if (i > 0 && !k0.vur)
            {
                float d = k1.t - a[i - 1].t;
                m0p = (k1.p - a[i - 1].p) / d * aralik;
                m0r = (k1.r - a[i - 1].r) / d * aralik;
            }
            if (k1.vur)
            {
                // Arriving at a vur key, the end tangent is twice the segment change, so the pose
                // reaches the impact at speed.
                m1p = 2f * (k1.p - k0.p);
                m1r = 2f * (k1.r - k0.r);
            }
            else if (i + 2 < n)
            {
                float d = a[i + 2].t - k0.t;
                m1p = (a[i + 2].p - k0.p) / d * aralik;
                m1r = (a[i + 2].r - k0.r) / d * aralik;
            }
            p = h00 * k0.p + h10 * m0p + h01 * k1.p + h11 * m1p;
            r = h00 * k0.r + h10 * m0r + h01 * k1.r + h11 * m1r;
        }

        /// <summary>
        /// Damped spring pulling x toward zero with stiffness k and damping c, integrated in
        /// substeps of at most 8 ms. There are at most 10 substeps: dt 0.033 uses 5 steps, dt 0.2
        /// uses 10 steps of 0.02.
        /// </summary>
        static void Yay(ref Vector3 x, ref Vector3 v, float dt, float k, float c)
        {
            int adim = Mathf.Clamp(Mathf.CeilToInt(dt / 0.008f), 1, 10);
            float h = dt / adim;
            for (int i = 0; i < adim; i++)
            {
                v += (-k * x - c * v) * h;
                x += v * h;
            }
        }

        /// <summary>
        /// Product of localScale.x from t up to, but not including, kok; it uses only x, so it
        /// assumes uniform scale.
        /// </summary>
        static float ZincirOlcek(Transform t, Transform kok)
        {
            float s = 1f;
            for (; t && t != kok; t = t.parent) s *= t.localScale.x;
            return s;
        }

        /// <summary>
        /// Runs every frame at execution order 100. It reacts to tool changes and new timestamps,
        /// updates the springs and sway, then poses the right arm, tool socket, fingers and left
        /// arm before drawing the bundles.
        /// </summary>
        void LateUpdate()
        {
            if (!hazir || !oyuncu) return;
            float dt = Time.deltaTime;
            int alet = oyuncu.Alet;

            // A tool change drops every flight and pending arrival, resets the action offset and
            // restarts the transition.
            if (alet != sonAlet)
            {
                sonAlet = alet;
                aletGecis = 0f;
                ucan.Clear();
                cekilen.Clear();
                bekleyenVaris = 0;
                aletYukBekle = false;
                eylemP = eylemR = Vector3.zero;
            }
            // At 60 fps with gecisSure 0.42 the transition takes about 25 frames.
            aletGecis = Mathf.Min(1f, aletGecis + dt / Mathf.Max(0.05f, gecisSure));

            // Bakış salınımı: kamera dönüş hızına göre el geride kalır
            Quaternion kamDonus = kam.transform.rotation;
            // Seeding on the first frame keeps a zero delta, so no sway jump appears.
            if (kamIlk)
            {
                sonKamDonus = kamDonus;
                kamIlk = false;
            }
            // Rotation change in the camera's own frame; DeltaAngle maps 0–360 Euler values to
            // ±180. A 1° yaw in 1/60 s is 60°/s, giving a sideways target of -0.0066.
            Vector3 fark = (Quaternion.Inverse(sonKamDonus) * kamDonus).eulerAngles;
            sonKamDonus = kamDonus;
            float tersDt = dt > 1e-05f ? 1f / dt : 0f;
            float yatayHiz = Mathf.DeltaAngle(0f, fark.y) * tersDt;
            float dikeyHiz = Mathf.DeltaAngle(0f, fark.x) * tersDt;
            Vector2 salHedef = new Vector2(Mathf.Clamp(-yatayHiz * 0.00011f, -0.035f, 0.035f),
                                           Mathf.Clamp(dikeyHiz * 9e-05f, -0.03f, 0.03f)) * bakisSalinim;
            // Both sway targets are clamped and followed through SmoothDamp, so fast turns lag the
            // hand without flinging it.
            bakisSal = Vector2.SmoothDamp(bakisSal, salHedef, ref bakisSalHiz, 0.09f, float.PositiveInfinity, dt);
            Vector3 donHedef = new Vector3(Mathf.Clamp(-dikeyHiz * 0.01f, -3f, 3f),
                                           Mathf.Clamp(-yatayHiz * 0.012f, -3.5f, 3.5f),
                                           Mathf.Clamp(-yatayHiz * 0.009f, -2.5f, 2.5f)) * bakisSalinim;
            bakisDon = Vector3.SmoothDamp(bakisDon, donHedef, ref bakisDonHiz, 0.11f, float.PositiveInfinity, dt);

            // The kick spring decays every frame and is written on top of the camera rotation read
            // above.
            Yay(ref tepme, ref tepmeHiz, dt, 260f, 22f);
            if (kameraTepme > 0f && tepme.sqrMagnitude > 1e-08f)
                kam.transform.rotation = kamDonus * Quaternion.Euler(tepme * kameraTepme);

            // Kollar kameradan bağımsız sabit bir görüş açısıyla çizilir
            sanalK = Mathf.Tan(kam.fieldOfView * 0.5f * Mathf.Deg2Rad) /
                     Mathf.Tan(Mathf.Clamp(gorunumFov, 30f, 120f) * 0.5f * Mathf.Deg2Rad);
            // sanalK example: camera 60° and gorunumFov 70° give tan 30° / tan 35° ≈ 0.825, so arm
            // x and y shrink to look as they would at 70°.
            sanal = kam.transform.localToWorldMatrix * Matrix4x4.Scale(new Vector3(sanalK, sanalK, 1f));

            // Each newer timestamp starts its animation once. Hand flights are spawned only while
            // alet is 0, and pickups with alet 1 or 2 also kick the arm and camera, 25% harder for
            // alet 2.
            if (oyuncu.SonElAlis > sonAlisGoruldu)
            {
                sonAlisGoruldu = oyuncu.SonElAlis;
                alis = 0f;
                if (alet == 0) CekilenEkle();
            }
            if (oyuncu.SonAletAlis > sonAletGoruldu)
            {
                sonAletGoruldu = oyuncu.SonAletAlis;
                if (alet == 1 || alet == 2)
                {
                    AletCekilenEkle(alet);
                    float guc = alet == 2 ? 1.25f : 1f;
                    darbeHizP += new Vector3(0.04f, 0.3f, -0.45f) * guc;
                    darbeHizR += new Vector3(-90f, 8f, 22f) * guc;
                    tepmeHiz += new Vector3(20f, Random.Range(-7f, 7f), Random.Range(-5f, 5f)) * guc;
                }
            }
            if (oyuncu.SonBosaltma > sonBosaltmaGoruldu)
            {
                sonBosaltmaGoruldu = oyuncu.SonBosaltma;
                bosaltma = 0f;
            }

            // Pickup curve length follows the game's pickup interval: ElAralik 0.4 gives 0.38 s,
            // within 0.22–0.5.
            float alisSure = Mathf.Clamp(OyunDurumu.ElAralik * 0.95f, 0.22f, 0.5f);
            if (alis < 1f) alis = Mathf.Min(1f, alis + dt / alisSure);
            float oncekiBosaltma = bosaltma;
            if (bosaltma < 1f) bosaltma = Mathf.Min(1f, bosaltma + dt / 1.1f);
            // The throw fires once, on the frame emptying crosses 0.42, before the fan count below
            // is updated; it still sees the previous frame's fan.
            if (oncekiBosaltma < 0.42f && bosaltma >= 0.42f) DesteleriFirlat();

            // Fan target grows with load: Yuk 5 of Kapasite 10 gives 1 + floor(3) = 4; a full load
            // gives 7. With a tool in hand it is 0.
            int hedefDeste = alet != 0 || OyunDurumu.Yuk <= 0 ? 0
                : Mathf.Clamp(1 + Mathf.FloorToInt(OyunDurumu.Yuk * 6f / Mathf.Max(1, OyunDurumu.Kapasite)), 1, 7);
            if (alet == 0)
            {
                // Before the throw point, at least one bundle stays in hand; after it, the fan
                // empties until emptying ends.
                if (bosaltma < 1f && bosaltma >= 0.42f) hedefDeste = 0;
                else if (bosaltma < 0.42f) hedefDeste = Mathf.Max(gosterilenDeste, 1);
            }
            // The fan shrinks at once. It grows by one bundle per pending arrival each frame, and
            // jumps to the target only when no real flight is still in the air.
            if (hedefDeste <= gosterilenDeste || alet != 0) gosterilenDeste = hedefDeste;
            else if (bekleyenVaris > 0)
            {
                gosterilenDeste++;
                bekleyenVaris--;
            }
            else if (!GercekUcuyor()) gosterilenDeste = hedefDeste;

            yakala = Mathf.MoveTowards(yakala, 0f, dt * 7f);
            yukKaris = Mathf.MoveTowards(yukKaris, gosterilenDeste > 0 ? 1f : 0f, dt * 4f);

            // Timeout and empty-load reset for the hidden tool load.
            if (OyunDurumu.Yuk <= 0 || Time.time - aletYukZaman > 1.2f) aletYukBekle = false;
            // The tool load shows while there is load, not in the thrown part of emptying, and not
            // while the first flights to an empty tool are still travelling.
            bool yuklu = OyunDurumu.Yuk > 0 && !(bosaltma < 1f && bosaltma >= 0.42f) && !aletYukBekle;
            if (kurekYuk && kurekYuk.activeSelf != yuklu) kurekYuk.SetActive(yuklu);
            if (kovaDolu && kovaDolu.activeSelf != yuklu) kovaDolu.SetActive(yuklu);
            aletYuklu = yuklu;

            // Yürüme ve nefes salınımı
            float yurume = oyuncu.Yerde ? oyuncu.Yurume01 : 0f;
            // Walk sway blends in over about a third of a second. The phase runs at 5.6–10.2 rad/s
            // with walking speed, and breathing takes over as walking fades.
            yurumeKaris = Mathf.MoveTowards(yurumeKaris, yurume, dt * 3f);
            if (yurume > 0.01f) faz += dt * (5.6f + 4.6f * yurume);
            nefes += dt * 1.35f;
            Vector3 sallanP = new Vector3(Mathf.Sin(faz) * 0.016f, -(1f - Mathf.Cos(2f * faz)) * 0.5f * 0.021f, 0f) * yurumeKaris
                            + new Vector3(0f, Mathf.Sin(nefes) * 0.0035f, Mathf.Sin(nefes * 0.5f) * 0.0018f) * (1f - yurumeKaris);
            Vector3 sallanR = new Vector3(Mathf.Sin(2f * faz) * 1.1f, 0f, Mathf.Sin(faz) * 1.7f) * yurumeKaris
                            + new Vector3(Mathf.Sin(nefes - 0.6f) * 0.35f, 0f, 0f) * (1f - yurumeKaris);

            // After more than 0.2 s in the air, landing kicks the dip spring, scaled by air time
            // clamped to 0.3–1, and tips the arm.
            if (!oyuncu.Yerde) havaSure += dt;
            else
            {
                if (havaSure > 0.2f)
                {
                    inisHiz += new Vector3(0f, -0.55f, 0.05f) * Mathf.Clamp(havaSure, 0.3f, 1f);
                    darbeHizR += new Vector3(40f, 0f, 0f);
                }
                havaSure = 0f;
            }
            Yay(ref inisP, ref inisHiz, dt, 170f, 17f);
            Yay(ref darbeP, ref darbeHizP, dt, 300f, 20f);
            Yay(ref darbeR, ref darbeHizR, dt, 300f, 20f);

            Vector3 konum, yon;
            float burgu;
            // Base pose per tool; only the empty hand blends toward the loaded pose.
            switch (alet)
            {
                case 1:
                    konum = kurekKonum;
                    yon = kurekYon.normalized;
                    burgu = kurekBurgu;
                    break;
                case 2:
                    konum = kovaKonum;
                    yon = kovaYon.normalized;
                    burgu = kovaBurgu;
                    break;
                case 3:
                    konum = vakumKonum;
                    yon = vakumYon.normalized;
                    burgu = vakumBurgu;
                    break;
                default:
                    konum = Vector3.Lerp(bosKonum, yukKonum, yukKaris);
                    yon = Vector3.Lerp(bosYon, yukYon, yukKaris).normalized;
                    burgu = Mathf.Lerp(bosBurgu, yukBurgu, yukKaris);
                    break;
            }

            Vector3 hedefP = Vector3.zero, hedefR = Vector3.zero;
            if (alet == 0)
            {
                if (alis < 1f)
                {
                    Egri(EL_EGRI, alis, out hedefP, out hedefR);
                    // Faster pickups swing the hand less: ToplamaHiz 4 halves the curve.
                    float zayif = 1f / Mathf.Sqrt(ToplamaHiz);
                    hedefP *= zayif;
                    hedefR *= zayif;
                }
            }
            else if (alet == 3)
            {
                // Vakum shake eases in and out at 6 per second while pulling; SuperVakum speeds
                // the Perlin noise and strengthens it.
                vakumKaris = Mathf.MoveTowards(vakumKaris, oyuncu.Cekiyor ? 1f : 0f, dt * 6f);
                if (vakumKaris > 0f)
                {
                    float super = OyunDurumu.SuperVakum ? 1f : 0f;
                    float zaman = Time.time * (26f + 12f * super);
                    Vector3 titreme = new Vector3(Mathf.PerlinNoise(zaman, 0.31f) - 0.5f,
                                                  Mathf.PerlinNoise(0.73f, zaman) - 0.5f,
                                                  Mathf.PerlinNoise(zaman, 5.17f) - 0.5f);
                    float karis = Yumusak(vakumKaris);
                    hedefP = (new Vector3(-0.004f, -0.006f, 0.05f) + titreme * (0.008f + 0.014f * super)) * karis;
                    hedefR = (new Vector3(4f, 0f, 0f) + titreme * (1.1f + 2.2f * super)) * karis;
                }
            }
            else if (oyuncu.EylemFaz >= 0f)
            {
                // Alet 1 and 2 follow their action curve only while the player's EylemFaz is not
                // negative.
                Egri(alet == 1 ? KUREK_EGRI : KOVA_EGRI, oyuncu.EylemFaz, out hedefP, out hedefR);
            }
            // Frame-rate independent follow: at 60 fps each frame covers about 49% of the
            // remaining gap.
            float izle = 1f - Mathf.Exp(-dt * 40f);
            eylemP = Vector3.Lerp(eylemP, hedefP, izle);
            eylemR = Vector3.Lerp(eylemR, hedefR, izle);

            // The switch pose starts lowered and tilted and eases back with overshoot.
            float gecis = AsipOtur(aletGecis);
            Vector3 gecisP = new Vector3(0.03f, -0.3f, -0.05f) * (1f - gecis);
            Vector3 gecisR = new Vector3(32f, -8f, 0f) * (1f - gecis);

            float dokme = 0f;
            if (bosaltma < 1f)
            {
                Egri(BOSALTMA_EGRI, bosaltma, out Vector3 dokmeP, out _);
                dokme = dokmeP.x;
            }

            float aletEgim = 0f;
            float ekEgim = 0f;
            // Emptying moves the empty hand forward and turns it to point almost straight ahead.
            if (alet == 0)
            {
                konum += new Vector3(-0.1f, 0.05f, 0.24f) * dokme;
                yon = Vector3.Slerp(yon, new Vector3(-0.05f, 0.05f, 1f).normalized, Mathf.Clamp01(dokme));
            }
            else
            {
                // With a tool, the separate arm tilts the tool itself by aletEgim; the cut arm
                // tilts the whole arm, and for alet 2 also twists it.
                konum += (yeniKol ? new Vector3(-0.06f, 0.07f, 0.18f) : new Vector3(-0.08f, 0.1f, 0.2f)) * dokme;
                if (yeniKol)
                {
                    aletEgim = (alet == 2 ? 75f : alet == 1 ? 28f : 50f) * dokme;
                }
                else
                {
                    ekEgim += (alet == 2 ? 70f : 45f) * dokme;
                    if (alet == 2) burgu += 60f * dokme;
                }
            }
            konum += eylemP + darbeP + inisP + gecisP + sallanP;
            // Catch dip: its full offset right after an arrival, fading as yakala falls.
            konum += new Vector3(0.008f, -0.018f, -0.035f) * Mathf.Sin(yakala * Mathf.PI * 0.5f);
            konum += new Vector3(bakisSal.x, bakisSal.y, 0f);

            // Aspect 1.3333 gives about 0.75, so both the wrist target and the shoulder pull
            // inward by a quarter.
            yatayOran = Mathf.Clamp((OranZorla > 0f ? OranZorla : kam.aspect) / 1.7778f, 0.38f, 1f);
            konum.x *= yatayOran;
            Vector3 omuzK = Vector3.Scale(omuz, new Vector3(yatayOran, 1f, 1f));
            Quaternion salinim = Quaternion.Euler(bakisDon + sallanR);
            // The look sway and walk rotation swing the wrist target about the scaled shoulder.
            konum = omuzK + salinim * (konum - omuzK);
            Vector3 aci = eylemR + darbeR + gecisR;
            // Pitch and yaw from the offsets, with the z angle applied as a roll about the forearm
            // direction.
            Quaternion kolDon = salinim * Quaternion.Euler(aci.x + ekEgim, aci.y, 0f) * Quaternion.AngleAxis(aci.z, yon);

            kok.localScale = new Vector3(sanalK, sanalK, 1f) * olcek;
            kok.localPosition = Vector3.zero;
            kok.localRotation = Quaternion.identity;

            // Üst kol omuzdan bileğe doğru, ön kol verilen yöne
            float ustBoy = onKol.localPosition.magnitude * olcek;
            Vector3 ustYon = (konum - omuzK).normalized;
            ustKol.localPosition = (konum - ustYon * ustBoy) / olcek;
            ustKol.localRotation = Quaternion.FromToRotation(Vector3.up, ustYon);

            Quaternion aletTaban = Quaternion.identity;
            Quaternion aletDon = Quaternion.identity;
            Vector3 onYon = kolDon * yon;
            if (soket && alet > 0)
            {
                Vector3 donus = alet == 2 ? kovaDonus : alet == 1 ? kurekDonus : vakumDonus;
                aletTaban = kolDon * Quaternion.AngleAxis(aletEgim, Vector3.right)
                          * Quaternion.AngleAxis(alet == 2 ? 60f * Mathf.Max(0f, dokme) : 0f, Vector3.forward);
                float sap = alet == 2 ? kovaSap : alet == 1 ? kurekSap : vakumSap;
                aletDon = aletTaban * Quaternion.Euler(donus) * Quaternion.AngleAxis(sap, Vector3.up);
            }
            // Turns the forearm bone's up axis onto yon, twists it by burgu about that axis, then
            // applies kolDon.
            Quaternion onDon = kolDon * Quaternion.AngleAxis(burgu, yon) * Quaternion.FromToRotation(Vector3.up, yon);
            // Removes sagDik of the forearm's component along the tool's grip axis; sagDik 1 makes
            // the forearm perpendicular to the grip.
            if (yeniKol && soket && alet > 0 && sagDik > 0f)
            {
                Vector3 kavrama = (aletDon * SagKavramaEkseni(alet)).normalized;
                Vector3 dik = (onYon - kavrama * Vector3.Dot(onYon, kavrama) * sagDik).normalized;
                onDon = Quaternion.FromToRotation(onYon, dik) * onDon;
                onYon = dik;
            }
            onKol.rotation = kam.transform.rotation * onDon;
            // Measures the palm width (Index1 to Pinky1) after the first placement, projected
            // across the forearm, and twists the forearm so it lines up with the grip axis. Alet 2
            // flips the target to whichever side is nearer.
            if (yeniKol && soket && alet > 0 && sagHizala > 0f && sagIsaret1 && sagSerce1)
            {
                Vector3 kavrama = aletDon * SagKavramaEkseni(alet);
                Vector3 avuc = Vector3.ProjectOnPlane(SanalYon(sagIsaret1.position - sagSerce1.position), onYon);
                Vector3 hedef = Vector3.ProjectOnPlane(kavrama, onYon);
                if (alet == 2 && Vector3.Dot(avuc, hedef) < 0f) hedef = -hedef;
                if (avuc.sqrMagnitude > 1e-08f && hedef.sqrMagnitude > 1e-06f)
                {
                    onDon = Quaternion.AngleAxis(Vector3.SignedAngle(avuc, hedef, onYon) * sagHizala, onYon) * onDon;
                    onKol.rotation = kam.transform.rotation * onDon;
                }
            }

            if (soket && alet > 0)
            {
                float aletBoy = alet == 2 ? kovaOlcek : alet == 1 ? kurekOlcek : vakumOlcek;
                // The tool's world rotation comes from the camera; the separate arm divides the
                // socket scale by olcek and the parents' scale, so the tool's size does not depend
                // on the arm scale.
                soket.rotation = kam.transform.rotation * aletDon;
                if (yeniKol)
                {
                    soket.parent.localPosition = elTutus;
                    soket.localScale = Vector3.one * (aletOlcek * aletBoy / (olcek * ZincirOlcek(soket.parent, kok)));
                }
                else
                {
                    soket.localScale = soketOlcek * aletBoy;
                }
                Vector3 kaydir = alet == 2 ? kovaKaydir : alet == 1 ? kurekKaydir : vakumKaydir;
                // The local position is reset first so kaydir does not add up over frames; the
                // offset is then turned by the tool's base frame and mapped through sanal.
                soket.localPosition = soketYerel;
                soket.position += sanal.MultiplyVector(aletTaban * kaydir);
            }

            // Curl targets: 0.9 holding a tool, 0.75 holding bundles, 0.35 empty.
            float kivrimHedef = alet != 0 ? 0.9f : gosterilenDeste > 0 ? 0.75f : 0.35f;
            if (alet == 0)
            {
                // Pickup opens the hand until 0.42 and closes it after; emptying keeps it curled
                // until 0.35, then opens it to release.
                if (alis < 1f) kivrimHedef = alis < 0.42f ? 0.05f : 0.95f;
                if (bosaltma < 1f) kivrimHedef = bosaltma < 0.35f ? 0.8f : 0f;
            }
            kivrim = Mathf.MoveTowards(kivrim, kivrimHedef, dt * 9f);
            Vector3 kivrimEks = kivrimEkseni < 0.5f ? Vector3.right : Vector3.forward;
            foreach (var (kemik, dinlenme, agirlik) in parmak)
                kemik.localRotation = dinlenme * Quaternion.AngleAxis(kivrim * (yeniKol ? 72f : 70f) * agirlik * kivrimYon, kivrimEks);
            // The empty hand rolls its wrist up to 20° while pouring.
            el.localRotation = elDinlenme * Quaternion.Euler(bilek + new Vector3(0f, 0f, alet == 0 ? -20f * Mathf.Max(0f, dokme) : 0f));

            // The left arm goes after the socket is placed because it reads the socket; the
            // bundles are drawn last, from the final hand and socket poses.
            SolKol(alet, dt);
            DesteCiz();
            AletYukCiz(alet);
            CekilenCiz(dt);
        }

        public bool DenemeHedef(string ad, out Vector3 p)
        {
            // World points named "sag", "sol", "alet" and "bilek"; false before Kur, for an
            // unknown name, or when that part is missing or hidden.
            p = default;
            if (!hazir) return false;
            switch (ad)
            {
                case "sag":
                    p = el.TransformPoint(elTutus);
                    return true;
                case "sol":
                    if (!solEl || !solModel || !solModel.activeSelf) return false;
                    p = solEl.TransformPoint(elTutus);
                    return true;
                case "alet":
                    if (!soket) return false;
                    p = soket.position;
                    return true;
                case "bilek":
                    p = el.position;
                    return true;
                default:
                    return false;
            }
        }

        static Vector3 SagKavramaEkseni(int alet)
        {
            // Socket-space axis the right palm lines up with for each tool.
            switch (alet)
            {
                case 2: return Vector3.right;
                case 1: return Vector3.forward;
                default: return Vector3.back;
            }
        }

        Vector3 SanalNokta(Vector3 dunya)
        {
            // Inverse of sanal for points: camera-local coordinates with the sanalK scale removed
            // from x and y.
            Vector3 p = kam.transform.InverseTransformPoint(dunya);
            p.x /= sanalK;
            p.y /= sanalK;
            return p;
        }

        Vector3 SanalYon(Vector3 dunyaVektor)
        {
            // The same inverse for directions, so palm widths are measured in the arm's own space.
            Vector3 v = kam.transform.InverseTransformVector(dunyaVektor);
            v.x /= sanalK;
            v.y /= sanalK;
            return v;
        }

        /// <summary>
        /// Direction d on transform t expressed in camera-local axes, without the sanalK scale.
        /// </summary>
        Vector3 SanalDon(Transform t, Vector3 d) => Quaternion.Inverse(kam.transform.rotation) * (t.rotation * d);

        // Aletin ucunu ekrandaki (sx, sy) noktasına çevirecek dönüşü hesaplar ve ayarlara yazar.
        public string AletNisan(int alet, float sx, float sy, float tutma, float yuvarlan)
        {
            // Aims the held tool at a screen point. It intersects the view ray with a sphere
            // around the palm whose radius is the tool's tip distance, then builds a rotation
            // putting the tip on that axis. The rotation is written into the tool's *Donus field
            // and its *Sap reset; for alet 1, kurekKaydir is also moved back along the axis by
            // tutma. The result is returned as text.
            if (!soket || alet < 1 || alet > 3 || oyuncu.Alet != alet) return "alet elde değil";
            if (alet == 3 && !vakumAgizBakildi)
            {
                vakumAgizBakildi = true;
                AgizBul();
            }
            float aletBoy = alet == 2 ? kovaOlcek : alet == 1 ? kurekOlcek : vakumOlcek;
            float boy = aletOlcek * aletBoy;
            Vector3 kaydir = alet == 2 ? kovaKaydir : alet == 1 ? kurekKaydir : vakumKaydir;
            // Palm point in virtual space, with the current offset removed so repeated calls do
            // not stack it.
            Vector3 avuc = SanalNokta(soket.position) - kaydir;
            float oran = OranZorla > 0f ? OranZorla : kam.aspect;
            float tanY = Mathf.Tan(gorunumFov * 0.5f * Mathf.Deg2Rad);
            float tanX = tanY * oran;
            // sx and sy scale the half-extent of the gorunumFov view, so ±1 reaches its edges.
            Vector3 isin = new Vector3(sx * tanX, sy * tanY, 1f);
            Vector3 uc = alet == 3 ? vakumAgizYerel : new Vector3(0f, 0f, alet == 2 ? KOVA_ORTA : KUREK_AGIZ);
            float yaricap = uc.magnitude * boy - (alet == 1 ? tutma : 0f);
            float a = isin.sqrMagnitude;
            float b = Vector3.Dot(isin, avuc);
            float c = avuc.sqrMagnitude - yaricap * yaricap;
            float diskriminant = b * b - a * c;
            // Solves |mesafe·isin − avuc| = yaricap and takes the far root; when the ray misses,
            // b/a gives the closest point on the ray.
            float mesafe = diskriminant >= 0f ? (b + Mathf.Sqrt(diskriminant)) / a : b / a;
            Vector3 eksen = (isin * mesafe - avuc).normalized;
            Vector3 ucYon = uc.normalized;
            Vector3 ucUst = alet == 3 ? Vector3.forward : alet == 2 ? Vector3.right : Vector3.down;
            Vector3 ustHedef = alet == 3 ? Vector3.down : alet == 2 ? Vector3.right : Vector3.up;
            Vector3 ust = (ustHedef - Vector3.Dot(ustHedef, eksen) * eksen).normalized;
            // Maps the tip direction and its up axis onto the found axis and the chosen up, then
            // rolls by yuvarlan about that axis.
            Quaternion don = Quaternion.AngleAxis(yuvarlan, eksen) * Quaternion.LookRotation(eksen, ust)
                           * Quaternion.Inverse(Quaternion.LookRotation(ucYon, ucUst));
            Vector3 euler = don.eulerAngles;
            if (alet == 3)
            {
                vakumDonus = euler;
                vakumSap = 0f;
            }
            else if (alet == 2)
            {
                kovaDonus = euler;
                kovaSap = 0f;
            }
            else
            {
                kurekDonus = euler;
                kurekSap = 0f;
                kurekKaydir = -eksen * tutma;
            }
            return string.Format("{0} = {1:0.0},{2:0.0},{3:0.0}", alet == 3 ? "vakumDonus" : alet == 2 ? "kovaDonus" : "kurekDonus", euler.x, euler.y, euler.z)
                 + (alet == 1 ? string.Format(" kurekKaydir = {0:0.000},{1:0.000},{2:0.000}", kurekKaydir.x, kurekKaydir.y, kurekKaydir.z) : "")
                 + string.Format(" (avuç {0:0.00},{1:0.00},{2:0.00} · eksen {3:0.00},{4:0.00},{5:0.00} · S {6:0.00})",
                     avuc.x, avuc.y, avuc.z, eksen.x, eksen.y, eksen.z, boy);
        }

        /// <summary>
        /// Flips the sign of z when placing points in socket space.
        /// </summary>
        static Vector3 BS(float x, float y, float z) => new Vector3(x, y, -z);

        /// <summary>
        /// Load fraction: Yuk 3 of Kapasite 12 gives 0.25; Max(1, …) avoids dividing by zero.
        /// </summary>
        static float YukOran => Mathf.Clamp01((float)OyunDurumu.Yuk / Mathf.Max(1, OyunDurumu.Kapasite));

        Vector3 AletYukMerkez(int alet)
        {
            // World target for tool flights: the blade point for alet 1, or for alet 2 a surface
            // height that rises with the load.
            if (!soket) return el.position;
            if (alet != 2) return soket.TransformPoint(BS(0f, -0.05f, -KUREK_AGIZ));
            return soket.TransformPoint(BS(0f, 0f, Mathf.Lerp(KOVA_DIP, KOVA_UST, YukOran)));
        }

        // Kürek ağzında ya da kova içinde yükü desteler olarak çizer.
        void AletYukCiz(int alet)
        {
            // Draws the load only for alet 1 or 2 while aletYuklu is set. Each bundle's matrix
            // applies, right to left, the centre shift, the template scale, then size, spot and
            // socket.
            if (!aletYuklu || desteParca == null || !soket || (alet != 1 && alet != 2)) return;
            float oran = YukOran;
            float buyu = 1f + 0.22f * yakala;
            Matrix4x4 merkez = Matrix4x4.Translate(-desteMerkez);
            Matrix4x4 soketM = soket.localToWorldMatrix;
            if (alet == 2)
            {
                float yuzey = Mathf.Lerp(KOVA_DIP, KOVA_UST, oran);
                float ic = Mathf.Lerp(KOVA_IC_DIP, KOVA_IC_UST, oran);
                // Alet 2 draws 1 + round(oran·6) of the KOVA_YER spots; a half load shows 4, a
                // full load all 7.
                int sayi = Mathf.Clamp(1 + Mathf.RoundToInt(oran * 6f), 1, KOVA_YER.Length);
                // Bundle size is the wanted length over the bundle's longest side, enlarged up to
                // 22% by the catch pulse.
                float boy = kovaYukDeste / Mathf.Max(0.01f, desteUzun) * buyu;
                Vector3 ileri = BS(0f, 0f, 1f);
                for (int i = 0; i < sayi; i++)
                {
                    Vector4 yer = KOVA_YER[i];
                    float aci = yer.z * Mathf.Deg2Rad;
                    // Spot x and y are scaled by the inner radius over 0.17, so the pile spreads
                    // as it rises.
                    float yay = ic / 0.17f;
                    Vector3 p = BS(yer.x * yay, yer.y * yay, yuzey + yer.w);
                    Vector3 ust = BS(Mathf.Cos(aci), Mathf.Sin(aci), 0f);
                    Ciz(soketM * Matrix4x4.TRS(p, Quaternion.LookRotation(ileri, ust) * desteYon, Vector3.one * boy) * desteKalip * merkez);
                }
                return;
            }
            // Alet 1 shows 1 + round(oran·5) of its six spots, lying flat facing down.
            int adet = Mathf.Clamp(1 + Mathf.RoundToInt(oran * 5f), 1, KUREK_YER.Length);
            float kBoy = kurekYukDeste / Mathf.Max(0.01f, desteUzun) * buyu;
            Vector3 asagi = BS(0f, -1f, 0f);
            for (int i = 0; i < adet; i++)
            {
                Vector4 yer = KUREK_YER[i];
                float aci = yer.z * Mathf.Deg2Rad;
                Vector3 p = BS(yer.x, -0.035f - 0.045f * yer.w, yer.y);
                Vector3 ust = BS(Mathf.Sin(aci), 0f, -Mathf.Cos(aci));
                Ciz(soketM * Matrix4x4.TRS(p, Quaternion.LookRotation(asagi, ust) * desteYon, Vector3.one * kBoy) * desteKalip * merkez);
            }
        }

        /// <summary>
        /// True while any flight that counts toward the fan or tool is still travelling.
        /// </summary>
        bool GercekUcuyor()
        {
            foreach (Cekilen c in cekilen)
                if (c.gercek) return true;
            return false;
        }

        /// <summary>
        /// Pickup speed factor: ElAralik 0.275 gives 2; intervals of 0.55 or more give 1.
        /// </summary>
        static float ToplamaHiz => Mathf.Max(1f, 0.55f / Mathf.Max(0.05f, OyunDurumu.ElAralik));

        Cekilen YeniCekilen(Matrix4x4 m, int katman, int cesit)
        {
            // Returns null for a layer out of range or a variety without meshes. The record starts
            // at the first part's bounds centre, and yerel keeps the rotation and scale recentred
            // there, so the spin turns around the bundle's middle.
            if (yigin == null || yigin.katman == null || katman < 0 || katman >= yigin.katman.Length) return null;
            YiginCizici.Cesit c = yigin.katman[katman].cesit[cesit];
            if (c == null || c.parca == null || c.malzeme == null || c.parca.Length == 0 || !c.parca[0]) return null;
            Matrix4x4 don = m;
            don.SetColumn(3, new Vector4(0f, 0f, 0f, 1f));
            Vector3 merkez = don.MultiplyPoint3x4(c.parca[0].bounds.center);
            return new Cekilen
            {
                parca = c.parca,
                malz = c.malzeme,
                yerel = Matrix4x4.Translate(-merkez) * don,
                p0 = (Vector3)m.GetColumn(3) + merkez,
                eksen = Random.onUnitSphere,
                aci = Random.Range(0f, 360f),
            };
        }

        // Elle toplanan desteler ve çevresinden kalkan kırıntılar ele uçar.
        void CekilenEkle()
        {
            // Each picked bundle becomes a real flight, started 14% of the flight time after the
            // previous one. Crumbs of variety 3 of the first layer follow: 3 + 2.5·(hiz − 1) plus
            // one per extra bundle, at most 12; hiz 3 with 4 bundles gives 11.
            var desteler = oyuncu.SonElDesteler;
            if (desteler.Count == 0 || cekilen.Count >= ucusEnCok) return;
            float hiz = ToplamaHiz;
            float sure = Mathf.Max(0.16f, ucusSure / Mathf.Pow(hiz, 0.7f));
            Vector3 sag = kam.transform.right;
            int sira = 0;
            foreach (var (m, katman, cesit) in desteler)
            {
                Cekilen c = YeniCekilen(m, katman, cesit);
                if (c == null) continue;
                c.gercek = true;
                c.sure = sure * Random.Range(0.92f, 1.08f);
                c.bekle = sira * sure * 0.14f;
                c.sapma = sag * Random.Range(-0.35f, 0.35f) + Vector3.up * Random.Range(-0.1f, 0.25f);
                cekilen.Add(c);
                sira++;
                // Hitting the cap stops before crumbs are added.
                if (cekilen.Count >= ucusEnCok) return;
            }
            var (ilkM, ilkKatman, _) = desteler[0];
            // Without a crumb template no crumbs are added.
            if (!yigin.Kalip(ilkKatman, 3, out Matrix4x4 kirinti)) return;
            int adet = Mathf.Min(12, Mathf.RoundToInt(3f + 2.5f * (hiz - 1f)) + desteler.Count - 1);
            for (int i = 0; i < adet && cekilen.Count < ucusEnCok; i++)
            {
                Matrix4x4 m = Matrix4x4.TRS(
                    (Vector3)ilkM.GetColumn(3) + new Vector3(Random.Range(-0.35f, 0.35f), Random.Range(0f, 0.12f), Random.Range(-0.35f, 0.35f)),
                    Quaternion.Euler(Random.Range(-30f, 30f), Random.Range(0f, 360f), Random.Range(-30f, 30f)),
                    Vector3.one) * kirinti;
                Cekilen c = YeniCekilen(m, ilkKatman, 3);
                if (c == null) continue;
                c.sure = sure * Random.Range(0.95f, 1.25f);
                c.bekle = Random.Range(0f, sure * 0.35f);
                c.sapma = sag * Random.Range(-0.6f, 0.6f) + Vector3.up * Random.Range(0f, 0.45f);
                cekilen.Add(c);
            }
        }

        // Kürek ya da kovayla alınan desteler alete uçar.
        void AletCekilenEkle(int alet)
        {
            // Samples up to aletUcusEnCok bundles evenly: 36 bundles with 18 slots take indices 0,
            // 2, …, 34. If the tool was empty, its drawn load is held back until the first real
            // arrival.
            var desteler = oyuncu.SonAletDesteler;
            if (desteler.Count == 0) return;
            bool bosken = !aletYuklu;
            float sure = aletUcusSure * (alet == 1 ? 0.85f : 1f);
            Vector3 sag = kam.transform.right;
            int adet = Mathf.Min(desteler.Count, aletUcusEnCok);
            for (int k = 0; k < adet && cekilen.Count < ucusEnCok; k++)
            {
                int j = desteler.Count <= adet ? k : Mathf.FloorToInt(k * ((float)desteler.Count / adet));
                var (m, katman, cesit) = desteler[j];
                Cekilen c = YeniCekilen(m, katman, cesit);
                if (c == null) continue;
                c.gercek = true;
                c.alet = true;
                c.sure = sure * Random.Range(0.85f, 1.15f);
                c.bekle = k * 0.018f + Random.Range(0f, 0.03f);
                c.sapma = sag * Random.Range(-0.45f, 0.45f) + Vector3.up * Random.Range(-0.1f, 0.3f);
                cekilen.Add(c);
                if (bosken)
                {
                    aletYukBekle = true;
                    aletYukZaman = Time.time;
                }
            }
            var (ilkM, ilkKatman, _) = desteler[0];
            if (!yigin.Kalip(ilkKatman, 3, out Matrix4x4 kirinti)) return;
            // Crumbs do not count as real, so they never clear the hidden load; alet 2 gets 8 of
            // them, others 5.
            int kirintiSayi = alet == 2 ? 8 : 5;
            for (int i = 0; i < kirintiSayi && cekilen.Count < ucusEnCok; i++)
            {
                Matrix4x4 m = Matrix4x4.TRS(
                    (Vector3)ilkM.GetColumn(3) + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0f, 0.15f), Random.Range(-0.4f, 0.4f)),
                    Quaternion.Euler(Random.Range(-30f, 30f), Random.Range(0f, 360f), Random.Range(-30f, 30f)),
                    Vector3.one) * kirinti;
                Cekilen c = YeniCekilen(m, ilkKatman, 3);
                if (c == null) continue;
                c.alet = true;
                c.sure = sure * Random.Range(1f, 1.3f);
                c.bekle = Random.Range(0f, 0.08f);
                c.sapma = sag * Random.Range(-0.7f, 0.7f) + Vector3.up * Random.Range(0.1f, 0.5f);
                cekilen.Add(c);
            }
        }

        // Uçan desteler Bezier yayıyla ele ya da alete gider.
        void CekilenCiz(float dt)
        {
            // Walks the list backward so finished flights can be removed in place. A flight first
            // counts down its delay, then advances t by dt / sure; on arrival, a real hand flight
            // adds a pending fan bundle and a real tool flight clears the held-back load.
            if (cekilen.Count == 0) return;
            // The hand target is built in virtual space and mapped through sanal, matching where
            // YelpazeMatrisi draws the fan.
            Vector3 elHedef = sanal.MultiplyPoint3x4(SanalNokta(yeniKol ? el.TransformPoint(elTutus) : el.position) + yelpazeKonum * olcek);
            // Only alet 1 and 2 have a load target; other tools fall back to the hand.
            Vector3 aletHedef = sonAlet == 1 || sonAlet == 2 ? AletYukMerkez(sonAlet) : elHedef;
            for (int i = cekilen.Count - 1; i >= 0; i--)
            {
                Cekilen c = cekilen[i];
                if (c.bekle > 0f)
                {
                    c.bekle -= dt;
                    continue;
                }
                c.t += dt / c.sure;
                if (c.t >= 1f)
                {
                    if (c.gercek)
                    {
                        if (c.alet) aletYukBekle = false;
                        else bekleyenVaris++;
                        yakala = 1f;
                    }
                    cekilen.RemoveAt(i);
                    continue;
                }

                Vector3 p;
                float boy;
                float g;
                if (c.alet)
                {
                    // Tool flights ease in mildly: t 0.5 gives g ≈ 0.41. The curve is a cubic
                    // Bezier from the start, over a raised point, to just above the target.
                    g = Mathf.Lerp(c.t, c.t * c.t, 0.35f);
                    Vector3 k1 = c.p0 + Vector3.up * aletUcusYay + c.sapma;
                    Vector3 k2 = aletHedef + Vector3.up * 0.3f + c.sapma * 0.25f;
                    float u = 1f - g;
                    p = u * u * u * c.p0 + 3f * u * u * g * k1 + 3f * u * g * g * k2 + g * g * g * aletHedef;
                    // Tool flights shrink to aletDesteOlcek by 80% of their time, then lose
                    // another 75% of that by arrival.
                    boy = c.t < 0.8f
                        ? Mathf.Lerp(1f, aletDesteOlcek, Mathf.SmoothStep(0f, 1f, c.t / 0.8f))
                        : aletDesteOlcek * (1f - 0.75f * (c.t - 0.8f) / 0.2f);
                }
                else
                {
                    // Hand flights ease in more: t 0.5 gives 0.325, and t 1 gives 1.
                    g = c.t * c.t * (1.6f - 0.6f * c.t);
                    Vector3 k1 = c.p0 + Vector3.up * ucusYay + c.sapma;
                    Vector3 k2 = sanal.MultiplyPoint3x4(ucusGecit) + c.sapma * 0.3f;
                    float u = 1f - g;
                    p = u * u * u * c.p0 + 3f * u * u * g * k1 + 3f * u * g * g * k2 + g * g * g * elHedef;
                    // Hand flights reach desteOlcek at 82% of their time, then shrink to nothing
                    // as they reach the fan.
                    boy = c.t < 0.82f
                        ? Mathf.Lerp(1f, desteOlcek, Mathf.SmoothStep(0f, 1f, c.t / 0.82f))
                        : desteOlcek * (1f - (c.t - 0.82f) / 0.18f);
                }
                c.aci += ucusDonus * (1f - g * 0.85f) * dt;
                Matrix4x4 m = Matrix4x4.TRS(p, Quaternion.AngleAxis(c.aci, c.eksen), Vector3.one * boy) * c.yerel;
                // Starts bright and settles to 1.08 by 55% of the flight; the base colour is taken
                // from each material, or white.
                float parlak = Mathf.Lerp(ucusParlak, 1.08f, Mathf.Clamp01(c.t / 0.55f));
                if (ucusMpb == null) ucusMpb = new MaterialPropertyBlock();
                for (int j = 0; j < c.parca.Length && j < c.malz.Length; j++)
                {
                    if (!c.parca[j] || !c.malz[j]) continue;
                    Color renk = c.malz[j].HasProperty(BaseRenk) ? c.malz[j].GetColor(BaseRenk) : Color.white;
                    ucusMpb.SetColor(BaseRenk, new Color(renk.r * parlak, renk.g * parlak, renk.b * parlak, renk.a));
                    var rp = new RenderParams(c.malz[j])
                    {
                        shadowCastingMode = ShadowCastingMode.Off,
                        receiveShadows = true,
                        matProps = ucusMpb,
                    };
                    Graphics.RenderMesh(rp, c.parca[j], 0, m);
                }
            }
        }

        // Sol el, kürek sapını ya da vakumun tutamağını kavrar.
        void SolKol(int alet, float dt)
        {
            // Shown only with the separate arm and only for alet 1 or 3, fading over 0.3 s. The
            // forearm is aimed at the grip point and twisted to the handle. The upper arm is then
            // moved so the hand reaches that point.
            if (!solUst) return;
            bool goster = yeniKol && soket && (alet == 1 || alet == 3);
            solGorunum = Mathf.MoveTowards(solGorunum, goster ? 1f : 0f, dt / 0.3f);
            bool acik = solGorunum > 0.01f;
            if (solModel.activeSelf != acik) solModel.SetActive(acik);
            if (!acik || !soket) return;

            Quaternion kamDonus = kam.transform.rotation;
            Vector3 tutus = alet == 1 ? new Vector3(0f, 0f, solKurekPay) : solVakumTut;
            // During fade-in the target starts 0.35 lower and rises as solGorunum eases to 1.
            Vector3 hedef = SanalNokta(soket.TransformPoint(tutus)) + Vector3.down * 0.35f * (1f - Yumusak(solGorunum));
            Vector3 onYon = (hedef - Vector3.Scale(solDirsek, new Vector3(yatayOran, 1f, 1f))).normalized;
            Vector3 sapYon = SanalDon(soket, alet == 1 ? Vector3.forward : Vector3.down).normalized;
            // Removes solDik of the forearm's component along the handle, bending the wrist across
            // it.
            onYon = (onYon - sapYon * Vector3.Dot(onYon, sapYon) * solDik).normalized;
            Quaternion onDon = Quaternion.AngleAxis(solBurgu, onYon) * Quaternion.FromToRotation(Vector3.up, onYon);
            solOn.rotation = kamDonus * onDon;
            solEl.localRotation = solElDinlenme * Quaternion.Euler(solBilek);
            if (solIsaret1 && solSerce1 && solHizala > 0f)
            {
                Vector3 avuc = Vector3.ProjectOnPlane(SanalYon(solIsaret1.position - solSerce1.position), onYon);
                Vector3 sap = Vector3.ProjectOnPlane(SanalDon(soket, alet == 1 ? Vector3.forward : Vector3.down), onYon);
                if (avuc.sqrMagnitude > 1e-08f && sap.sqrMagnitude > 1e-06f)
                {
                    onDon = Quaternion.AngleAxis(Vector3.SignedAngle(avuc, sap, onYon) * solHizala, onYon) * onDon;
                    solOn.rotation = kamDonus * onDon;
                }
            }
            // Grip offset measured after the forearm is rotated; subtracting it from the target
            // gives where the elbow must sit.
            Vector3 elFark = SanalYon(solEl.TransformPoint(elTutus) - solOn.position);
            Vector3 dirsek = hedef - elFark;
            float ustBoy = solOn.localPosition.magnitude * olcek;
            Vector3 ustYon = (dirsek - Vector3.Scale(solOmuz, new Vector3(yatayOran, 1f, 1f))).normalized;
            solUst.localPosition = (dirsek - ustYon * ustBoy) / olcek;
            solUst.localRotation = Quaternion.FromToRotation(Vector3.up, ustYon);
            // Moving the upper arm turns its child forearm, so the forearm world rotation and the
            // hand pose are set again.
            solOn.rotation = kamDonus * onDon;
            solEl.localRotation = solElDinlenme * Quaternion.Euler(solBilek);
            // Left fingers use a fixed curl about X, not the animated curl of the right hand.
            foreach (var (kemik, dinlenme, agirlik) in solParmak)
                kemik.localRotation = dinlenme * Quaternion.AngleAxis(solKivrim * 70f * agirlik * kivrimYon, Vector3.right);
        }

        Matrix4x4 YelpazeMatrisi(int i, int toplam)
        {
            // Spreads the bundles evenly from +32° to -32°: three bundles get 32°, 0° and -32°.
            float aci = toplam <= 1 ? 0f : Mathf.Lerp(32f, -32f, (float)i / (toplam - 1));
            Vector3 merkez = SanalNokta(yeniKol ? el.TransformPoint(elTutus) : el.position) + yelpazeKonum * olcek;
            Quaternion don = Quaternion.Euler(yelpazeDonus) * Quaternion.Euler(0f, 0f, aci);
            float boy = desteOlcek;
            // Each bundle is shifted half its length along its rotated up axis so the fan opens
            // from its base. Each later one sits 4 mm further back so overlaps draw in a stable
            // order.
            Vector3 p = merkez + don * (Vector3.up * desteUzun * boy * 0.5f) + Vector3.back * 0.004f * i;
            Quaternion r = don * Quaternion.LookRotation(Vector3.back, Vector3.up) * desteYon;
            // Bundles face back toward the camera; the matrix is built in virtual space and mapped
            // to the world through sanal.
            return sanal * Matrix4x4.TRS(p, r, Vector3.one * boy) * desteKalip * Matrix4x4.Translate(-desteMerkez);
        }

        void DesteCiz()
        {
            // Draws the fan, then moves the thrown bundles under 35% of gravity and shrinks each
            // over its last 0.35 s.
            if (desteParca == null) return;
            for (int i = 0; i < gosterilenDeste; i++)
                Ciz(YelpazeMatrisi(i, gosterilenDeste));
            for (int i = ucan.Count - 1; i >= 0; i--)
            {
                var u = ucan[i];
                u.omur -= Time.deltaTime;
                if (u.omur <= 0f)
                {
                    ucan.RemoveAt(i);
                    continue;
                }
                u.hiz += Physics.gravity * 0.35f * Time.deltaTime;
                u.konum += u.hiz * Time.deltaTime;
                ucan[i] = u;
                float boy = Mathf.Clamp01(u.omur / 0.35f);
                Ciz(Matrix4x4.TRS(u.konum, u.don, Vector3.one * boy * desteOlcek) * desteKalip);
            }
        }

        void DesteleriFirlat()
        {
            // Prefers Dokulme when it exists and accepts at least one bundle. Otherwise it throws
            // 6 bundles from in front of the tool, or one per fanned bundle from its fan spot,
            // each lasting 0.7 s.
            if (Dokulme.Ornek && desteParca != null && DokulmeyleFirlat()) return;
            bool aletle = oyuncu.Alet != 0 && soket;
            int adet = aletle ? 6 : Mathf.Max(gosterilenDeste, 1);
            for (int i = 0; i < adet; i++)
            {
                Vector3 p = aletle
                    ? soket.position + kam.transform.forward * 0.45f + Random.insideUnitSphere * 0.08f
                    : (Vector3)YelpazeMatrisi(i, adet).GetColumn(3);
                Vector3 ileri = kam.transform.forward;
                ucan.Add((p,
                    ileri * Random.Range(3f, 4.5f) + Vector3.down * 0.5f + Random.insideUnitSphere * 0.4f,
                    Quaternion.LookRotation(ileri) * Quaternion.Euler(Random.Range(-40f, 40f), Random.Range(-40f, 40f), Random.Range(-40f, 40f)),
                    0.7f));
            }
        }

        bool DokulmeyleFirlat()
        {
            // Sends bundles into Dokulme's grid and adds leaves, returning false when none were
            // accepted.
            Dokulme dokulme = Dokulme.Ornek;
            bool aletle = oyuncu.Alet != 0 && soket;
            int bosalan = Mathf.Max(1, oyuncu.SonBosaltilan);
            // Count is half the emptied amount, at least 6 with a tool or the fan size (minimum 3)
            // by hand, at most 18. Emptying 20 by hand with 4 fanned gives 10.
            int adet = Mathf.Clamp(bosalan / 2, aletle ? 6 : Mathf.Max(gosterilenDeste, 3), 18);
            int atilan = 0;
            for (int i = 0; i < adet; i++)
            {
                Matrix4x4 m;
                int elde = Mathf.Max(gosterilenDeste, 1);
                // The first bundles leave from their fan spots; the rest start from random spots
                // with jitter and a random turn.
                if (!aletle && i < elde)
                {
                    m = YelpazeMatrisi(i, elde);
                }
                else
                {
                    Vector3 p = (aletle
                        ? soket.position + kam.transform.forward * 0.45f
                        : (Vector3)YelpazeMatrisi(Random.Range(0, elde), elde).GetColumn(3)) + Random.insideUnitSphere * 0.07f;
                    Quaternion r = kam.transform.rotation
                        * Quaternion.Euler(Random.Range(-50f, 50f), Random.Range(-50f, 50f), Random.Range(-50f, 50f)) * desteYon;
                    m = Matrix4x4.TRS(p, r, Vector3.one * desteOlcek) * desteKalip * Matrix4x4.Translate(-desteMerkez);
                }
                // Random.Range(0, 3) returns 0, 1 or 2, so about one bundle in three after the
                // first uses variety 1.
                int cesit = Random.Range(0, 3) == 2 && i > 0 ? 1 : 0;
                if (dokulme.IzgarayaAt(m, 0, cesit, Random.Range(0.55f, 0.8f) + i * 0.012f)) atilan++;
            }
            // Leaves: a third of the emptied amount, clamped to 3–12, scattered within 0.15 of the
            // centre.
            int yaprak = Mathf.Clamp(bosalan / 3, 3, 12);
            Vector3 merkez = aletle ? soket.position + kam.transform.forward * 0.4f : (Vector3)YelpazeMatrisi(0, 1).GetColumn(3);
            for (int i = 0; i < yaprak; i++)
                dokulme.IzgarayaYaprak(merkez + Random.insideUnitSphere * 0.15f);
            return atilan > 0;
        }

        void Ciz(Matrix4x4 m)
        {
            // Draws each bundle part with its matching material, stopping at the shorter array and
            // skipping null entries.
            for (int i = 0; i < desteParca.Length && i < desteMalz.Length; i++)
            {
                if (!desteParca[i] || !desteMalz[i]) continue;
                var rp = new RenderParams(desteMalz[i])
                {
                    shadowCastingMode = ShadowCastingMode.Off,
                    receiveShadows = true,
                };
                Graphics.RenderMesh(rp, desteParca[i], 0, m);
            }
        }

        /// <summary>
        /// One flying bundle or crumb: t is progress from 0 to 1 over sure seconds after bekle
        /// seconds of delay. gercek marks flights that feed the fan or tool on arrival, and alet
        /// marks flights aimed at the tool.
        /// </summary>
        class Cekilen
        {
            public Mesh[] parca;
            public Material[] malz;
            public Matrix4x4 yerel;
            public Vector3 p0;
            public Vector3 sapma;
            public Vector3 eksen;
            public float t;
            public float sure;
            public float bekle;
            public float aci;
            public bool gercek;
            public bool alet;
        }

        /// <summary>
        /// Curve key: time, position offset, Euler offset, and whether it is an impact key.
        /// </summary>
        struct Anahtar
        {
            public float t;
            public Vector3 p;
            public Vector3 r;
            public bool vur;

            public Anahtar(float t, Vector3 p, Vector3 r, bool vur)
            {
                this.t = t;
                this.p = p;
                this.r = r;
                this.vur = vur;
            }
        }
    }
}
