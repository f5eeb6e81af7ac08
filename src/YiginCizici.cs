/*
 * Keeps a height grid of a money pile in step with the ratio of OyunDurumu.Kalan to
 * OyunDurumu.Baslangic, and draws stacks scattered over it with GPU instancing. Hazirla scans the
 * fill object's mesh into a full profile P, or builds a mound when it can't. It sorts P with
 * prefix sums so that a cut height for any volume fraction can be found by bisection, and it swaps
 * the fill's mesh and collider for a grid mesh. Every public entry calls Izle first: Izle
 * retargets when the game state changed and advances the rise once per frame, rebuilding H and
 * flagging the mesh and stack refits. Kaz carves bowls into D and removes stacks nearby. Stacks
 * live in 1 m buckets, and LateUpdate regroups them by layer and variety for drawing. Until
 * Hazirla has run, Hazir is false and most calls return early or give defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ogutucu
{
    /// <summary>
    /// Çukurdaki para yığını: OyunDurumu.Kalan'ı izleyen bir dolgu yüzeyi (yükseklik ızgarası +
    /// kazı çukurları) ve üstüne serpilmiş, örneklemeyle çizilen desteler.
    /// Sahnenin doldurduğu alanlar:
    ///  - katman: 5 katman (0 en alt, 1'lik … 100'lük), her biri 4 çeşit (cesit[0..2] deste,
    ///    cesit[3] tek banknot). Cesit: parca[i] ile malzeme[i] eş sıralı çizilir; kalip, mesh
    ///    uzayını orijinde yatan bir desteye çeviren matris (boşsa birim).
    ///  - desteBoy: kalıba eklenen ölçek (El görünümü buna böler), golge: destelerin gölgesi.
    ///  - yuzeyDeste: yüzeye serpilen deste sayısı.
    /// Dolgu ("Yigin_Dolgu_K0", Hazirla'ya gelen temiz) dolu yığının kendisidir: en alt noktası
    /// çukur tabanı, üst yüzü dolu yığının tepesi (kutu ya da tümsek mesh). Mesh'i ve çarpıştırıcısı
    /// yerine yüzeyi izleyen bir ızgara mesh konur.
    /// Seviye = Kalan / Baslangic: tepeden kesilir (katmanlar KatmanToplam paylarıyla tutarlı);
    /// Baslangic'ın üstü yığını en çok %50 yükseltir.
    /// </summary>
    public class YiginCizici : MonoBehaviour
    {
        /// <summary>
        /// Parts and materials are paired by index, so a part with no material at the same index is
        /// never drawn. Kalip treats a matrix with a near-zero determinant as identity.
        /// </summary>
        [Serializable]
        public class Cesit
        {
            public Mesh[] parca = new Mesh[0];
            public Material[] malzeme = new Material[0];
            [Tooltip("Mesh uzayından orijindeki desteye (ölçek, merkez, yatış)")]
            public Matrix4x4 kalip = Matrix4x4.identity;
        }

        [Serializable]
        public class Katman
        {
            /// <summary>
            /// Serp only picks varieties 0..2, so variety 3 appears only when a caller passes it to
            /// Birak. Draw ids are layer*4 + variety, so entries past index 3 are never drawn.
            /// </summary>
            public Cesit[] cesit = { new Cesit(), new Cesit(), new Cesit(), new Cesit() };
        }

        [Tooltip("5 katman × 4 çeşit; katman 0 en altta")]
        public Katman[] katman = { new Katman(), new Katman(), new Katman(), new Katman(), new Katman() };
        [Tooltip("Deste boyu (kalıba ölçek olarak eklenir)")]
        public float desteBoy = 1f;
        [Tooltip("Destelerin gölge düşürmesi")]
        public bool golge = true;
        [Tooltip("Yüzeye serpilen deste sayısı")]
        public int yuzeyDeste = 3000;

        /// <summary>
        /// deste is the number of stacks removed, deger the dug volume in litres (at least 1 when
        /// anything was dug), and katman the layer at half the dig depth below the surface.
        /// </summary>
        public struct KazSonuc { public int deste; public long deger; public int katman; }

        // Hazirla doldurur
        [NonSerialized] public MeshCollider zemin;
        /// <summary>
        /// World Y of the pit floor. P, D and bant are all heights measured from here.
        /// </summary>
        [NonSerialized] public float tabanY;
        /// <summary>
        /// Spans from the floor up to the higher of the fill top and the tallest surface possible
        /// (pEnCok × (1 + FAZLA)), plus 5 cm.
        /// </summary>
        public Bounds Alan { get; private set; }
        public bool Hazir { get; private set; }
        public int Toplam => toplam;
        /// <summary>Son Kaz'ın aldığı desteler: (çizim matrisi, katman, çeşit).</summary>
        public readonly List<(Matrix4x4, int, int)> SonAlinan = new List<(Matrix4x4, int, int)>();
        /// <summary>
        /// Reading this advances the state through Izle. It is true only while the level is below
        /// the target and the rise delay has passed.
        /// </summary>
        public bool DolguYukseliyor { get { Izle(); return seviye < hedef - 1e-5f && Time.time >= yukselBasla; } }

        /// <summary>
        /// Hazirla divides the longer side of the fill by this to get the cell size.
        /// </summary>
        const int IZGARA = 96;            // uzun kenardaki hücre sayısı
        const float KOVA = 1f;            // deste arama ızgarası (m)
        const float FAZLA = 0.5f;         // Kalan > Baslangic iken en çok %50 daha yüksek
        const float YUKSELIS = 2.5f;      // dolgunun yükselme süresi (sn)
        const float YENILE_BEKLE = 0.4f;
        const float ARALIK = 0.1f;        // mesh / deste oturtma sıklığı

        /// <summary>
        /// m is the full draw matrix, and its translation column doubles as the stack's position. k
        /// and c are layer and variety stored as bytes. ofs is the height above the surface that
        /// Oturt keeps the stack at.
        /// </summary>
        struct Deste { public Matrix4x4 m; public byte k, c; public float ofs; }

        // yükseklik ızgarası: düğüm başına dolu profil (P), kazı derinliği (D), güncel yüzey (H)
        int nx, nz; float hucre, x0, z0;
        /// <summary>
        /// Row-major, with i = iz*nx + ix. H = tabanY + max(0, min(P·olcek, kes) − max(0, D)).
        /// </summary>
        float[] P, D, H;
        /// <summary>
        /// onToplam[i] is the sum of the i smallest profile values, so Hacim needs only a binary
        /// search. pEnCok is the tallest profile node.
        /// </summary>
        float[] sirali; double[] onToplam; float pEnCok;
        /// <summary>
        /// bant[k] is the cut height whose volume below it equals the combined share of layers
        /// 0..k.
        /// </summary>
        readonly float[] bant = new float[4];   // katman sınırları (tabandan yükseklik)
        // seviye: Kalan / Baslangic; hedef: varılacak seviye
        float seviye, hedef, yukselHiz, yukselBasla, kes, olcek = 1f;
        /// <summary>
        /// -1 never matches the game state, so the next Izle retargets.
        /// </summary>
        long sonKalan = -1, sonBaslangic = -1;
        /// <summary>
        /// Izle flushes meshKirli and oturtKirli at most every ARALIK seconds. cizimKirli makes
        /// LateUpdate rebuild the draw lists. serpBekle holds Serp back until the rise is done.
        /// </summary>
        bool serpBekle, meshKirli, oturtKirli, cizimKirli = true;
        /// <summary>
        /// Izle is called from every public method, and sonKare limits it to advancing once per
        /// frame.
        /// </summary>
        int sonKare = -1; float sonZaman, sonMesh, sonOturt;
        // desteler
        int bnx, bnz, toplam;
        /// <summary>
        /// Buckets of KOVA-sized squares, indexed bz*bnx + bx. Positions outside the area are
        /// clamped into edge buckets.
        /// </summary>
        List<Deste>[] kova;
        /// <summary>
        /// Reused scratch entries of (squared distance, bucket, index in bucket) for Sec.
        /// </summary>
        readonly List<(float, int, int)> aday = new List<(float, int, int)>();
        /// <summary>
        /// One matrix list per draw id (layer*4 + variety), rebuilt from the buckets when
        /// cizimKirli is set.
        /// </summary>
        List<Matrix4x4>[] cizim;
        /// <summary>
        /// Maps each source material to its instancing-enabled copy.
        /// </summary>
        readonly Dictionary<Material, Material> ornekMalz = new Dictionary<Material, Material>();
        // dolgu mesh'i
        Mesh dolgu; Vector3[] kose; Transform dolguT;

        // ------------------------------------------------------------------ kurulum

        public void Hazirla(GameObject temiz)
        {
            // With no object, dolguT stays null and a default 16 × 3 × 16 box above this object's
            // position is used.
            MeshFilter mf = temiz ? temiz.GetComponent<MeshFilter>() : null;
            Mesh kaynak = mf ? mf.sharedMesh : null;
            dolguT = temiz ? temiz.transform : null;
            Bounds b;
            // Transforming all eight corners of the local box covers the object's rotation and
            // scale.
            if (kaynak) b = DunyaSinir(kaynak.bounds, dolguT.localToWorldMatrix);
            else if (temiz && temiz.GetComponent<Renderer>()) b = temiz.GetComponent<Renderer>().bounds;
            else b = new Bounds(transform.position + Vector3.up * 1.5f, new Vector3(16f, 3f, 16f));
            // The lowest point of the fill is taken as the floor.
            tabanY = b.min.y;

            // The longer side gets about 96 cells, with cells never under 0.1 m. Nodes are one
            // more than cells so that both edges have nodes. For example, a 16 m × 8 m area gives
            // cells of about 0.167 m and about 97 × 49 nodes.
            hucre = Mathf.Max(0.1f, Mathf.Max(b.size.x, b.size.z) / IZGARA);
            nx = Mathf.Max(2, Mathf.CeilToInt(b.size.x / hucre) + 1); nz = Mathf.Max(2, Mathf.CeilToInt(b.size.z / hucre) + 1);
            x0 = b.min.x; z0 = b.min.z;
            int n = nx * nz;
            P = new float[n]; D = new float[n]; H = new float[n];
            // The triangle scan needs CPU-readable vertices. Otherwise a mound is built at the box
            // height, or 3 m when the box is flat.
            if (kaynak && kaynak.isReadable) Tarama(kaynak, dolguT.localToWorldMatrix);
            else Tumsek(b.size.y > 0.05f ? b.size.y : 3f);
            pEnCok = 0f;
            foreach (float p in P) pEnCok = Mathf.Max(pEnCok, p);
            // A profile under 5 cm high is treated as the top face of the pile. The floor moves
            // down 3 m, covered nodes gain 3 m, and uncovered nodes (still -1) become 0.
            if (pEnCok < 0.05f)
            {
                // düz bir plaka: tepesi o, taban 3 m aşağıda
                tabanY -= 3f;
                for (int i = 0; i < n; i++) P[i] = P[i] < 0f ? 0f : P[i] + 3f;
                pEnCok += 3f;
            }
            // Nodes no triangle reached count as empty ground.
            for (int i = 0; i < n; i++) if (P[i] < 0f) P[i] = 0f;
            sirali = (float[])P.Clone(); Array.Sort(sirali);
            onToplam = new double[n + 1];
            // onToplam has one more slot than nodes, so onToplam[n] is the total volume.
            for (int i = 0; i < n; i++) onToplam[i + 1] = onToplam[i] + sirali[i];
            // katman bantları hacmin KatmanToplam payını tutar
            long[] kt = OyunDurumu.KatmanToplam; double top = 0, birik = 0;
            foreach (long v in kt) top += v;
            // Each boundary is the cut height for the running share. For example, five layer
            // totals of 10, 20, 30, 20 and 20 give fractions 0.1, 0.3, 0.6 and 0.8, so the top
            // layer holds the last fifth of the volume.
            for (int k = 0; k < bant.Length; k++)
            {
                // If KatmanToplam has fewer entries than bant, the missing ones add zero.
                birik += k < kt.Length ? kt[k] : 0;
                bant[k] = KesYukseklik((float)(birik / top));
            }
            // The top leaves room for a pile scaled up to 1 + FAZLA times its full height.
            Alan = MinMax(new Vector3(b.min.x, tabanY, b.min.z),
                new Vector3(b.max.x, Mathf.Max(b.max.y, tabanY + pEnCok * (1f + FAZLA) + 0.05f), b.max.z));

            // 1 m buckets over the fill box, at least one each way.
            bnx = Mathf.Max(1, Mathf.CeilToInt(b.size.x / KOVA)); bnz = Mathf.Max(1, Mathf.CeilToInt(b.size.z / KOVA));
            kova = new List<Deste>[bnx * bnz];
            for (int i = 0; i < kova.Length; i++) kova[i] = new List<Deste>();
            toplam = 0;

            // H is still all zero here, so the grid is built flat at world Y 0. The MeshGuncelle
            // call at the end lifts it to the real surface.
            MeshKur(temiz, mf);
            sonKare = Time.frameCount; sonZaman = sonMesh = sonOturt = Time.time;
            Hazir = true;
            // ilk yığın hemen dolu gelir (Sifirla'dan hemen sonra çağrılır)
            sonKalan = OyunDurumu.Kalan; sonBaslangic = OyunDurumu.Baslangic;
            // Starting at the target skips the rise, so the first pile appears full.
            seviye = hedef = Oran(); yukselBasla = 0f;
            SeviyeUygula();
            // Serp samples H through Yuzey, so it has to follow SeviyeUygula.
            Serp(yuzeyDeste);
            MeshGuncelle();
        }

        static Bounds MinMax(Vector3 a, Vector3 b) { var s = new Bounds(); s.SetMinMax(a, b); return s; }

        static Bounds DunyaSinir(Bounds yerel, Matrix4x4 m)
        {
            // Starting from the transformed centre with zero size and then encapsulating every
            // corner gives the axis-aligned box.
            Bounds s = new Bounds(m.MultiplyPoint3x4(yerel.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                s.Encapsulate(m.MultiplyPoint3x4(yerel.center + Vector3.Scale(yerel.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return s;
        }

        // Dolu profil: mesh üçgenleri yukarıdan ızgaraya taranır, düğüm başına en yüksek nokta
        void Tarama(Mesh m, Matrix4x4 l2w)
        {
            // -1 marks nodes no triangle covers, so the edge pass and the later clamp can find
            // them.
            for (int i = 0; i < P.Length; i++) P[i] = -1f;
            Vector3[] v = m.vertices; int[] t = m.triangles;
            // Vertices are moved to world space once so they compare directly with grid
            // coordinates.
            for (int i = 0; i < v.Length; i++) v[i] = l2w.MultiplyPoint3x4(v[i]);
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                // Twice the signed area in XZ. Dividing the barycentric numerators by it makes the
                // weights the same for either winding.
                float alan = (b.x - a.x) * (c.z - a.z) - (c.x - a.x) * (b.z - a.z);
                // A vertical triangle has no footprint seen from above.
                if (Mathf.Abs(alan) < 1e-8f) continue;   // dik üçgen
                // Floor and ceil widen the node range outward, and the result is clamped to the
                // grid.
                int ix0 = Mathf.Max(0, Mathf.FloorToInt((Mathf.Min(a.x, Mathf.Min(b.x, c.x)) - x0) / hucre));
                int ix1 = Mathf.Min(nx - 1, Mathf.CeilToInt((Mathf.Max(a.x, Mathf.Max(b.x, c.x)) - x0) / hucre));
                int iz0 = Mathf.Max(0, Mathf.FloorToInt((Mathf.Min(a.z, Mathf.Min(b.z, c.z)) - z0) / hucre));
                int iz1 = Mathf.Min(nz - 1, Mathf.CeilToInt((Mathf.Max(a.z, Mathf.Max(b.z, c.z)) - z0) / hucre));
                for (int iz = iz0; iz <= iz1; iz++)
                    for (int ix = ix0; ix <= ix1; ix++)
                    {
                        float px = x0 + ix * hucre, pz = z0 + iz * hucre;
                        // u weights a, w weights b and s weights c. The small negative tolerance E
                        // lets nodes on a shared edge count for both triangles, so no gaps remain.
                        float u = ((b.x - px) * (c.z - pz) - (c.x - px) * (b.z - pz)) / alan;
                        float w = ((c.x - px) * (a.z - pz) - (a.x - px) * (c.z - pz)) / alan;
                        float s = 1f - u - w;
                        const float E = -1e-3f;
                        if (u < E || w < E || s < E) continue;
                        // Keeping the maximum per node makes the top face win over undersides and
                        // walls.
                        float y = u * a.y + w * b.y + s * c.y - tabanY;
                        int i2 = iz * nx + ix;
                        if (y > P[i2]) P[i2] = y;
                    }
            }
            // son sütun / satır alanın biraz dışında kalabilir: komşusundan al
            for (int iz = 0; iz < nz; iz++) if (P[iz * nx + nx - 1] < 0f) P[iz * nx + nx - 1] = P[iz * nx + nx - 2];
            // The last column and row can lie up to a cell past the bounds because node counts are
            // rounded up, so uncovered ones copy their inner neighbour. If that neighbour is also
            // -1, the node stays -1 and is clamped to 0 later.
            for (int ix = 0; ix < nx; ix++) if (P[(nz - 1) * nx + ix] < 0f) P[(nz - 1) * nx + ix] = P[(nz - 2) * nx + ix];
        }

        // Okunamayan / olmayan mesh: alanı kaplayan, kenarda inen düz tepeli tümsek
        void Tumsek(float yukseklik)
        {
            // The ramp width is 15% of the shorter side, and d is the distance to the nearest
            // edge. Height rises smoothly from 0 at the border to full at the ramp width and stays
            // flat inside. With 49 nodes of 1/6 m, the ramp is about 1.2 m.
            float pay = 0.15f * Mathf.Min(nx, nz) * hucre;
            for (int iz = 0; iz < nz; iz++)
                for (int ix = 0; ix < nx; ix++)
                {
                    float d = Mathf.Min(Mathf.Min(ix, nx - 1 - ix), Mathf.Min(iz, nz - 1 - iz)) * hucre;
                    P[iz * nx + ix] = yukseklik * Mathf.SmoothStep(0f, 1f, d / pay);
                }
        }

        void MeshKur(GameObject temiz, MeshFilter mf)
        {
            dolgu = new Mesh { name = "Yigin_Dolgu_Izgara" };
            // Vertices are rewritten on every level change and dig.
            dolgu.MarkDynamic();
            kose = new Vector3[nx * nz];
            var uv = new Vector2[kose.Length];
            // Two triangles per cell, with no cell past the last row or column.
            var uc = new int[(nx - 1) * (nz - 1) * 6];
            for (int iz = 0, j = 0; iz < nz; iz++)
                for (int ix = 0; ix < nx; ix++)
                {
                    int i = iz * nx + ix;
                    // The UVs repeat every 2 m.
                    uv[i] = new Vector2(ix * hucre * 0.5f, iz * hucre * 0.5f);
                    if (ix == nx - 1 || iz == nz - 1) continue;
                    // sol el: yukarı bakan yüz saat yönünde
                    uc[j++] = i; uc[j++] = i + nx; uc[j++] = i + 1;
                    uc[j++] = i + 1; uc[j++] = i + nx; uc[j++] = i + nx + 1;
                }
            KoseHesapla();
            dolgu.vertices = kose; dolgu.uv = uv; dolgu.triangles = uc;
            dolgu.RecalculateNormals(); dolgu.RecalculateBounds();
            // With no fill object, the grid mesh is not attached anywhere and zemin stays null.
            if (!temiz) { zemin = null; return; }
            if (mf) mf.sharedMesh = dolgu;        // görünen dolgu da yüzeyi izler
            zemin = temiz.GetComponent<MeshCollider>();
            // An existing collider is reused, and one is added only if there is none.
            if (!zemin) zemin = temiz.AddComponent<MeshCollider>();
            zemin.sharedMesh = dolgu;
        }

        void KoseHesapla()
        {
            // The mesh is drawn through the fill object's transform, so world grid points are
            // mapped back into its local space.
            Matrix4x4 w2l = dolguT ? dolguT.worldToLocalMatrix : Matrix4x4.identity;
            for (int iz = 0; iz < nz; iz++)
                for (int ix = 0; ix < nx; ix++)
                {
                    int i = iz * nx + ix;
                    kose[i] = w2l.MultiplyPoint3x4(new Vector3(x0 + ix * hucre, H[i], z0 + iz * hucre));
                }
        }

        void MeshGuncelle()
        {
            // The flag is cleared and the time stamped before the null check, so Izle's ARALIK
            // throttle counts from here even without a mesh.
            meshKirli = false; sonMesh = Time.time;
            if (!dolgu) return;
            KoseHesapla();
            dolgu.vertices = kose;
            dolgu.RecalculateNormals(); dolgu.RecalculateBounds();
            // çarpıştırıcı yeni şekli ancak yeniden atanınca görür
            if (zemin) { zemin.sharedMesh = null; zemin.sharedMesh = dolgu; }
        }

        /// <summary>Yeni yığın: çukurlar, desteler silinir; seviye boştan Kalan'a yükselir
        /// (Kalan'ı hemen okumaz: YeniTur onu hemen ardından kurar).</summary>
        public void Yenile()
        {
            SonAlinan.Clear();
            if (!Hazir) return;
            // Pits, stacks and level all reset. The rise then waits YENILE_BEKLE seconds.
            Array.Clear(D, 0, D.Length);
            foreach (var l in kova) l.Clear();
            toplam = 0; cizimKirli = true;
            seviye = hedef = 0f;
            // The next Izle sees a change, and Hedefle sets hedef and yukselHiz.
            sonKalan = -1;                      // bir sonraki çağrıda yeniden hedeflenir
            yukselBasla = Time.time + YENILE_BEKLE;
            // Scattering waits until the level has reached the new target.
            serpBekle = true;
            SeviyeUygula();
            MeshGuncelle();
        }

        // ------------------------------------------------------------------ seviye

        static float Oran() => (float)((double)OyunDurumu.Kalan / Math.Max(1L, OyunDurumu.Baslangic));

        // Dolu hacmin f payını tutan kesme yüksekliği (tepeden kesilir)
        float KesYukseklik(float f)
        {
            // Bisection over [0, pEnCok]: 28 halvings narrow the range to pEnCok/2^28. For
            // example, profile {1, 2, 3} has a total of 6, and f = 0.5 needs a volume of 3, which
            // Hacim reaches at L = 1.
            if (f >= 1f) return pEnCok;
            if (f <= 0f) return 0f;
            double hedefV = f * onToplam[onToplam.Length - 1];
            float lo = 0f, hi = pEnCok;
            for (int t = 0; t < 28; t++)
            {
                float L = (lo + hi) * 0.5f;
                if (Hacim(L) < hedefV) lo = L; else hi = L;
            }
            return (lo + hi) * 0.5f;
        }

        /// <summary>
        /// This is the sum of min(P, L). Nodes below L count fully through the prefix sum, and the
        /// rest count L each. For example, sorted {1, 2, 3} with L = 2.5 gives a = 2 and 3 + 2.5 =
        /// 5.5.
        /// </summary>
        double Hacim(float L)
        {
            int a = 0, b = sirali.Length;     // ilk P >= L
            while (a < b) { int m = (a + b) >> 1; if (sirali[m] < L) a = m + 1; else b = m; }
            return onToplam[a] + (double)L * (sirali.Length - a);
        }

        /// <summary>
        /// Up to 1, the pile is cut flat at the height that keeps the fraction f of the volume.
        /// Above 1, nothing is cut and the profile scales toward 1 + FAZLA: f = 2 gives o = 1.25,
        /// and f = 3 gives about 1.333.
        /// </summary>
        void Sekil(float f, out float k, out float o)
        {
            if (f <= 1f) { k = KesYukseklik(f); o = 1f; }
            else { k = float.MaxValue; o = 1f + FAZLA * (1f - 1f / f); }
        }

        // dol: yükselişin bitince dolduracağı çukur derinliği (SeviyeUygula gibi)
        float Dugum(int i, float k, float o, float dol = 0f) => Mathf.Max(0f, Mathf.Min(P[i] * o, k) - Mathf.Max(0f, D[i] - dol));

        // seviye değişti: yüzeyi yeniden hesapla; düzlük kadar çukurlar da dolar/düzelir
        void SeviyeUygula()
        {
            // The flat top is the cut height or the scaled peak, whichever is lower. fark is how
            // far that top moved in either direction.
            float eskiDuz = Mathf.Min(kes, pEnCok * olcek);
            Sekil(seviye, out kes, out olcek);
            float fark = Mathf.Abs(Mathf.Min(kes, pEnCok * olcek) - eskiDuz);
            for (int i = 0; i < H.Length; i++)
            {
                // Pits get shallower by that change whether the level rose or fell, so dig marks
                // are smoothed out.
                if (D[i] > 0f) D[i] = Mathf.Max(0f, D[i] - fark);
                H[i] = tabanY + Dugum(i, kes, olcek);
            }
            meshKirli = oturtKirli = true;
        }

        void Hedefle()
        {
            sonKalan = OyunDurumu.Kalan; sonBaslangic = OyunDurumu.Baslangic;
            float f = Oran();
            // A drop takes effect at once. Only a rise goes through Izle over time.
            if (f <= seviye) { seviye = hedef = f; SeviyeUygula(); return; }   // düşüş hemen
            hedef = f;
            // The full rise takes YUKSELIS seconds, at a rate of at least 0.05 per second. For
            // example, 0 to 1 gives 0.4 per second.
            yukselHiz = Mathf.Max(0.05f, (hedef - seviye) / YUKSELIS);
        }

        /// <summary>YiginaEkle'den sonra: yeni hedefe gecikme kadar sonra yükselmeye başlar.</summary>
        public void HedefGuncelle(float gecikme)
        {
            if (!Hazir) return;
            // Izle first counts any pending progress, then the retarget happens. The new start
            // time replaces any earlier one.
            Izle(); Hedefle();
            yukselBasla = Time.time + gecikme;
        }

        // Her genel çağrıda: Kalan değiştiyse yeniden hedefle; karede bir kez ilerle
        void Izle()
        {
            if (!Hazir) return;
            // The retarget check runs on every call, but the step below runs once per frame.
            if (OyunDurumu.Kalan != sonKalan || OyunDurumu.Baslangic != sonBaslangic) Hedefle();
            if (Time.frameCount == sonKare) return;
            sonKare = Time.frameCount;
            // Negative gaps count as zero.
            float dt = Mathf.Max(0f, Time.time - sonZaman); sonZaman = Time.time;
            if (seviye < hedef && Time.time >= yukselBasla)
            {
                seviye = Mathf.Min(hedef, seviye + yukselHiz * dt);
                SeviyeUygula();
            }
            // Runs once per Yenile, after the level reaches a positive target.
            if (serpBekle && seviye >= hedef && hedef > 0f && Time.time >= yukselBasla)
            {
                serpBekle = false;
                Serp(yuzeyDeste - toplam);
            }
            // Every bucket is refit after a level change, at most every ARALIK seconds.
            if (Time.time - sonOturt >= ARALIK && oturtKirli) { oturtKirli = false; sonOturt = Time.time; foreach (var l in kova) Oturt(l); }
            if (Time.time - sonMesh >= ARALIK && meshKirli) MeshGuncelle();
        }

        public float Yuzey(Vector3 p)
        {
            Izle();
            // Points outside the area get the floor height.
            if (!Hazir || !Hucre(p, out int i, out float tx, out float tz)) return tabanY;
            // Bilinear blend of the four corner nodes.
            return Mathf.Lerp(Mathf.Lerp(H[i], H[i + 1], tx), Mathf.Lerp(H[i + nx], H[i + nx + 1], tx), tz);
        }

        // p'nin ızgara hücresi: sol alt düğümü ve hücre içindeki payı; alanın dışında false
        bool Hucre(Vector3 p, out int i, out float tx, out float tz)
        {
            float fx = (p.x - x0) / hucre, fz = (p.z - z0) / hucre;
            // Clamping to the second-to-last node keeps i+1 and i+nx+1 in range. The clamped
            // fractions give points just outside the edge value.
            int ix = Mathf.Clamp((int)fx, 0, nx - 2), iz = Mathf.Clamp((int)fz, 0, nz - 2);
            i = iz * nx + ix; tx = Mathf.Clamp01(fx - ix); tz = Mathf.Clamp01(fz - iz);
            // Accepts points up to half a cell beyond the grid.
            return fx >= -0.5f && fz >= -0.5f && fx <= nx - 0.5f && fz <= nz - 0.5f;
        }

        /// <summary>Süren yükseliş bitince p'deki yüzey.</summary>
        public float HedefYuzey(Vector3 p)
        {
            float y = Yuzey(p);
            // The result differs from Yuzey only while a rise is pending.
            if (!Hazir || hedef <= seviye || !Hucre(p, out int i, out float tx, out float tz)) return y;
            Sekil(hedef, out float k, out float o);
            // dol is how far the flat top will have moved by the end. SeviyeUygula subtracts that
            // from the pits, so Dugum previews them that much shallower.
            float dol = Mathf.Min(k, pEnCok * o) - Mathf.Min(kes, pEnCok * olcek);
            float h = Mathf.Lerp(Mathf.Lerp(Dugum(i, k, o, dol), Dugum(i + 1, k, o, dol), tx),
                                 Mathf.Lerp(Dugum(i + nx, k, o, dol), Dugum(i + nx + 1, k, o, dol), tx), tz);
            // Never lower than the current surface.
            return Mathf.Max(y, tabanY + h);
        }

        /// <summary>y yüksekliğindeki katman: 0 en alt, katman sayısına kısılır.</summary>
        public int KatmanAt(float y)
        {
            int k = 0;
            // Counts the boundaries at or below the height. For example, with bant {0.3, 0.9, 1.8,
            // 2.4} and a height of 1.0 above the floor, the result is 2.
            if (Hazir) while (k < bant.Length && y - tabanY >= bant[k]) k++;
            return Mathf.Clamp(k, 0, katman == null ? 0 : Mathf.Max(0, katman.Length - 1));
        }

        public bool ParaVar(Vector3 p)
        {
            if (!Hazir) return false;
            Bounds a = Alan;
            return p.x >= a.min.x && p.x <= a.max.x && p.z >= a.min.z && p.z <= a.max.z
                && Yuzey(p) > tabanY + 0.05f;
        }

        public Vector3 AlanNoktasi()
        {
            Bounds a = Alan;
            var p = new Vector3(UnityEngine.Random.Range(a.min.x, a.max.x), 0f, UnityEngine.Random.Range(a.min.z, a.max.z));
            p.y = Yuzey(p);
            return p;
        }

        /// <summary>Mesh uzayından orijindeki desteye: desteBoy × kalıp. Geçersiz k/c'de false.</summary>
        public bool Kalip(int k, int c, out Matrix4x4 m)
        {
            m = Matrix4x4.identity;
            // Any missing layer, variety or index gives false, with m left at identity.
            if (katman == null || k < 0 || k >= katman.Length || katman[k] == null || katman[k].cesit == null
                || c < 0 || c >= katman[k].cesit.Length || katman[k].cesit[c] == null) return false;
            Matrix4x4 t = katman[k].cesit[c].kalip;
            if (Mathf.Abs(t.determinant) < 1e-12f) t = Matrix4x4.identity;   // doldurulmamış
            // The scale is applied after kalip, so it also scales the offset that kalip puts into
            // the translation.
            m = Matrix4x4.Scale(Vector3.one * (desteBoy > 0.001f ? desteBoy : 1f)) * t;
            return true;
        }

        // ------------------------------------------------------------------ kazı

        public KazSonuc Kaz(Vector3 p, float r, float derinlik, int sinir)
        {
            SonAlinan.Clear();
            var s = new KazSonuc();
            Izle();
            if (!Hazir) return s;
            float y0 = Yuzey(p);
            // The layer is read halfway down the dig.
            s.katman = KatmanAt(y0 - derinlik * 0.5f);
            // dolgu: r yarıçaplı çanak, yüzeyin derinlik altına, tabanın altına inmez
            float hacim = 0f;
            // Ceil and floor keep the node range inside the disc's bounding square.
            int ix0 = Mathf.Max(0, Mathf.CeilToInt((p.x - r - x0) / hucre)), ix1 = Mathf.Min(nx - 1, Mathf.FloorToInt((p.x + r - x0) / hucre));
            int iz0 = Mathf.Max(0, Mathf.CeilToInt((p.z - r - z0) / hucre)), iz1 = Mathf.Min(nz - 1, Mathf.FloorToInt((p.z + r - z0) / hucre));
            for (int iz = iz0; iz <= iz1; iz++)
                for (int ix = ix0; ix <= ix1; ix++)
                {
                    float dx = x0 + ix * hucre - p.x, dz = z0 + iz * hucre - p.z;
                    // w falls from 1 at the centre to 0 at r, making a parabolic bowl. For
                    // example, with r = 1 a node 0.5 m away gets w = 0.75.
                    float w = 1f - (dx * dx + dz * dz) / (r * r);
                    if (w <= 0f) continue;
                    int i = iz * nx + ix;
                    // The dig never goes below the floor.
                    float al = Mathf.Min(H[i] - tabanY, derinlik * w);
                    if (al <= 0f) continue;
                    D[i] += al; H[i] -= al; hacim += al;
                    meshKirli = true;
                }
            // yüzeye değen hiç düğüm yoksa küçük diskte noktanın kendisi
            if (hacim <= 0f && y0 > tabanY + 0.01f) hacim = Mathf.Min(y0 - tabanY, derinlik) * 0.01f;
            // The summed node depth times the cell area gives m³, and ×1000 gives litres. For
            // example, a summed depth of 3 m on 0.2 m cells gives 120.
            if (hacim > 0f) s.deger = Math.Max(1L, (long)(hacim * hucre * hucre * 1000f));   // litre
            s.deste = Sec(p, 0f, r, sinir, SonAlinan);
            // The stacks that remain inside r are refit right away.
            KovaOturt(p, r);
            return s;
        }

        /// <summary>r0..r1 halkasından en çok n deste koparır (yalnız görsel).</summary>
        public List<(Matrix4x4 m, int k, int c)> Kopar(Vector3 p, float r0, float r1, int n)
        {
            var l = new List<(Matrix4x4 m, int k, int c)>();
            Izle();
            if (Hazir) Sec(p, r0, r1, n, l);
            return l;
        }

        // p çevresinde r0..r1 yatay uzaklıktaki destelerden en yakın n tanesini çıkarır
        int Sec(Vector3 p, float r0, float r1, int n, List<(Matrix4x4, int, int)> cikti)
        {
            if (n <= 0 || toplam == 0) return 0;
            aday.Clear();
            KovaAraligi(p, r1, out int bx0, out int bx1, out int bz0, out int bz1);
            for (int bz = bz0; bz <= bz1; bz++)
                for (int bx = bx0; bx <= bx1; bx++)
                {
                    int b = bz * bnx + bx; var l = kova[b];
                    for (int j = 0; j < l.Count; j++)
                    {
                        // m03 and m23 are the stack's x and z.
                        float dx = l[j].m.m03 - p.x, dz = l[j].m.m23 - p.z, d2 = dx * dx + dz * dz;
                        if (d2 <= r1 * r1 && d2 >= r0 * r0) aday.Add((d2, b, j));
                    }
                }
            if (aday.Count == 0) return 0;
            aday.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            // Only the n nearest are kept.
            if (aday.Count > n) aday.RemoveRange(n, aday.Count - n);
            // aynı kovada büyükten küçüğe sil: sondan taşınan hiçbir zaman silinecek değil
            aday.Sort((a, b) => a.Item2 != b.Item2 ? a.Item2.CompareTo(b.Item2) : b.Item3.CompareTo(a.Item3));
            foreach (var (_, b, j) in aday)
            {
                var l = kova[b]; Deste d = l[j];
                cikti.Add((d.m, d.k, d.c));
                l[j] = l[l.Count - 1]; l.RemoveAt(l.Count - 1);
            }
            toplam -= aday.Count; cizimKirli = true;
            return aday.Count;
        }

        /// <summary>Verilen çizim matrisini olduğu gibi yığına ekler.</summary>
        public void Birak(int k, int c, Matrix4x4 m)
        {
            Izle();
            if (!Hazir) return;
            var p = new Vector3(m.m03, m.m13, m.m23);
            // The stack keeps its height above the surface, clamped to between −5 cm and 25 cm.
            float ofs = Mathf.Clamp(p.y - Yuzey(p), -0.05f, 0.25f);
            // k and c are clamped to byte range. LateUpdate skips ones that don't match a layer or
            // variety.
            kova[KovaNo(p)].Add(new Deste { m = m, k = (byte)Mathf.Clamp(k, 0, 255), c = (byte)Mathf.Clamp(c, 0, 255), ofs = ofs });
            toplam++; cizimKirli = true;
        }

        // Yüzeye rastgele n deste serper (katman: bulunduğu yükseklik, çeşit 0..2)
        void Serp(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Vector3 p = default; bool bulundu = false;
                // Up to 6 tries to land at least 3 cm above the floor. If all fail, the stack is
                // skipped, so fewer than n may be added.
                for (int t = 0; t < 6 && !bulundu; t++)
                {
                    p = new Vector3(UnityEngine.Random.Range(x0, x0 + (nx - 1) * hucre), 0f, UnityEngine.Random.Range(z0, z0 + (nz - 1) * hucre));
                    p.y = Yuzey(p);
                    bulundu = p.y > tabanY + 0.03f;
                }
                if (!bulundu) continue;
                // The layer is read 5 cm below the point.
                int k = KatmanAt(p.y - 0.05f), c = UnityEngine.Random.Range(0, 3);
                if (!Kalip(k, c, out Matrix4x4 kalip)) continue;
                // Random yaw with up to 12° of tilt.
                Quaternion q = Quaternion.Euler(UnityEngine.Random.Range(-12f, 12f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-12f, 12f));
                const float OFS = 0.02f;
                // The kalip is applied first, then the tilt and the position.
                kova[KovaNo(p)].Add(new Deste { m = Matrix4x4.TRS(p + Vector3.up * OFS, q, Vector3.one) * kalip, k = (byte)k, c = (byte)c, ofs = OFS });
                toplam++;
            }
            cizimKirli = true;
        }

        int KovaNo(Vector3 p)
        {
            // Points off the grid fall into the edge buckets.
            int bx = Mathf.Clamp(Mathf.FloorToInt((p.x - x0) / KOVA), 0, bnx - 1);
            int bz = Mathf.Clamp(Mathf.FloorToInt((p.z - z0) / KOVA), 0, bnz - 1);
            return bz * bnx + bx;
        }

        void KovaAraligi(Vector3 p, float r, out int bx0, out int bx1, out int bz0, out int bz1)
        {
            bx0 = Mathf.Clamp(Mathf.FloorToInt((p.x - r - x0) / KOVA), 0, bnx - 1); bx1 = Mathf.Clamp(Mathf.FloorToInt((p.x + r - x0) / KOVA), 0, bnx - 1);
            bz0 = Mathf.Clamp(Mathf.FloorToInt((p.z - r - z0) / KOVA), 0, bnz - 1); bz1 = Mathf.Clamp(Mathf.FloorToInt((p.z + r - z0) / KOVA), 0, bnz - 1);
        }

        void KovaOturt(Vector3 p, float r)
        {
            KovaAraligi(p, r, out int bx0, out int bx1, out int bz0, out int bz1);
            for (int bz = bz0; bz <= bz1; bz++)
                for (int bx = bx0; bx <= bx1; bx++) Oturt(kova[bz * bnx + bx]);
        }

        // Desteleri yüzeye oturtur: yüzey altlarından çekilince iner, yükselince kalkar;
        // altındaki dolgu tükenip tabana inecek olan kaldırılır
        void Oturt(List<Deste> l)
        {
            // Walking backward lets swap-removal skip nothing.
            for (int j = l.Count - 1; j >= 0; j--)
            {
                Deste d = l[j];
                float yuzey = Yuzey(new Vector3(d.m.m03, 0f, d.m.m23)), y = yuzey + d.ofs;
                if (Mathf.Abs(d.m.m13 - y) < 0.002f) continue;
                cizimKirli = true;
                // A stack is dropped only when it would move down onto bare floor. Otherwise it is
                // moved.
                if (y < d.m.m13 && yuzey <= tabanY + 0.005f)
                { l[j] = l[l.Count - 1]; l.RemoveAt(l.Count - 1); toplam--; continue; }
                // Only the Y translation changes, so the tilt and yaw are kept.
                d.m.m13 = y; l[j] = d;
            }
        }

        // ------------------------------------------------------------------ çizim

        void LateUpdate()
        {
            Izle();
            if (!Hazir || katman == null) return;
            // Four varieties per layer.
            int n = katman.Length * 4;
            if (cizim == null || cizim.Length != n)
            {
                cizim = new List<Matrix4x4>[n];
                for (int i = 0; i < n; i++) cizim[i] = new List<Matrix4x4>();
                cizimKirli = true;
            }
            if (cizimKirli)
            {
                cizimKirli = false;
                foreach (var l in cizim) l.Clear();
                foreach (var l in kova)
                    foreach (var d in l)
                        if (d.k < katman.Length && d.c < 4) cizim[d.k * 4 + d.c].Add(d.m);
            }
            var golgeTur = golge ? ShadowCastingMode.On : ShadowCastingMode.Off;
            for (int id = 0; id < n; id++)
            {
                var l = cizim[id];
                if (l.Count == 0) continue;
                // A null layer, a null array or a short array all give no variety.
                Cesit cs = katman[id / 4] != null && katman[id / 4].cesit != null && id % 4 < katman[id / 4].cesit.Length
                    ? katman[id / 4].cesit[id % 4] : null;
                if (cs == null || cs.parca == null || cs.malzeme == null) continue;
                for (int i = 0; i < cs.parca.Length && i < cs.malzeme.Length; i++)
                {
                    if (!cs.parca[i] || !cs.malzeme[i]) continue;
                    var rp = new RenderParams(OrnekMalz(cs.malzeme[i])) { shadowCastingMode = golgeTur, receiveShadows = true };
                    // çağrı başına en çok 1000 örnek
                    for (int basla = 0; basla < l.Count; basla += 1000)
                        Graphics.RenderMeshInstanced(rp, cs.parca[i], 0, l, Mathf.Min(1000, l.Count - basla), basla);
                }
            }
        }

        // Örnekleme açık kopya; kaynak malzeme başına bir kez
        Material OrnekMalz(Material m)
        {
            // Materials that already instance are used as they are. The copies stay in the cache
            // for this object's life.
            if (m.enableInstancing) return m;
            if (!ornekMalz.TryGetValue(m, out Material o))
            {
                o = new Material(m) { enableInstancing = true, name = m.name + "_Yigin" };
                ornekMalz[m] = o;
            }
            return o;
        }
    }
}
