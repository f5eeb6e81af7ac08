/*
 * Replaces an existing grinder group in the scene with a model loaded from Resources, then
 * animates that model every frame from the shared game state. Kur hides the old children, aligns
 * and parents the new model, swaps its materials and adds this component, then calls Hazirla at
 * once so the named parts, reference axes, inner light and counter screen exist before the first
 * Update. Update reads OyunDurumu each frame to spin the rollers and flywheel, shake the body, set
 * emission colours through one shared MaterialPropertyBlock, update the counter text and spawn
 * chips. Chips are plain structs in a list, moved in KirpintiAdim and drawn with one instanced
 * call of at most 512.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    /// <summary>
    /// Öğütücü Makine (3B model: Resources/Makine/OgutucuYeni): iki merdane öğütür,
    /// öğütülen kayaç ön yüzdeki ağızdan kırpıntı olarak saçılır
    /// (Dokulme'nin düşürdüğü toplardan da kırpıntı saçar).
    /// </summary>
    public class OgutucuMakine : MonoBehaviour
    {
        /// <summary>
        /// Emission base colours; callers multiply them by factors above 1 (up to 13) for a strong
        /// glow.
        /// </summary>
        static readonly Color AMPUL = new Color(1f, 0.8f, 0.45f), KIRMIZI = new Color(1f, 0.08f, 0.05f), FENER = new Color(1f, 0.5f, 0.05f);
        /// <summary>
        /// Property IDs are looked up once so the per-frame property block writes avoid string
        /// lookups.
        /// </summary>
        static readonly int EMIS = Shader.PropertyToID("_EmissionColor"), TABAN = Shader.PropertyToID("_BaseColor");
        public static OgutucuMakine Ornek;
        Transform model, merA, merB, volan, fen0, fen1, agiz;
        Renderer ampulA, ampulB, fenerKubbe, dugme, icCam;
        Light icIsik;
        Text ekranYazi;
        MaterialPropertyBlock mpb;
        /// <summary>
        /// The axes come from the offsets of reference children from the root; modelYer and
        /// modelOlcek are the rest pose that each frame's shake is applied to, so the offsets never
        /// accumulate.
        /// </summary>
        Vector3 sagEksen, ustEksen, onYon, modelYer, modelOlcek;
        /// <summary>
        /// hiz is roller speed in degrees per second; parla and darbe are 0..1 pulses that decay
        /// each frame; kirSayac carries the fractional part of the chip spawn rate between frames.
        /// </summary>
        float hiz, sonHazne, parla, darbe, ekranDeger, kirSayac;
        AudioSource motorSes;
        Mesh kirMesh;
        Material kirMalz;
        /// <summary>
        /// Ground height taken at setup; chips are removed once they fall below this plus 0.35.
        /// </summary>
        float yerY;
        /// <summary>
        /// Records the subscription to Dustu so it is added only once and removed in OnDestroy.
        /// </summary>
        bool dustuBagli;
        public Transform HazneUst { get; private set; }
        public Vector3 OnYon { get { return onYon; } }

        /// <summary>Sahnedeki eski öğütücü grubunun yerine yenisini kurar (yön korunarak).</summary>
        public static bool Kur(GameObject eski, float yaw = 0f)
        {
            // Returns false before touching the scene if the old group or the model asset is
            // missing.
            if (!eski) return false;
            var kaynak = Resources.Load<GameObject>("Makine/OgutucuYeni");
            if (!kaynak) { Debug.LogWarning("KK: yeni öğütücü modeli yok (Resources/Makine/OgutucuYeni)"); return false; }
            // The old children are only deactivated, not destroyed.
            foreach (Transform c in eski.transform) c.gameObject.SetActive(false);
            var go = Instantiate(kaynak);
            go.name = "OgutucuYeni";
            // The pose is reset so the reference children's world positions equal their
            // model-space offsets in the alignment below.
            go.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            go.transform.localScale = Vector3.one;
            // Hizalama: modelin ön ve üst referans noktalarından dönüşü bulunur,
            // ön yüz verilen yaw yönüne çevrilir.
            var refOn = Bul(go.transform, "OY_Ref_On");
            var refUst = Bul(go.transform, "OY_Ref_Ust");
            if (refOn && refUst)
            {
                // hedef maps +Z to the model's back and +Y to its top, so its inverse turns the
                // front to -Z; the yaw then turns it about Y, e.g. yaw 90 makes the front face -X.
                var hedef = Quaternion.LookRotation(-refOn.position.normalized, refUst.position.normalized);
                go.transform.rotation = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Inverse(hedef);
            }
            // Position is set after rotation, and SetParent keeps this world pose by adjusting the
            // local values.
            go.transform.position = eski.transform.position;
            go.transform.SetParent(eski.transform, true);
            foreach (var r in go.GetComponentsInChildren<MeshRenderer>(true))
            {
                var m = r.sharedMaterials;
                for (int i = 0; i < m.Length; i++)
                {
                    // Each slot is replaced by a Resources material of the same name under Makine
                    // when one exists, otherwise the imported one stays.
                    var y = m[i] ? Resources.Load<Material>("Makine/" + m[i].name) : null;
                    if (y) m[i] = y;
                }
                // Ortak cam malzemesi değiştirilmez: yalnız bu öğütücünün camına
                // ortam yansıması kapalı bir örnek verilir.
                for (int i = 0; i < m.Length; i++)
                    if (m[i] && m[i].name == "OM_Cam")
                    {
                        // A new copy is made for each renderer slot using OM_Cam; OnDestroy finds
                        // these by this name.
                        var c = new Material(m[i]) { name = "OM_Cam_Yansimasiz" };
                        c.SetFloat("_EnvironmentReflections", 0f);
                        c.EnableKeyword("_ENVIRONMENTREFLECTIONS_OFF");
                        m[i] = c;
                    }
                r.sharedMaterials = m;
                // Only the body, the two rollers and the flywheel cast shadows.
                bool golgeVerir = r.name == "OY_Govde" || r.name == "OY_Merdane_A" || r.name == "OY_Merdane_B" || r.name == "OY_Volan";
                r.shadowCastingMode = golgeVerir ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                // Cam yüzeyi gölge almaz.
                r.receiveShadows = r.name != "OY_Cam";
            }
            // Hazirla runs right after AddComponent, so Update never sees the uncached fields.
            var om = go.AddComponent<OgutucuMakine>();
            om.Hazirla();
            Debug.Log("KK: yeni öğütücü kuruldu " + go.transform.position + " ön " + om.onYon.ToString("0.00"));
            return true;
        }
        /// <summary>
        /// Depth-first search that checks t itself first and returns the first match, or null.
        /// </summary>
        static Transform Bul(Transform t, string ad)
        {
            if (t.name == ad) return t;
            foreach (Transform c in t) { var b = Bul(c, ad); if (b) return b; }
            return null;
        }
        /// <summary>
        /// Returns null when the part or its renderer is missing; every use checks for null.
        /// </summary>
        Renderer R(string ad)
        {
            var t = Bul(transform, ad);
            return t ? t.GetComponent<Renderer>() : null;
        }
        void Hazirla()
        {
            // The most recently prepared machine becomes the static instance.
            Ornek = this;
            model = transform;
            // Taken after Kur has parented the model, so they are local to the old group.
            modelYer = model.localPosition;
            modelOlcek = model.localScale;
            merA = Bul(transform, "OY_Merdane_A");
            merB = Bul(transform, "OY_Merdane_B");
            volan = Bul(transform, "OY_Volan");
            fen0 = Bul(transform, "OY_Fener_0");
            fen1 = Bul(transform, "OY_Fener_1");
            agiz = Bul(transform, "OY_Agiz");
            HazneUst = Bul(transform, "OY_HazneUst");
            ampulA = R("OY_Ampul_A");
            ampulB = R("OY_Ampul_B");
            fenerKubbe = R("OY_FenerKubbe");
            dugme = R("OY_Dugme");
            icCam = R("OY_Cam");
            // Fills the twelve slots from parts named OY_Led_00 to OY_Led_11; missing ones stay
            // null.
            for (int i = 0; i < led.Length; i++) led[i] = R("OY_Led_" + i.ToString("00"));
            var refSag = Bul(transform, "OY_Ref_Sag");
            var refOn = Bul(transform, "OY_Ref_On");
            var refUst = Bul(transform, "OY_Ref_Ust");
            // Without reference parts the axes fall back to the root's right and the fixed world
            // back and up directions.
            sagEksen = refSag ? (refSag.position - transform.position).normalized : transform.right;
            onYon = refOn ? (refOn.position - transform.position).normalized : Vector3.back;
            ustEksen = refUst ? (refUst.position - transform.position).normalized : Vector3.up;
            mpb = new MaterialPropertyBlock();
            yerY = transform.position.y;
            // Gövde içini zayıf bir nokta ışığı aydınlatır.
            var icIsikRef = Bul(transform, "OY_IcIsik");
            var l = new GameObject("OY_Ic_Isik");
            l.transform.SetParent(transform, false);
            // Without OY_IcIsik the light is placed 3.4 units above the root.
            l.transform.position = icIsikRef ? icIsikRef.position : transform.position + Vector3.up * 3.4f;
            icIsik = l.AddComponent<Light>();
            icIsik.type = LightType.Point;
            icIsik.color = new Color(1f, 0.55f, 0.3f);
            icIsik.range = 3.6f;
            icIsik.intensity = 1.5f;
            icIsik.shadows = LightShadows.None;
            EkranKur();
            kirMalz = Resources.Load<Material>("Makine/OM_Kirpinti");
            // The shared chip material needs instancing for Graphics.RenderMeshInstanced in
            // KirpintiAdim.
            if (kirMalz && !kirMalz.enableInstancing) kirMalz.enableInstancing = true;
            // A thin strip 0.15 wide, 0.006 high and 0.035 deep.
            kirMesh = Kutu(0.15f, 0.006f, 0.035f);
        }

        /// <summary>Modelin yazı yüzeyine öğütülen sayacını gösteren ekranı kurar.</summary>
        void EkranKur()
        {
            var yazi = Bul(transform, "OY_Yazi");
            // Without an OY_Yazi part there is no screen and Update skips the counter.
            if (!yazi) return;
            var c = new GameObject("OY_Ekran_Tuval", typeof(RectTransform));
            c.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            ((RectTransform)c.transform).sizeDelta = new Vector2(1700f, 170f);
            c.transform.SetParent(transform, true);
            // Placed 0.012 units in front of the text surface rather than inside it.
            c.transform.position = yazi.position + onYon * 0.012f;
            // Ekran öne bakar, üstü modelin üst eksenine hizalanır.
            c.transform.rotation = Quaternion.LookRotation(-onYon, ustEksen);
            // Dividing by the parent's x scale gives a world scale of 0.002 under uniform scale,
            // so the 1700 by 170 canvas spans 3.4 by 0.34 world units.
            c.transform.localScale = new Vector3(0.002f, 0.002f, 0.002f) / transform.lossyScale.x;
            var font = Resources.Load<Font>("Fonts/BarlowCondensedSB");
            if (!font) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            var t = new GameObject("Yazi", typeof(RectTransform)).AddComponent<Text>();
            t.transform.SetParent(c.transform, false);
            var r = (RectTransform)t.transform;
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            // Leaves 30 canvas units of padding on the left and right.
            r.offsetMin = new Vector2(30f, 0f); r.offsetMax = new Vector2(-30f, 0f);
            t.font = font;
            t.fontSize = 150;
            t.alignment = TextAnchor.MiddleCenter;
            t.supportRichText = true;
            // Overflow keeps long counts on one line instead of wrapping or clipping.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.color = new Color(0.45f, 1f, 0.55f);
            t.raycastTarget = false;
            ekranYazi = t;
        }

        /// <summary>Kırpıntı parçası: ince, uzun kutu (şerit) mesh.</summary>
        static Mesh Kutu(float x, float y, float z)
        {
            // Builds six faces of four vertices each, 24 vertices and 36 indices, with separate
            // vertices per face so each face keeps its own flat normal.
            var m = new Mesh { name = "OY_Kirpinti_Serit" };
            var v = new List<Vector3>(); var n = new List<Vector3>(); var tr = new List<int>();
            void Yuz(Vector3 c, Vector3 a, Vector3 b2)
            {
                // A face is centred at c and spanned by half-extents a and b2, with its normal
                // taken as the cross product of a and b2.
                int i = v.Count;
                var nm = Vector3.Cross(a, b2).normalized;
                v.Add(c - a - b2); v.Add(c - a + b2); v.Add(c + a + b2); v.Add(c + a - b2);
                for (int k = 0; k < 4; k++) n.Add(nm);
                tr.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
            }
            var R = Vector3.right * x / 2f; var Up = Vector3.up * y / 2f; var F = Vector3.forward * z / 2f;
            // For the top face, forward cross right gives up, so the normal points outward; the
            // other faces pair their edges the same way.
            Yuz(Up, F, R); Yuz(-Up, R, F); Yuz(R, Up, F); Yuz(-R, F, Up); Yuz(F, R, Up); Yuz(-F, Up, R);
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(tr, 0); m.RecalculateBounds();
            return m;
        }
        /// <summary>
        /// Reads the renderer's current block first so other values set on it are kept.
        /// </summary>
        void Emis(Renderer r, Color c)
        {
            if (!r) return;
            r.GetPropertyBlock(mpb);
            mpb.SetColor(EMIS, c);
            r.SetPropertyBlock(mpb);
        }

        /// <summary>
        /// Full flash and shake, with chips equal to three per item clamped to 20..90: 4 items give
        /// 20, 10 give 30, 40 give 90.
        /// </summary>
        public void Dokuldu(int adet)
        {
            parla = 1f; darbe = 1f;
            Fiskir(Mathf.Clamp(adet * 3, 20, 90), 1.6f);
        }

        void TekDustu()
        {
            // Max only raises the pulses, so a single drop never weakens a stronger pulse already
            // running.
            parla = Mathf.Max(parla, 0.85f);
            darbe = Mathf.Max(darbe, 0.55f);
            Fiskir(5, 1.5f);
        }

        void OnDestroy()
        {
            if (dustuBagli && Dokulme.Ornek) Dokulme.Ornek.Dustu -= TekDustu;
            if (Ornek == this) Ornek = null;
            // The glass copies made in Kur and the chip mesh are this machine's own.
            foreach (var r in GetComponentsInChildren<MeshRenderer>(true))
                foreach (var m in r.sharedMaterials) if (m && m.name == "OM_Cam_Yansimasiz") Destroy(m);
            if (kirMesh) Destroy(kirMesh);
        }

        // ----- Kırpıntılar (öğütülen kayaç): ağızdan fırlar, düşer, sönümlenir. Hepsi tek
        // instanced çağrıyla çizilir; bu yüzden malzemede GPU Instancing açılır.
        struct Kir { public Vector3 p, v, w; public Quaternion r; public float omur; }
        /// <summary>
        /// Twelve slots, which sets the LED count used in Update.
        /// </summary>
        readonly Renderer[] led = new Renderer[12];
        long sonOgutulen = -1;                 // sayaç her kare formatlanmasın diye yalnız rakam değişince yenilenir
        /// <summary>
        /// Live chips; Fiskir adds them and KirpintiAdim moves, removes and draws them.
        /// </summary>
        readonly List<Kir> kir = new List<Kir>();
        /// <summary>
        /// Caps both the live chip count in Fiskir and the instance count per draw.
        /// </summary>
        readonly Matrix4x4[] kirM = new Matrix4x4[512];

        void Fiskir(int n, float guc)
        {
            // Nothing spawns without a mouth part or chip material.
            if (!agiz || !kirMalz) return;
            var yon = sagEksen;
            // Spawning stops once 512 chips are alive, so a large request can produce fewer.
            for (int i = 0; i < n && kir.Count < kirM.Length; i++)
            {
                // Spread 1.3 units either side along the right axis and slightly up or down from
                // the mouth.
                var p = agiz.position + yon * UnityEngine.Random.Range(-1.3f, 1.3f) + ustEksen * UnityEngine.Random.Range(-0.05f, 0.08f);
                // Forward speed 0.5–1.4 and upward speed 0.6–1.8 are scaled by guc; sideways drift
                // of up to 0.4 is not.
                var v = onYon * UnityEngine.Random.Range(0.5f, 1.4f) * guc + ustEksen * UnityEngine.Random.Range(0.6f, 1.8f) * guc + yon * UnityEngine.Random.Range(-0.4f, 0.4f);
                // Spin is 6–16 degrees per second about a random axis, and each chip lives 1.2–2.2
                // seconds.
                kir.Add(new Kir { p = p, v = v, w = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(6f, 16f), r = UnityEngine.Random.rotation, omur = UnityEngine.Random.Range(1.2f, 2.2f) });
            }
        }

        void Update()
        {
            float dt = Time.deltaTime, t = Time.time;
            bool kilit = OyunDurumu.Kilitli;
            // Locked overrides working.
            bool isliyor = OyunDurumu.Isliyor && !kilit;
            float dep = OyunDurumu.HazneDeste;
            // Dökülme olayına bir kez bağlanılır.
            if (!dustuBagli && Dokulme.Ornek) { Dokulme.Ornek.Dustu += TekDustu; dustuBagli = true; }
            // Bağlanılamadıysa yedek olarak hazne artışı dökülme sayılır.
            if (!dustuBagli && dep > sonHazne + 0.5f) Dokuldu(Mathf.RoundToInt(dep - sonHazne));
            // Stored every frame, even while subscribed, so the fallback never compares against a
            // stale value.
            sonHazne = dep;

            // Merdaneler işliyorken hızlı, boşken yavaş döner; kilitte durur.
            float hedef = kilit ? 0f : (isliyor ? 540f : 55f);
            // Speeds up at 900 and slows at 420 degrees per second per second: idle 55 to 540
            // takes about 0.54 s, and 540 to a stop about 1.29 s.
            hiz = Mathf.MoveTowards(hiz, hedef, dt * (hedef > hiz ? 900f : 420f));
            if (merA) merA.Rotate(sagEksen, hiz * dt, Space.World);
            // Roller B turns the opposite way at 1.1 times the speed, and the flywheel at 0.6
            // times.
            if (merB) merB.Rotate(sagEksen, -hiz * 1.1f * dt, Space.World);
            if (volan) volan.Rotate(sagEksen, hiz * 0.6f * dt, Space.World);
            // Motor sesi: ses düzeyi ve perde merdane hızını izler.
            darbe = Mathf.MoveTowards(darbe, 0f, dt * 3f);
            parla = Mathf.MoveTowards(parla, 0f, dt * 2.2f);
            // Creation is retried each frame until Ses.Ornek exists and a source is returned.
            if (!motorSes && Ses.Ornek) motorSes = Ses.Dongu("ogutucu_dongu", transform, 5f, 48f);
            if (motorSes)
            {
                // At full speed with no pulse, volume is 0.4 times the loop setting and pitch
                // rises from 0.72 to 1.06.
                float t2 = Mathf.Clamp01(hiz / 540f);
                motorSes.volume = Mathf.Clamp01(0.1f + 0.7f * t2 + darbe * 0.25f) * 0.5f * SesAyar.Dongu("ogutucu_dongu");
                motorSes.pitch = 0.72f + 0.34f * t2;
            }

            // Sallantı: işliyorken hafif titreme, darbede ek sarsıntı ve sıkışma.
            float siddet = (isliyor ? 0.006f : 0f) + darbe * 0.03f;
            var titre = new Vector3(
                Mathf.PerlinNoise(t * 31f, 0.3f) - 0.5f,
                Mathf.PerlinNoise(0.7f, t * 29f) - 0.5f,
                Mathf.PerlinNoise(t * 27f, 1.9f) - 0.5f) * 2f * siddet;
            // Zero at darbe 1 and 0, peaking mid-decay: darbe 0.5 gives 0.25, so height shrinks
            // 1.25% and width grows 1%.
            float sarsim = Mathf.Sin((1f - darbe) * Mathf.PI) * darbe;
            // The world-space jitter is converted into the parent's space before being added to
            // the rest position.
            model.localPosition = modelYer + model.parent.InverseTransformVector(titre);
            model.localScale = new Vector3(modelOlcek.x * (1f + 0.04f * sarsim), modelOlcek.y * (1f - 0.05f * sarsim), modelOlcek.z * (1f + 0.04f * sarsim));

            // Işıklar: kilitte kırmızı alarm, yoksa iki ampul sırayla yanar (işliyorken hızlı).
            float yanma = isliyor ? 9f : 2.2f;
            // Alternates each 1/yanma second, about 0.11 s while working.
            bool sol = ((int)(t * yanma) & 1) == 0;
            if (kilit)
            {
                bool yan = ((int)(t * 4f) & 1) == 0;
                Emis(ampulA, KIRMIZI * (yan ? 4f : 0.2f));
                Emis(ampulB, KIRMIZI * (yan ? 0.2f : 4f));
            }
            else
            {
                // A recent dump lifts both lamps, the dim one most.
                float parlak = 7f + parla * 6f, soluk = 0.12f + parla * 12f;
                Emis(ampulA, AMPUL * (sol ? parlak : soluk));
                Emis(ampulB, AMPUL * (sol ? soluk : parlak));
            }
            // LED şeridi: işliyorken yeşil-sarı-kırmızı hazne doluluğu kadar yanar, boşta bir ışık kayar.
            int n = led.Length;
            // Capacity is floored at 1 so the division never uses zero.
            float doluPay = Mathf.Clamp01(dep / Mathf.Max(1f, OyunDurumu.Kapasite));
            // While working at least one LED is lit; a fill of 0.3 lights ceil(3.6) = 4.
            int dolu = isliyor ? Mathf.Max(1, Mathf.CeilToInt(doluPay * n)) : 0;
            // The range ends at 11.999 so the integer cast reaches the last LED as well as the
            // first.
            int kayan = (int)Mathf.PingPong(t * 7f, n - 1 + 0.999f);
            for (int i = 0; i < n; i++)
            {
                // Position 0..1 along the strip: green to yellow up to 0.55, then yellow to red.
                float konum = i / (float)(n - 1);
                var renk = konum < 0.55f
                    ? Color.Lerp(new Color(0.35f, 1f, 0.12f), new Color(1f, 0.85f, 0.1f), konum / 0.55f)
                    : Color.Lerp(new Color(1f, 0.85f, 0.1f), new Color(1f, 0.15f, 0.08f), (konum - 0.55f) / 0.45f);
                float parlaklik;
                if (kilit) { renk = KIRMIZI; parlaklik = ((int)(t * 4f) & 1) == 0 ? 3f : 0.15f; }
                else if (isliyor) parlaklik = i < dolu ? 2f : 0.06f;
                else parlaklik = (i == kayan) ? 1.6f : (Mathf.Abs(i - kayan) == 1 ? 0.35f : 0.06f);
                if (led[i])
                {
                    led[i].GetPropertyBlock(mpb);
                    mpb.SetColor(EMIS, renk * parlaklik);
                    // Base colour moves from near-black to the hue, reaching it fully at
                    // brightness 2.
                    mpb.SetColor(TABAN, Color.Lerp(new Color(0.05f, 0.07f, 0.06f), renk, Mathf.Clamp01(parlaklik * 0.5f)));
                    led[i].SetPropertyBlock(mpb);
                }
            }
            // Fenerler işliyorken ya da kilitte zıt yönlerde döner; kırmızı yalnız kilitte.
            float fenH = (isliyor || kilit) ? 420f : 0f;
            if (fen0) fen0.Rotate(ustEksen, fenH * dt, Space.World);
            if (fen1) fen1.Rotate(ustEksen, -fenH * dt, Space.World);
            var fr = kilit ? KIRMIZI : FENER;
            Emis(fenerKubbe, fr * ((isliyor || kilit) ? 1.5f + 1.5f * Mathf.Abs(Mathf.Sin(t * 6f)) : 0.5f));
            if (dugme)
            {
                // When not locked the block is cleared, so the button goes back to its material's
                // own emission.
                if (kilit) Emis(dugme, KIRMIZI * (((int)(t * 4f) & 1) == 0 ? 3f : 0.2f));
                else dugme.SetPropertyBlock(null);
            }
            if (icIsik)
            {
                icIsik.color = kilit ? new Color(1f, 0.15f, 0.1f) : new Color(1f, 0.55f, 0.3f);
                icIsik.intensity = (isliyor ? 3f + Mathf.PerlinNoise(t * 12f, 0f) * 2.5f : 1.2f) + parla * 3f;
            }
            // Sayaç gerçek değere yumuşakça yaklaşır, onu hiç aşmaz; metin yalnız
            // rakam değişince (ya da kilitte) yenilenir.
            if (ekranYazi)
            {
                long ogutulen = OyunDurumu.Ogutulen;
                // If the real count drops, the display snaps down so it is never above it.
                if (ogutulen < ekranDeger) ekranDeger = ogutulen;
                // At 60 frames per second this closes about 9.5% of the gap each frame, and the
                // next line snaps it once within 1.
                ekranDeger = Mathf.Lerp(ekranDeger, ogutulen, 1f - Mathf.Exp(-dt * 6f));
                if (ogutulen - ekranDeger < 1f) ekranDeger = ogutulen;
                long g = (long)Math.Round(ekranDeger);
                // While locked the text is rewritten every frame.
                if (g != sonOgutulen || kilit)
                {
                    sonOgutulen = g;
                    ekranYazi.text = kilit ? "<color=#FF4A3A>KİLİTLİ</color>" : "<color=#FFC94A>ÖĞÜTÜLEN</color>   " + OyunDurumu.Sayi(g);
                }
            }

            // Kırpıntı: makine işlemiyorken fışkırmaz.
            if (isliyor)
            {
                // Rate goes from 18 chips per second when empty to 55 when full; at 36.5 and 0.016
                // s frames that is 0.58 per frame, about one chip every other frame.
                kirSayac += dt * Mathf.Lerp(18f, 55f, doluPay);
                int adet = (int)kirSayac; kirSayac -= adet;
                if (adet > 0) Fiskir(adet, 1f);
            }
            KirpintiAdim(dt);
        }

        void KirpintiAdim(float dt)
        {
            // Returning early also skips drawing, so nothing is rendered that frame.
            if (kir.Count == 0 || !kirMalz || !kirMesh) return;
            int n = 0;
            float zemin = yerY + 0.35f;
            // Walking backwards lets RemoveAt drop a chip without skipping the next.
            for (int i = kir.Count - 1; i >= 0; i--)
            {
                var k = kir[i];
                k.omur -= dt;
                // Gravity is scaled by 0.55 and drag removes about 1.6 of the speed per second;
                // the sine and cosine wobble differ per chip through i.
                k.v += Physics.gravity * dt * 0.55f;
                k.v *= 1f - dt * 1.6f;
                k.v += new Vector3(Mathf.Sin(k.omur * 9f + i), 0f, Mathf.Cos(k.omur * 7f + i)) * dt * 1.2f;
                k.p += k.v * dt;
                k.r = Quaternion.AngleAxis(k.w.magnitude * dt, k.w.normalized) * k.r;
                // A chip dies at the end of its life or below the floor height.
                if (k.omur <= 0f || k.p.y < zemin) { kir.RemoveAt(i); continue; }
                kir[i] = k;
                // Shrinks over the last third of a second: 0.2 s left gives scale 0.6.
                float olcek = Mathf.Clamp01(k.omur * 3f);
                if (n < kirM.Length) kirM[n++] = Matrix4x4.TRS(k.p, k.r, Vector3.one * olcek);
            }
            if (n == 0) return;
            // Drawn anew every frame with no shadows cast, on the machine's own layer.
            var rp = new RenderParams(kirMalz) { shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off, receiveShadows = true, layer = gameObject.layer };
            Graphics.RenderMeshInstanced(rp, kirMesh, 0, kirM, n);
        }
    }
}
