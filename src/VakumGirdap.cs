/*
 * Draws a purely visual vacuum effect every frame: three translucent funnel meshes laid along a
 * quadratic Bezier curve from the pull target (t = 0) to the point that el.VakumAgzi returns (t =
 * 1), leaf and dust parcalar spiralling along that curve, and desteler that fly from the pile into
 * it. Kur must run first: it loads both shaders, builds the procedural textures and meshes, and
 * copies leaf materials from yigin. If a shader is missing it disables the component. LateUpdate
 * then eases guc and superKaris, sets loop volumes, recomputes the shared curve fields (b0, b1,
 * b2, yanA, yanB, salinim, tabanSimdi), rewrites the funnel vertices, spawns, advances and draws.
 * Egri, Yaricap and Cerceve read those fields, so anything placed on the curve uses this frame's
 * shape.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ogutucu
{
    /// <summary>
    /// Vakum girdabı: oyuncu çekerken elin ağzından hedefe uzanan huni örgüsü, içinde
    /// dönen yaprak parçaları, toz zerreleri ve yığından kopup huniye akan gösteri
    /// desteleri. Hepsi görünümdür; gölgelendiriciler Resources/Efekt altından yüklenir.
    /// </summary>
    [DefaultExecutionOrder(500)]
    public class VakumGirdap : MonoBehaviour
    {
        /// <summary>
        /// Set by Kur and cleared in OnDestroy only while it still points at this instance. It
        /// stays null until Kur runs.
        /// </summary>
        public static VakumGirdap Ornek;

        /// <summary>
        /// Each of the HALKA rings has DILIM + 1 vertices, so the seam vertex at u = 1 repeats u =
        /// 0 with its own UV. One funnel therefore holds (30 + 1) * (40 + 1) = 1271 vertices.
        /// </summary>
        const int HALKA = 30;
        const int DILIM = 40;
        /// <summary>
        /// Number of funnel layers. Every KAT_* table below must have exactly this many entries.
        /// </summary>
        const int KAT = 3;
        /// <summary>
        /// Leaves and dust share the parcalar list, so they count against one cap. When desteler is
        /// full, DesteCek drops the oldest entry and Dogur stops adding.
        /// </summary>
        const int EN_COK_PARCA = 900;
        const int EN_COK_DESTE = 320;

        /// <summary>
        /// Per-layer tables indexed 0..2, from the outer layer (widest, radius scale 1.25) to the
        /// inner layer (0.5). KAT_DOLGU is the base _Dolgu value, which shrinks as superKaris
        /// rises.
        /// </summary>
        static readonly float[] KAT_OLCEK = { 1.25f, 0.9f, 0.5f };
        static readonly float[] KAT_ALFA = { 1.05f, 1.15f, 1.2f };
        static readonly float[] KAT_DOLGU = { 0.42f, 0.3f, 0.18f };
        /// <summary>
        /// Passed to _Akis after every component is multiplied by 1 + 0.9 * superKaris. Inner
        /// layers carry the larger values.
        /// </summary>
        static readonly Vector4[] KAT_AKIS = {
            new Vector4(0.3f, -0.55f, -0.18f, -0.9f),
            new Vector4(0.62f, -1.15f, 0.35f, -1.7f),
            new Vector4(1.25f, -2.1f, 0.8f, -2.9f),
        };
        static readonly Color[] KAT_RENK = {
            new Color(0.86f, 0.94f, 1f),
            new Color(0.93f, 0.97f, 1f),
            new Color(1f, 1f, 1f),
        };

        /// <summary>
        /// With a target, the radius at t = 0 blends from tabanR to superTabanR by superKaris.
        /// Without a target it is 0.22. ucR is the radius at the t = 1 end.
        /// </summary>
        public float tabanR = 2.3f;
        public float superTabanR = 3f;
        public float ucR = 0.05f;
        /// <summary>
        /// x is the spawn rate per second at superKaris 0 and y the rate at 1. Dogur uses it only
        /// while there is a pull target.
        /// </summary>
        [Tooltip("Saniyede yığından kopup huniye giren gösteri destesi (normal, süper); değer sayılmaz, yalnız görüntü")]
        public Vector2 gosteriHiz = new Vector2(65f, 110f);

        OyuncuKontrol oyuncu;
        ElGorunumu el;
        YiginCizici yigin;
        Material tozMalz;
        Mesh tozMesh;
        /// <summary>
        /// guc and superKaris stay in 0..1 through MoveTowards. zaman drives the wobble and ripple
        /// phases.
        /// </summary>
        float guc;
        float superKaris;
        float zaman;
        /// <summary>
        /// Smoothed base radius. A value of 0 or below means it has not been set yet, so the first
        /// active frame jumps straight to the goal.
        /// </summary>
        float tabanSimdi;
        AudioSource vakumSes;
        AudioSource superSes;
        /// <summary>
        /// b0 is the target end and b2 the mouth end of the Bezier curve. yanA and yanB are unit
        /// axes perpendicular to the b0 to b2 line.
        /// </summary>
        Vector3 b0;
        Vector3 b1;
        Vector3 b2;
        Vector3 yanA;
        Vector3 yanB;
        float salinim;
        /// <summary>
        /// Fractional spawn accumulators that turn per-second rates into whole spawns across
        /// frames.
        /// </summary>
        float dogumSayac;
        float tozSayac;
        float gosteriSayac;
        /// <summary>
        /// Scratch buffers created on the first HuniGuncelle call and reused for all three layers
        /// on every frame.
        /// </summary>
        Vector3[] vTmp;
        Vector3[] nTmp;
        Vector2[] uvTmp;
        Color[] cTmp;

        readonly Material[] katMalz = new Material[KAT];
        readonly Mesh[] katMesh = new Mesh[KAT];
        readonly List<Parca> parcalar = new List<Parca>();
        readonly List<Deste> desteler = new List<Deste>();
        /// <summary>
        /// Key is layer * 4 + variant. The lists are cleared each frame but kept, so their capacity
        /// is reused.
        /// </summary>
        readonly Dictionary<int, List<Matrix4x4>> desteM = new Dictionary<int, List<Matrix4x4>>();
        /// <summary>
        /// Maps each pile material to its instancing-enabled copy. Copies are created lazily in Ciz
        /// and then reused.
        /// </summary>
        readonly Dictionary<Material, Material> ornekMalz = new Dictionary<Material, Material>();
        /// <summary>
        /// Five slots indexed by pile layer. A slot stays null when YaprakHazirla could not fill
        /// it, and Dogur then falls back to slot 0.
        /// </summary>
        Mesh[][] yaprakParca = new Mesh[5][];
        Material[][] yaprakMalz = new Material[5][];
        Matrix4x4[] yaprakKalip = new Matrix4x4[5];
        readonly List<Matrix4x4>[] yaprakM = new List<Matrix4x4>[5];
        /// <summary>
        /// Vertex, UV, color and index buffers for the dust quads, rebuilt from scratch every frame
        /// in Ciz.
        /// </summary>
        readonly List<Vector3> tv = new List<Vector3>();
        readonly List<Vector2> tuv = new List<Vector2>();
        readonly List<Color> tc = new List<Color>();
        readonly List<int> ti = new List<int>();

        /// <summary>
        /// One leaf or dust particle. t is progress along the curve, advanced by dt / omur, so omur
        /// is its travel time in seconds. aci and rf give its angle and its fraction of the funnel
        /// radius. r and dr are used only for leaves (toz false), and boy only for dust.
        /// </summary>
        class Parca
        {
            public float t;
            public float omur;
            public float aci;
            public float aciHiz;
            public float rf;
            public float boy;
            public int k;
            public Quaternion r;
            public Quaternion dr;
            public bool toz;
        }

        /// <summary>
        /// One pile piece flying into the funnel. s goes from 0 to 1 over sure seconds. Ciz draws
        /// it as TRS(position, r0, olc * shrink) * kalip, so p0, r0 and olc describe the placement
        /// that kalip is applied under.
        /// </summary>
        class Deste
        {
            public Vector3 p0;
            public Quaternion r0;
            public Quaternion dr;
            public Vector3 olc;
            public Matrix4x4 kalip;
            public int k;
            public int c;
            public float s;
            public float sure;
            public float aci;
            public float rf;
        }

        /// <summary>
        /// Ornek is assigned before the shader check, so it is set even when the component disables
        /// itself.
        /// </summary>
        public void Kur(OyuncuKontrol o, ElGorunumu e, YiginCizici y)
        {
            Ornek = this;
            oyuncu = o;
            el = e;
            yigin = y;
            Shader girdapSh = Resources.Load<Shader>("Efekt/KKGirdap");
            Shader parcacikSh = Resources.Load<Shader>("Efekt/KKParcacik");
            if (!girdapSh || !parcacikSh)
            {
                Debug.LogWarning("KK: girdap gölgelendiricisi yok");
                enabled = false;
                return;
            }
            Texture2D desen = DesenYap();
            for (int k = 0; k < KAT; k++)
            {
                // renderQueue 3000 + k draws layer 0 first and layer 2 last. Dust uses 3004, so it
                // draws after all three funnels.
                katMalz[k] = new Material(girdapSh) { name = "KK_Girdap_" + k, renderQueue = 3000 + k };
                katMalz[k].SetTexture("_MainTex", desen);
                // The innermost layer gets its own _Doku vector. The two outer layers share one.
                katMalz[k].SetVector("_Doku", k == 2 ? new Vector4(1f, 1.4f, 2f, 2.2f) : new Vector4(1f, 1f, 2f, 1.6f));
                // Each layer needs its own mesh because HuniGuncelle writes different radii and
                // alpha per layer.
                katMesh[k] = HuniOrgu();
            }
            tozMalz = new Material(parcacikSh) { name = "KK_Girdap_Toz", renderQueue = 3004 };
            tozMalz.SetTexture("_MainTex", NoktaYap());
            tozMesh = new Mesh { name = "KK_Girdap_Toz" };
            tozMesh.MarkDynamic();
            // The leaf matrix lists are allocated here with capacity 256. Ciz clears and refills
            // them each frame.
            for (int i = 0; i < yaprakM.Length; i++)
                yaprakM[i] = new List<Matrix4x4>(256);
            YaprakHazirla();
        }

        void OnDestroy()
        {
            // The check keeps a newer instance's registration from being wiped when an older one
            // is destroyed.
            if (Ornek == this) Ornek = null;
        }

        // Akış dokusu: kırmızı kanalda ince sarmal şeritler, yeşil kanalda yumuşak lekeler.
        static Texture2D DesenYap()
        {
            // Builds a tiling 256x256 flow texture. The fixed seed 11 makes it identical on every
            // run.
            const int BOY = 256;
            const int SERIT = 18;
            const int LEKE = 7;
            var tex = new Texture2D(BOY, BOY, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Bilinear,
                anisoLevel = 2,
                name = "KK_Girdap_Desen"
            };
            var px = new Color32[BOY * BOY];
            var rnd = new System.Random(11);

            int[] seritU = new int[SERIT];
            int[] seritV = new int[SERIT];
            int[] dalgaU = new int[SERIT];
            int[] dalgaV = new int[SERIT];
            float[] seritFaz = new float[SERIT];
            float[] dalgaFaz = new float[SERIT];
            float[] seritEn = new float[SERIT];
            float[] seritGuc = new float[SERIT];
            for (int i = 0; i < SERIT; i++)
            {
                // Frequencies are integers, so every sine and stripe repeats exactly across u, v
                // in [0, 1). That keeps the Repeat-wrapped texture seamless. seritU falls in 3..10
                // and seritV in 1..3.
                seritU[i] = 3 + rnd.Next(0, 8);
                seritV[i] = 1 + rnd.Next(0, 3);
                dalgaU[i] = 1 + rnd.Next(0, 3);
                dalgaV[i] = 2 + rnd.Next(0, 4);
                seritFaz[i] = (float)rnd.NextDouble();
                dalgaFaz[i] = (float)rnd.NextDouble();
                // Stripe half-width is 0.035..0.105 in units of the stripe period. Strength is
                // 0.45..1.
                seritEn[i] = 0.035f + (float)rnd.NextDouble() * 0.07f;
                seritGuc[i] = 0.45f + (float)rnd.NextDouble() * 0.55f;
            }

            int[] lekeU = new int[LEKE];
            int[] lekeV = new int[LEKE];
            float[] lekeFaz = new float[LEKE];
            for (int i = 0; i < LEKE; i++)
            {
                lekeU[i] = 1 + rnd.Next(0, 4);
                lekeV[i] = 1 + rnd.Next(0, 4);
                lekeFaz[i] = (float)rnd.NextDouble();
            }

            for (int y = 0; y < BOY; y++)
            {
                for (int x = 0; x < BOY; x++)
                {
                    float u = x / (float)BOY;
                    float v = y / (float)BOY;

                    float serit = 0f;
                    for (int i = 0; i < SERIT; i++)
                    {
                        float f = u * seritU[i] + v * seritV[i] + seritFaz[i];
                        // d is the distance from the stripe centre line (fraction 0.5) divided by
                        // width, and g is a Gaussian of it. With width 0.05, a fraction of 0.55
                        // gives d = 1 and g ≈ 0.37. A fraction of 0.6 gives d = 2 and g ≈ 0.018.
                        // Values under 0.01 are skipped.
                        float d = (f - Mathf.Floor(f) - 0.5f) / seritEn[i];
                        float g = Mathf.Exp(-d * d);
                        if (g < 0.01f) continue;
                        // The cubed 0..1 wave makes each stripe fade in and out along its length
                        // instead of running unbroken.
                        float dalga = 0.5f + 0.5f * Mathf.Sin(Mathf.PI * 2f * (u * dalgaU[i] + v * dalgaV[i] + dalgaFaz[i]));
                        serit += seritGuc[i] * g * dalga * dalga * dalga;
                    }

                    float leke = 0f;
                    for (int i = 0; i < LEKE; i++)
                        leke += 0.5f + 0.5f * Mathf.Sin(Mathf.PI * 2f * (u * lekeU[i] + v * lekeV[i] + lekeFaz[i]));
                    // Averages seven 0..1 sines, then offsets and stretches the result. An average
                    // of 0.5 gives (0.5 - 0.32) * 2.4 = 0.432. Averages below 0.32 clamp to 0.
                    leke = Mathf.Clamp01((leke / LEKE - 0.32f) * 2.4f);

                    // Red holds the stripes scaled by 0.85 and clamped, green holds the blobs, and
                    // blue is unused.
                    px[y * BOY + x] = new Color32((byte)(Mathf.Clamp01(serit * 0.85f) * 255f), (byte)(leke * 255f), 0, 255);
                }
            }
            tex.SetPixels32(px);
            // Regenerates mipmaps and marks the texture non-readable, which frees the CPU copy.
            tex.Apply(true, true);
            return tex;
        }

        /// <summary>
        /// Soft round dust sprite. RGB is white and only alpha varies.
        /// </summary>
        static Texture2D NoktaYap()
        {
            const int BOY = 64;
            var tex = new Texture2D(BOY, BOY, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Girdap_Nokta"
            };
            var px = new Color32[BOY * BOY];
            for (int y = 0; y < BOY; y++)
            {
                for (int x = 0; x < BOY; x++)
                {
                    float u = (x + 0.5f) / BOY * 2f - 1f;
                    float v = (y + 0.5f) / BOY * 2f - 1f;
                    float r2 = u * u + v * v;
                    // Pixel centres map to [-1, 1]. Alpha is exp(-3.2 r²) - 0.04, clamped. Near
                    // the centre that is about 0.96 (≈ 245). At r = 1 it is about 0.001, and the
                    // corners (r² = 2) go negative and clamp to 0.
                    px[y * BOY + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(Mathf.Exp(-r2 * 3.2f) - 0.04f) * 255f));
                }
            }
            tex.SetPixels32(px);
            tex.Apply(true, true);
            return tex;
        }

        /// <summary>
        /// Creates a mesh with zero-filled attributes of the final size, so HuniGuncelle can
        /// overwrite them with arrays of the same length against this fixed index buffer.
        /// </summary>
        static Mesh HuniOrgu()
        {
            var mesh = new Mesh { name = "KK_Girdap_Huni" };
            mesh.MarkDynamic();
            int n = (HALKA + 1) * (DILIM + 1);
            mesh.SetVertices(new Vector3[n]);
            mesh.SetNormals(new Vector3[n]);
            mesh.SetUVs(0, new Vector2[n]);
            mesh.SetColors(new Color[n]);
            int[] tri = new int[HALKA * DILIM * 6];
            int idx = 0;
            for (int h = 0; h < HALKA; h++)
            {
                for (int d = 0; d < DILIM; d++)
                {
                    // a is ring h, slice d. b is the next slice, c the same slice on the next
                    // ring, and e the diagonal. For h = 0, d = 0 these are 0, 1, 41 and 42. The
                    // mesh holds 30 * 40 * 2 = 2400 triangles.
                    int a = h * (DILIM + 1) + d;
                    int b = a + 1;
                    int c = a + DILIM + 1;
                    int e = c + 1;
                    tri[idx++] = a;
                    tri[idx++] = c;
                    tri[idx++] = b;
                    tri[idx++] = b;
                    tri[idx++] = c;
                    tri[idx++] = e;
                }
            }
            mesh.SetTriangles(tri, 0);
            return mesh;
        }

        /// <summary>
        /// Copies variant 3 of each of the first five pile layers as leaf sources. A layer missing
        /// its meshes, its materials or a template matrix is skipped.
        /// </summary>
        void YaprakHazirla()
        {
            if (!yigin || yigin.katman == null) return;
            for (int k = 0; k < 5 && k < yigin.katman.Length; k++)
            {
                YiginCizici.Cesit cesit = yigin.katman[k].cesit[3];
                if (cesit == null || cesit.parca == null || cesit.malzeme == null || !yigin.Kalip(k, 3, out Matrix4x4 kalip))
                    continue;

                // Takes only the scale of the template (its column lengths). The template's
                // rotation and offset are dropped.
                float sx = ((Vector3)kalip.GetColumn(0)).magnitude;
                float sy = ((Vector3)kalip.GetColumn(1)).magnitude;
                float sz = ((Vector3)kalip.GetColumn(2)).magnitude;
                // A negative determinant means the template mirrors. Flipping z keeps that
                // mirroring.
                if (kalip.determinant < 0f) sz = -sz;

                Bounds sinir = default;
                bool ilk = true;
                foreach (Mesh m in cesit.parca)
                {
                    if (!m) continue;
                    if (ilk) { sinir = m.bounds; ilk = false; }
                    else sinir.Encapsulate(m.bounds);
                }

                // Scaling after translating by the negative centre of the combined sub-mesh bounds
                // makes each leaf spin about its own centre instead of the mesh origin.
                yaprakKalip[k] = Matrix4x4.Scale(new Vector3(sx, sy, sz)) * Matrix4x4.Translate(-sinir.center);
                yaprakParca[k] = cesit.parca;
                yaprakMalz[k] = new Material[cesit.malzeme.Length];
                for (int i = 0; i < cesit.malzeme.Length; i++)
                {
                    if (cesit.malzeme[i])
                        yaprakMalz[k][i] = new Material(cesit.malzeme[i]) { enableInstancing = true, name = cesit.malzeme[i].name + "_Girdap" };
                }
            }
        }

        /// <summary>
        /// Each tuple is a world matrix, a pile layer and a variant. yigin must already be set,
        /// because it is used without a check.
        /// </summary>
        public void DesteCek(List<(Matrix4x4, int, int)> liste)
        {
            if (liste == null) return;
            foreach (var (dunya, katman, cesit) in liste)
            {
                // At the cap the oldest entry is removed before Kalip is checked, so an entry can
                // be dropped even when the new one is then skipped.
                if (desteler.Count >= EN_COK_DESTE) desteler.RemoveAt(0);
                if (!yigin.Kalip(katman, cesit, out Matrix4x4 kalip)) continue;
                // Multiplying by the inverse template recovers the placement transform. Ciz
                // rebuilds TRS(p0, r0, olc * 1) * kalip at the start, which reproduces dunya as
                // long as m has no shear.
                Matrix4x4 m = dunya * kalip.inverse;
                desteler.Add(new Deste
                {
                    p0 = m.GetColumn(3),
                    r0 = m.rotation,
                    olc = m.lossyScale,
                    kalip = kalip,
                    k = katman,
                    c = cesit,
                    dr = Quaternion.Euler(Random.Range(-500f, 500f), Random.Range(-500f, 500f), Random.Range(-500f, 500f)),
                    sure = (OyunDurumu.SuperVakum ? 0.42f : 0.55f) * Random.Range(0.8f, 1.25f),
                    aci = Random.Range(0f, Mathf.PI * 2f),
                    rf = Random.Range(0.3f, 0.9f)
                });
            }
        }

        /// <summary>
        /// Quadratic Bezier point plus a sideways wobble. The factor sin(πt) * (1 - t) is 0 at both
        /// ends and peaks near t ≈ 0.35 at about 0.58 * salinim, so both the target and the mouth
        /// stay fixed.
        /// </summary>
        Vector3 Egri(float t)
        {
            float a = 1f - t;
            Vector3 p = a * a * b0 + 2f * a * t * b1 + t * t * b2;
            float s = Mathf.Sin(t * Mathf.PI) * (1f - t) * salinim;
            return p + yanA * (Mathf.Sin(zaman * 2.3f + t * 5.1f) * s) + yanB * (Mathf.Cos(zaman * 1.7f + t * 4.3f) * s);
        }

        float Yaricap(float t)
        {
            // Tapers from tabanSimdi to ucR with exponent 1.6 and adds up to 30% bulge that fades
            // out by t = 0.16. For tabanSimdi 2.3 and ucR 0.05: t = 0 gives 2.99, t = 0.5 gives
            // about 0.79, and t = 1 gives 0.05.
            return (ucR + (tabanSimdi - ucR) * Mathf.Pow(1f - t, 1.6f)) * (1f + 0.3f * (1f - Mathf.SmoothStep(0f, 1f, t / 0.16f)));
        }

        /// <summary>
        /// Builds a frame at t: the curve point, plus N and B spanning the plane across the
        /// tangent. Every call evaluates Egri three times.
        /// </summary>
        void Cerceve(float t, out Vector3 p, out Vector3 N, out Vector3 B)
        {
            p = Egri(t);
            // Central difference of ±0.015 in t, clamped at the ends. If it collapses (all control
            // points equal), the straight b0 to b2 direction is used instead.
            Vector3 yon = Egri(Mathf.Min(1f, t + 0.015f)) - Egri(Mathf.Max(0f, t - 0.015f));
            yon = yon.sqrMagnitude > 1e-8f ? yon.normalized : (b2 - b0).normalized;
            // Projects the fixed yanA off the tangent. Because yanA is the same for the whole
            // curve, N does not twist from ring to ring. yanB is the fallback when yanA runs along
            // the tangent.
            N = yanA - Vector3.Dot(yanA, yon) * yon;
            N = N.sqrMagnitude > 1e-8f ? N.normalized : yanB;
            B = Vector3.Cross(yon, N);
        }

        void LateUpdate()
        {
            if (!oyuncu || !yigin) return;
            float dt = Time.deltaTime;
            zaman += dt;
            Vector3 agzMerkez = default, agzBak = default;
            bool elVar = el && el.VakumAgzi(out agzMerkez, out agzBak);
            bool cekiyor = oyuncu.Cekiyor && elVar;
            // Power rises at 5 per second (0 to 1 in 0.2 s) and falls at 3.5 per second (about
            // 0.29 s). superKaris moves at 1.5 per second. Parcalar and desteler keep advancing
            // after power drops, so they can finish or be culled.
            guc = Mathf.MoveTowards(guc, cekiyor ? 1f : 0f, dt * (cekiyor ? 5f : 3.5f));
            superKaris = Mathf.MoveTowards(superKaris, OyunDurumu.SuperVakum ? 1f : 0f, dt * 1.5f);

            // The loops are requested once Ses.Ornek exists. Until then the check repeats every
            // frame.
            if (!vakumSes && Ses.Ornek)
            {
                vakumSes = Ses.Dongu("vakum_dongu", null, 3f, 40f);
                superSes = Ses.Dongu("super_dongu", null, 3f, 40f);
            }
            if (vakumSes)
            {
                // At full power and full super the volume is 0.55 * 0.54 ≈ 0.30 times the SesAyar
                // setting. Pitch spans 0.82 to 1.16.
                vakumSes.volume = guc * (1f - 0.45f * superKaris) * 0.54f * SesAyar.Dongu("vakum_dongu");
                vakumSes.pitch = 0.82f + 0.22f * guc + 0.12f * superKaris;
            }
            if (superSes)
                superSes.volume = guc * superKaris * 0.53f * SesAyar.Dongu("super_dongu");

            if (elVar && guc > 0.001f)
            {
                bool hedefVar = oyuncu.CekimHedefVar;
                // Without a target the funnel aims at a point 1.1 units in front of the mouth
                // along agzBak.
                Vector3 hedef = hedefVar ? oyuncu.CekimHedef : agzMerkez + agzBak * 1.1f;
                float taban = hedefVar ? Mathf.Lerp(tabanR, superTabanR, superKaris) : 0.22f;
                // Exponential smoothing at rate 6 per second, independent of frame rate. At dt =
                // 1/60 it closes about 9.5% of the gap each frame.
                tabanSimdi = tabanSimdi <= 0f ? taban : Mathf.Lerp(tabanSimdi, taban, 1f - Mathf.Exp(-dt * 6f));
                float mesafe = Vector3.Distance(hedef, agzMerkez);
                b0 = hedef;
                b2 = agzMerkez;
                // b1 sits 30% of the way from the mouth to the target, pushed along agzBak by 12%
                // of the distance, which bends the curve near the mouth.
                b1 = Vector3.Lerp(agzMerkez, hedef, 0.3f) + agzBak * (mesafe * 0.12f);
                Vector3 eksen = (b2 - b0).sqrMagnitude > 1e-6f ? (b2 - b0).normalized : Vector3.up;
                Transform kam = oyuncu.kamera ? oyuncu.kamera.transform : null;
                Vector3 sag = kam ? kam.right : Vector3.right;
                // World up serves as the reference unless the axis is within about 26° of vertical
                // (|dot| ≥ 0.9). In that case camera right is used, so the cross product never
                // collapses. eksen and yanA are perpendicular unit vectors, so yanB is also unit
                // length.
                yanA = Vector3.Cross(eksen, Mathf.Abs(Vector3.Dot(eksen, Vector3.up)) < 0.9f ? Vector3.up : sag).normalized;
                yanB = Vector3.Cross(eksen, yanA);
                // Wobble grows by 0.06 per unit of distance, is capped at 0.35 (reached at about
                // 5.8 units), and is scaled up to ×1.6 by super.
                salinim = Mathf.Min(0.35f, mesafe * 0.06f) * (1f + 0.6f * superKaris);
                for (int k = 0; k < KAT; k++)
                    HuniGuncelle(k);
                // Spawning needs an active pull. The funnel shape keeps updating while guc fades
                // out.
                if (cekiyor)
                    Dogur(dt, hedefVar);
            }
            ParcaIlerle(dt);
            DesteIlerle(dt);
            Ciz();
        }

        void HuniGuncelle(int kat)
        {
            Mesh mesh = katMesh[kat];
            int n = (HALKA + 1) * (DILIM + 1);
            if (vTmp == null)
            {
                vTmp = new Vector3[n];
                nTmp = new Vector3[n];
                uvTmp = new Vector2[n];
                cTmp = new Color[n];
            }
            // Super widens each layer by 5%, and the outer layer by 7.5%.
            float olcek = KAT_OLCEK[kat] * (1f + 0.05f * superKaris * (kat == 0 ? 1.5f : 1f));
            Vector3? kamPos = oyuncu.kamera ? oyuncu.kamera.transform.position : (Vector3?)null;
            float alfa = KAT_ALFA[kat] * guc * (1f - 0.42f * superKaris);
            int v = 0;
            for (int h = 0; h <= HALKA; h++)
            {
                float t = h / (float)HALKA;
                Cerceve(t, out Vector3 p, out Vector3 N, out Vector3 B);
                float r = Yaricap(t) * olcek;
                // Alpha fades in over the first 6% of t and out over the last 7%. Near the camera
                // it is 0 within 0.45 units and full beyond 1.55.
                float a = alfa * Mathf.SmoothStep(0f, 1f, t / 0.06f) * Mathf.SmoothStep(0f, 1f, (1f - t) / 0.07f);
                if (kamPos.HasValue)
                    a *= Mathf.SmoothStep(0f, 1f, (Vector3.Distance(kamPos.Value, p) - 0.45f) / 1.1f);
                for (int d = 0; d <= DILIM; d++)
                {
                    float u = d / (float)DILIM;
                    float aci = u * Mathf.PI * 2f;
                    Vector3 yon = N * Mathf.Cos(aci) + B * Mathf.Sin(aci);
                    // A ±7% three-lobed ripple around each ring. Its phase moves faster on inner
                    // layers (6, 8 and 10 rad/s).
                    float rr = r * (1f + 0.07f * Mathf.Sin(aci * 3f + zaman * (6f + kat * 2f) + t * 9f));
                    vTmp[v] = p + yon * rr;
                    nTmp[v] = yon;
                    // v = 2t, so the flow texture repeats twice along the funnel.
                    uvTmp[v] = new Vector2(u, t * 2f);
                    cTmp[v] = new Color(1f, 1f, 1f, a);
                    v++;
                }
            }
            mesh.SetVertices(vTmp);
            mesh.SetNormals(nTmp);
            mesh.SetUVs(0, uvTmp);
            mesh.SetColors(cTmp);
            mesh.RecalculateBounds();

            Material m = katMalz[kat];
            float hiz = 1f + 0.9f * superKaris;
            Vector4 akis = KAT_AKIS[kat];
            m.SetVector("_Akis", new Vector4(akis.x * hiz, akis.y * hiz, akis.z * hiz, akis.w * hiz));
            Color renk = KAT_RENK[kat];
            // Material alpha is fixed at 1, so all fading comes from the vertex colors.
            m.SetColor("_Renk", new Color(renk.r, renk.g, renk.b, 1f));
            m.SetFloat("_Kenar", kat == 2 ? 1.1f : 1.6f);
            m.SetFloat("_Parlak", 1f + 0.15f * superKaris);
            m.SetFloat("_Dolgu", KAT_DOLGU[kat] * (1f - 0.45f * superKaris));
        }

        void Dogur(float dt, bool hedefVar)
        {
            // Leaves spawn only with a target, at 60 to 150 per second. Dust spawns at 8 (no
            // target) or 20 (target) per second, rising to 100 with super.
            float parcaHiz = hedefVar ? Mathf.Lerp(60f, 150f, superKaris) : 0f;
            float tozHiz = Mathf.Lerp(hedefVar ? 20f : 8f, 100f, superKaris);
            dogumSayac += parcaHiz * dt;
            tozSayac += tozHiz * dt;
            // The leaf slot follows the pile layer at the target's height. In 25% of cases it
            // shifts by -1, 0 or +1 (the int Range excludes 2) and is then clamped to 0..4.
            int katman = yigin.KatmanAt(b0.y);

            while (dogumSayac >= 1f && parcalar.Count < EN_COK_PARCA)
            {
                dogumSayac -= 1f;
                int k = Mathf.Clamp(katman + (Random.value < 0.25f ? Random.Range(-1, 2) : 0), 0, 4);
                if (yaprakParca[k] == null) k = 0;
                // Stops leaf spawning for this frame when neither the chosen slot nor slot 0 has
                // meshes.
                if (yaprakParca[k] == null) break;
                parcalar.Add(new Parca
                {
                    t = Random.Range(0f, 0.06f),
                    omur = Random.Range(0.75f, 1.15f) * Mathf.Lerp(1f, 0.7f, superKaris),
                    aci = Random.Range(0f, Mathf.PI * 2f),
                    aciHiz = Random.Range(5f, 8f) * (1f + superKaris),
                    rf = Random.Range(0.45f, 1.05f),
                    k = k,
                    r = Random.rotation,
                    dr = Quaternion.Euler(Random.Range(-700f, 700f), Random.Range(-700f, 700f), Random.Range(-700f, 700f))
                });
            }

            while (tozSayac >= 1f && parcalar.Count < EN_COK_PARCA)
            {
                tozSayac -= 1f;
                parcalar.Add(new Parca
                {
                    t = Random.Range(0f, 0.25f),
                    omur = Random.Range(0.45f, 0.85f),
                    aci = Random.Range(0f, Mathf.PI * 2f),
                    aciHiz = Random.Range(6f, 10f) * (1f + superKaris),
                    rf = Random.Range(0.3f, 1.25f),
                    toz = true,
                    boy = Random.Range(0.035f, 0.09f) * (1f + 0.4f * superKaris)
                });
            }

            // Leftovers above 1 remain only when the cap stopped a loop. Clearing them prevents a
            // burst once space frees up.
            if (dogumSayac > 1f) dogumSayac = 0f;
            if (tozSayac > 1f) tozSayac = 0f;
            if (!hedefVar) return;

            gosteriSayac += Mathf.Lerp(gosteriHiz.x, gosteriHiz.y, superKaris) * dt;
            while (gosteriSayac >= 1f)
            {
                gosteriSayac -= 1f;
                if (desteler.Count >= EN_COK_DESTE) break;
                float aci = Random.Range(0f, Mathf.PI * 2f);
                // The square root of a uniform value gives an even spread over the disk's area.
                // The lower bound 0.05 keeps points out of the inner ≈ 22% of the radius. The disk
                // is 1.1 times the current base radius.
                float yaricap = tabanSimdi * Mathf.Sqrt(Random.Range(0.05f, 1f)) * 1.1f;
                Vector3 nokta = b0 + yanA * (Mathf.Cos(aci) * yaricap) + yanB * (Mathf.Sin(aci) * yaricap);
                float yuzey = yigin.Yuzey(nokta);
                // Rejects points where the pile is at the floor or more than 1.6 units above or
                // below the target. A rejected point still uses up one count.
                if (yuzey <= yigin.tabanY + 0.01f || Mathf.Abs(yuzey - b0.y) > 1.6f) continue;
                nokta.y = yuzey + 0.02f;
                int k = Mathf.Clamp(yigin.KatmanAt(yuzey), 0, 4);
                // Variant 0 is chosen 85% of the time, otherwise variant 1.
                int c = Random.value < 0.85f ? 0 : 1;
                if (!yigin.Kalip(k, c, out Matrix4x4 kalip)) continue;
                desteler.Add(new Deste
                {
                    p0 = nokta,
                    r0 = Quaternion.Euler(Random.Range(-35f, 35f), Random.Range(0f, 360f), Random.Range(-35f, 35f)),
                    olc = Vector3.one,
                    kalip = kalip,
                    k = k,
                    c = c,
                    dr = Quaternion.Euler(Random.Range(-500f, 500f), Random.Range(-500f, 500f), Random.Range(-500f, 500f)),
                    sure = (OyunDurumu.SuperVakum ? 0.5f : 0.7f) * Random.Range(0.8f, 1.3f),
                    aci = Random.Range(0f, Mathf.PI * 2f),
                    rf = Random.Range(0.35f, 1f)
                });
            }
            if (gosteriSayac > 1f) gosteriSayac = 0f;
        }

        void ParcaIlerle(float dt)
        {
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = parcalar.Count - 1; i >= 0; i--)
            {
                Parca p = parcalar[i];
                p.t += dt / p.omur;
                // When power is gone, particles still in the first 30% vanish at once. Later ones
                // finish their run into the mouth.
                if (p.t >= 1f || (guc <= 0.001f && p.t < 0.3f))
                {
                    parcalar.RemoveAt(i);
                    continue;
                }
                // Angular speed scales by 1 + 4t², so it is five times faster at the mouth than at
                // the target.
                p.aci += p.aciHiz * (1f + 4f * p.t * p.t) * dt;
                if (!p.toz)
                    p.r = Quaternion.Normalize(Quaternion.Slerp(Quaternion.identity, p.dr, dt) * p.r);
            }
        }

        void DesteIlerle(float dt)
        {
            for (int i = desteler.Count - 1; i >= 0; i--)
            {
                Deste d = desteler[i];
                d.s += dt / d.sure;
                // Unlike parcalar, every deste is removed as soon as power reaches zero.
                if (d.s >= 1f || guc <= 0.001f)
                {
                    desteler.RemoveAt(i);
                    continue;
                }
                // Spin rises from 7 to 21 rad/s over the deste's life.
                d.aci += (7f + 14f * d.s) * dt;
                d.r0 = Quaternion.Normalize(Quaternion.Slerp(Quaternion.identity, d.dr, dt) * d.r0);
            }
        }

        void Ciz()
        {
            Camera kam = oyuncu.kamera;
            // Funnels draw only while there is power. Leftover particles and desteler still draw
            // below.
            if (guc > 0.001f)
            {
                for (int k = 0; k < KAT; k++)
                {
                    var rp = new RenderParams(katMalz[k])
                    {
                        shadowCastingMode = ShadowCastingMode.Off,
                        receiveShadows = false,
                        layer = 0
                    };
                    Graphics.RenderMesh(rp, katMesh[k], 0, Matrix4x4.identity);
                }
            }

            for (int k = 0; k < yaprakM.Length; k++)
                yaprakM[k].Clear();
            tv.Clear();
            tuv.Clear();
            tc.Clear();
            ti.Clear();
            Vector3 sag = kam ? kam.transform.right : Vector3.right;
            Vector3 yukari = kam ? kam.transform.up : Vector3.up;

            foreach (Parca p in parcalar)
            {
                Cerceve(p.t, out Vector3 merkez, out Vector3 N, out Vector3 B);
                float r = Yaricap(p.t) * p.rf;
                // Places the particle on a ring of radius Yaricap(t) * rf around the curve point
                // at angle aci.
                Vector3 konum = merkez + (N * Mathf.Cos(p.aci) + B * Mathf.Sin(p.aci)) * r;
                float giris = Mathf.Clamp01(p.t / 0.12f);
                float cikis = Mathf.Clamp01((1f - p.t) / 0.18f);
                if (!p.toz)
                {
                    // A leaf starts at 0.6 scale and grows to full size by t = 0.12, then shrinks
                    // toward 0.25 over the last 18%. At t = 0.95, cikis ≈ 0.28 and the scale ≈
                    // 0.46.
                    float olcek = Mathf.Lerp(0.25f, 1f, cikis) * Mathf.Lerp(0.6f, 1f, giris);
                    // The centred leaf scale from yaprakKalip is applied first, then the spin and
                    // the position.
                    yaprakM[p.k].Add(Matrix4x4.TRS(konum, p.r, Vector3.one * olcek) * yaprakKalip[p.k]);
                }
                else
                {
                    // Flooring guc at 0.2 keeps dust visible while power fades. Dust closer than
                    // 0.6 units to the camera is hidden, and full alpha is reached at 2.0.
                    float alfa = 0.3f * giris * cikis * Mathf.Max(guc, 0.2f);
                    if (kam)
                        alfa *= Mathf.SmoothStep(0f, 1f, (Vector3.Distance(kam.transform.position, konum) - 0.6f) / 1.4f);
                    float boy = p.boy * (0.6f + 0.6f * cikis);
                    int i0 = tv.Count;
                    // A quad built from camera right and up, so it always faces the camera. Two
                    // triangles share the corners i0 and i0 + 2.
                    tv.Add(konum + (-sag - yukari) * boy);
                    tv.Add(konum + (sag - yukari) * boy);
                    tv.Add(konum + (sag + yukari) * boy);
                    tv.Add(konum + (-sag + yukari) * boy);
                    tuv.Add(new Vector2(0f, 0f));
                    tuv.Add(new Vector2(1f, 0f));
                    tuv.Add(new Vector2(1f, 1f));
                    tuv.Add(new Vector2(0f, 1f));
                    Color renk = new Color(0.97f, 0.98f, 1f, alfa);
                    tc.Add(renk);
                    tc.Add(renk);
                    tc.Add(renk);
                    tc.Add(renk);
                    ti.Add(i0);
                    ti.Add(i0 + 1);
                    ti.Add(i0 + 2);
                    ti.Add(i0);
                    ti.Add(i0 + 2);
                    ti.Add(i0 + 3);
                }
            }

            for (int k = 0; k < yaprakM.Length; k++)
            {
                if (yaprakM[k].Count == 0 || yaprakParca[k] == null) continue;
                // One instanced draw per sub-mesh and material pair. Pairs with a missing mesh or
                // material are skipped.
                for (int i = 0; i < yaprakParca[k].Length && i < yaprakMalz[k].Length; i++)
                {
                    if (!yaprakParca[k][i] || !yaprakMalz[k][i]) continue;
                    var rp = new RenderParams(yaprakMalz[k][i])
                    {
                        shadowCastingMode = ShadowCastingMode.Off,
                        receiveShadows = true
                    };
                    Graphics.RenderMeshInstanced(rp, yaprakParca[k][i], 0, yaprakM[k]);
                }
            }

            // The dust mesh is rebuilt only when it has quads. With none, nothing is drawn.
            if (tv.Count > 0)
            {
                tozMesh.Clear();
                tozMesh.SetVertices(tv);
                tozMesh.SetUVs(0, tuv);
                tozMesh.SetColors(tc);
                tozMesh.SetTriangles(ti, 0);
                tozMesh.RecalculateBounds();
                var rp = new RenderParams(tozMalz)
                {
                    shadowCastingMode = ShadowCastingMode.Off,
                    receiveShadows = false
                };
                Graphics.RenderMesh(rp, tozMesh, 0, Matrix4x4.identity);
            }

            // Only the lists are cleared. Keys from earlier frames stay and are skipped when
            // empty.
            foreach (List<Matrix4x4> liste in desteM.Values)
                liste.Clear();

            foreach (Deste deste in desteler)
            {
                YiginCizici.Cesit cesit = yigin.katman != null && deste.k < yigin.katman.Length ? yigin.katman[deste.k].cesit[deste.c] : null;
                if (cesit == null || cesit.parca == null || cesit.malzeme == null) continue;
                float s = deste.s;
                // Smoothstep of s. The deste rides the curve from t = 0.15 to the mouth and makes
                // 1.6 extra turns along the way.
                float yumusak = s * s * (3f - 2f * s);
                float t = Mathf.Lerp(0.15f, 1f, yumusak);
                Cerceve(t, out Vector3 merkez, out Vector3 N, out Vector3 B);
                float aci = deste.aci + yumusak * Mathf.PI * 2f * 1.6f;
                Vector3 hedef = merkez + (N * Mathf.Cos(aci) + B * Mathf.Sin(aci)) * (Yaricap(t) * deste.rf);
                // Moves from its start point to its moving spot in the funnel over the first 1/2.2
                // ≈ 45% of its life, then follows the funnel. At s = 0.5 it is already on the
                // funnel and scaled to 1 - 0.68 * 0.25 = 0.83.
                Vector3 konum = Vector3.Lerp(deste.p0, hedef, Mathf.Clamp01(s * 2.2f));
                float olcek = Mathf.Lerp(1f, 0.32f, yumusak * yumusak);
                Matrix4x4 m = Matrix4x4.TRS(konum, deste.r0, deste.olc * olcek) * deste.kalip;
                int anahtar = deste.k * 4 + deste.c;
                if (!desteM.TryGetValue(anahtar, out List<Matrix4x4> matrisler))
                    desteM[anahtar] = matrisler = new List<Matrix4x4>(64);
                matrisler.Add(m);
            }

            foreach (KeyValuePair<int, List<Matrix4x4>> kv in desteM)
            {
                if (kv.Value.Count == 0) continue;
                YiginCizici.Cesit cesit = yigin.katman[kv.Key / 4].cesit[kv.Key % 4];
                for (int i = 0; i < cesit.parca.Length && i < cesit.malzeme.Length; i++)
                {
                    if (!cesit.parca[i] || !cesit.malzeme[i]) continue;
                    // Creates each instancing copy once per source material and reuses it on later
                    // frames.
                    if (!ornekMalz.TryGetValue(cesit.malzeme[i], out Material malz))
                    {
                        malz = new Material(cesit.malzeme[i]) { enableInstancing = true, name = cesit.malzeme[i].name + "_GirdapDeste" };
                        ornekMalz[cesit.malzeme[i]] = malz;
                    }
                    var rp = new RenderParams(malz)
                    {
                        shadowCastingMode = ShadowCastingMode.Off,
                        receiveShadows = true
                    };
                    Graphics.RenderMeshInstanced(rp, cesit.parca[i], 0, kv.Value);
                }
            }
        }

        /// <summary>
        /// One-line summary of power, super blend, particle and deste counts and the current base
        /// radius.
        /// </summary>
        public string Durum
        {
            get
            {
                return string.Format("güç {0:0.00}, süper {1:0.00}, parça {2}, deste {3}, taban {4:0.00} m",
                    guc, superKaris, parcalar.Count, desteler.Count, tabanSimdi);
            }
        }
    }
}
