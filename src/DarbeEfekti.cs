/*
 * Spawns short-lived, camera-facing puff quads around an impact point and draws them every frame
 * as one dynamic mesh. Kur must run first. It stores the camera and YiginCizici, loads the shader,
 * builds a procedural texture and the mesh, and disables the component if the shader is missing.
 * Darbe appends puffs to a shared list capped at EN_COK, and hands leaf launches to
 * Dokulme.Ornek.Yaprak. LateUpdate ages, moves and removes puffs, then Ciz rebuilds all geometry
 * from scratch and submits it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ogutucu
{
    /// <summary>Darbe anı: çarpma noktasından genişleyip solan, kameraya dönük pus pufları ve
    /// yüzeyden sıçrayan birkaç yaprak. En çok 180 puf.</summary>
    public class DarbeEfekti : MonoBehaviour
    {
        /// <summary>
        /// Set by Kur and cleared in OnDestroy only if it still points to this instance, so the
        /// most recently configured component is the one reachable here.
        /// </summary>
        public static DarbeEfekti Ornek;

        /// <summary>
        /// Darbe stops adding once the list holds this many, so a burst can be cut short but live
        /// puffs are never replaced.
        /// </summary>
        const int EN_COK = 180;

        readonly List<Puf> puflar = new List<Puf>();
        /// <summary>
        /// Scratch lists reused by Ciz each frame: four vertices, UVs and colors plus six indices
        /// per visible puff.
        /// </summary>
        readonly List<Vector3> tv = new List<Vector3>();
        readonly List<Vector2> tuv = new List<Vector2>();
        readonly List<Color> tc = new List<Color>();
        readonly List<int> ti = new List<int>();

        /// <summary>
        /// t is age normalized to 0..1 over omur seconds; boy is base size and buyu the growth
        /// factor; don and donHiz are degrees and degrees per second; ton is grey level; alfa is
        /// peak opacity.
        /// </summary>
        class Puf
        {
            public Vector3 p;
            public Vector3 v;
            public float t;
            public float omur;
            public float boy;
            public float buyu;
            public float don;
            public float donHiz;
            public float ton;
            public float alfa;
        }

        Camera kam;
        YiginCizici yigin;
        Material malz;
        Mesh mesh;

        public void Kur(Camera k, YiginCizici y)
        {
            Ornek = this;
            kam = k;
            yigin = y;
            Shader sh = Resources.Load<Shader>("Efekt/KKParcacik");
            if (!sh)
            {
                Debug.LogWarning("KK: darbe gölgelendiricisi yok");
                // Disabling stops LateUpdate, so the null material and mesh are never used.
                enabled = false;
                return;
            }
            // Queue 3006 sorts the puffs within Unity's transparent range, after queue 3000
            // objects.
            malz = new Material(sh)
            {
                name = "KK_Darbe_Puf",
                renderQueue = 3006,
            };
            malz.SetTexture("_MainTex", PufDoku());
            mesh = new Mesh { name = "KK_Darbe" };
            // Marked dynamic because Ciz rewrites the mesh every frame.
            mesh.MarkDynamic();
        }

        void OnDestroy()
        {
            if (Ornek == this) Ornek = null;
            // The texture comes from PufDoku and belongs to this component, so it is destroyed
            // with the material.
            if (malz) { Destroy(malz.GetTexture("_MainTex")); Destroy(malz); }
            if (mesh) Destroy(mesh);
        }

        /// <summary>
        /// Builds a 128x128 cloud silhouette from the signed distance to a union of five circles
        /// laid out in -1..1 space.
        /// </summary>
        static Texture2D PufDoku()
        {
            const int N = 128;
            Texture2D doku = new Texture2D(N, N, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Darbe_Puf",
            };
            Color32[] px = new Color32[N * N];
            // Üst üste binen beş daireden oluşan bir küme
            (Vector2, float)[] daireler =
                {
                    (Vector2.zero, 0.56f),
                    (new Vector2(0.4f, 0.18f), 0.4f),
                    (new Vector2(-0.36f, 0.24f), 0.38f),
                    (new Vector2(-0.22f, -0.38f), 0.4f),
                    (new Vector2(0.26f, -0.36f), 0.36f),
                };
            // Soft edge width of three pixels in -1..1 units: 2/128*1.5 ≈ 0.0234.
            float cizgi = 2f / N * 1.5f;
            for (int y = 0; y < N; y++)
            {
                for (int x = 0; x < N; x++)
                {
                    Vector2 p = new Vector2((x + 0.5f) / N * 2 - 1, (y + 0.5f) / N * 2 - 1);
                    float d = 9f;
                    // d ends as the minimum over circles of distance-to-centre minus radius,
                    // negative inside the union; the mask is 0.5 on the boundary, 1 half an edge
                    // width inside and 0 half an edge width outside.
                    foreach ((Vector2 m, float g) in daireler) d = Mathf.Min(d, (p - m).magnitude - g);
                    // Kenar yumuşak geçişli
                    float mask = Mathf.Clamp01(0.5f - d / cizgi);
                    // Kenarlara doğru hafif koyulaşır
                    float s = 0.86f + 0.14f * Mathf.SmoothStep(0, 1, -d / 0.28f);
                    // s is 0.86 on the boundary and reaches 1 at depth 0.28; the main circle's
                    // centre has d=-0.56, so c=255.
                    byte c = (byte)(s * 255);
                    px[y * N + x] = new Color32(c, c, c, (byte)(mask * 255));
                }
            }
            doku.SetPixels32(px);
            // Regenerates mipmaps and frees the CPU copy, so the pixels cannot be read or changed
            // afterwards.
            doku.Apply(true, true);
            return doku;
        }

        /// <summary>Darbe anı: yalnız değnek (1) ve kılıç (2) için; kılıç daha çok ve daha iri puf,
        /// daha çok yaprak üretir.</summary>
        public void Darbe(Vector3 nokta, int alet, float r)
        {
            if (alet != 1 && alet != 2) return;
            // Value 2 gives 10 ring puffs instead of 8, 4 rising puffs instead of 3, 6 leaves
            // instead of 4, and a larger base size.
            bool kova = alet == 2;
            int n = kova ? 10 : 8;
            float boyTaban = kova ? 0.1f : 0.085f;
            float basAci = Random.Range(0f, Mathf.PI * 2);
            for (int i = 0; i < n && puflar.Count < EN_COK; i++)
            {
                // Puflar çevreye eşit açılarla, biraz sapmayla dağılır
                float a = basAci + (i + Random.Range(-0.3f, 0.3f)) / n * Mathf.PI * 2;
                // With n=8, puff i=2 sits at basAci plus (2±0.3)/8 of a turn, about 90° ±13.5°.
                Vector3 d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                puflar.Add(new Puf
                {
                    p = nokta + d * (r * Random.Range(0.35f, 0.7f)) + Vector3.up * Random.Range(0.12f, 0.22f),
                    v = d * Random.Range(1.3f, 2.2f) + Vector3.up * Random.Range(0.8f, 1.6f),
                    omur = Random.Range(0.42f, 0.6f),
                    boy = boyTaban * Random.Range(0.75f, 1.2f),
                    buyu = Random.Range(1.6f, 2.2f),
                    don = Random.Range(0f, 360f),
                    donHiz = Random.Range(-120f, 120f),
                    ton = Random.Range(0.94f, 1f),
                    alfa = 0.95f,
                });
            }
            // İkinci katman: ortadan yukarı yükselen daha iri puflar
            int dn = kova ? 4 : 3;
            for (int i = 0; i < dn && puflar.Count < EN_COK; i++)
            {
                puflar.Add(new Puf
                {
                    p = nokta + Random.insideUnitSphere * (r * 0.3f) + Vector3.up * 0.1f,
                    v = new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(1.6f, 2.6f), Random.Range(-0.4f, 0.4f)),
                    omur = Random.Range(0.5f, 0.7f),
                    boy = boyTaban * Random.Range(1.1f, 1.45f),
                    buyu = Random.Range(1.5f, 2f),
                    don = Random.Range(0f, 360f),
                    donHiz = Random.Range(-60f, 60f),
                    ton = 1,
                    alfa = 0.9f,
                });
            }
            // Yüzeyden sıçrayan birkaç yaprak
            if (Dokulme.Ornek && yigin)
            {
                // The KatmanAt result for the impact height goes unchanged to every leaf; leaves
                // do not count toward EN_COK.
                int kat = yigin.KatmanAt(nokta.y);
                int yn = kova ? 6 : 4;
                for (int i = 0; i < yn; i++)
                {
                    Vector2 d = Random.insideUnitCircle.normalized * Random.Range(0.6f, 1.5f);
                    Dokulme.Ornek.Yaprak(nokta + Vector3.up * 0.2f + Random.insideUnitSphere * 0.15f,
                        new Vector3(d.x, Random.Range(2.4f, 3.6f), d.y), kat);
                }
            }
        }

        void LateUpdate()
        {
            // Returning here also skips Ciz, so nothing is drawn while no puffs are alive.
            if (puflar.Count == 0 || !kam) return;
            float dt = Time.deltaTime;
            // Walks backwards so RemoveAt does not skip the next element.
            for (int i = puflar.Count - 1; i >= 0; i--)
            {
                Puf q = puflar[i];
                // With omur 0.5 at 60 fps, t grows 0.0333 per frame and the puff is removed after
                // 30 frames.
                q.t += dt / q.omur;
                if (q.t >= 1)
                {
                    puflar.RemoveAt(i);
                    continue;
                }
                // Exponential drag keeps the slowdown independent of frame rate: after one second
                // only e^-5.5 ≈ 0.4% of the velocity remains. A small upward lift of 0.5 per
                // second squared is then added.
                q.v *= Mathf.Exp(-dt * 5.5f);
                q.v.y += 0.5f * dt;
                q.p += q.v * dt;
                q.don += q.donHiz * dt;
            }
            Ciz();
        }

        void Ciz()
        {
            tv.Clear();
            tuv.Clear();
            tc.Clear();
            ti.Clear();
            Transform tr = kam.transform;
            Vector3 sag = tr.right;
            Vector3 ust = tr.up;
            // Points from the scene toward the camera.
            Vector3 ileri = -tr.forward;
            foreach (Puf q in puflar)
            {
                // Ease-out genişleme, sonda küçülme ve solma
                float t = q.t;
                // Eases from 0 to 1 over the first 45% of life; at t=0.225, x = 1-0.5³ = 0.875.
                // Width therefore grows from 0.45·boy to buyu·boy.
                float x = 1 - Mathf.Pow(1 - Mathf.Clamp01(t / 0.45f), 3);
                float genislik = q.boy * (0.45f + (q.buyu - 0.45f) * x);
                float sm = genislik * (1 - 0.85f * Gecis(0.55f, 1, t));
                // Fades in over the first 5% and out over the last 20%; nearly invisible puffs
                // emit no geometry.
                float alf = q.alfa * Mathf.Clamp01(t / 0.05f) * (1 - Gecis(0.8f, 1, t));
                if (alf <= 0.003f) continue;
                float a = q.don * Mathf.Deg2Rad;
                float c = Mathf.Cos(a);
                float sn = Mathf.Sin(a);
                // Half-axes in the camera plane rotated by don, so corners m±r1±r2 span a square
                // of side 2·sm.
                Vector3 r1 = (sag * c + ust * sn) * sm;
                Vector3 r2 = (-sag * sn + ust * c) * sm;
                // Puf kameraya doğru biraz öne alınır
                Vector3 m = q.p + ileri * (sm * 0.35f);
                int b = tv.Count;
                tv.Add(m - r1 - r2);
                tv.Add(m + r1 - r2);
                tv.Add(m + r1 + r2);
                tv.Add(m - r1 + r2);
                tuv.Add(new Vector2(0, 0));
                tuv.Add(new Vector2(1, 0));
                tuv.Add(new Vector2(1, 1));
                tuv.Add(new Vector2(0, 1));
                Color col = new Color(q.ton, q.ton, q.ton, alf);
                tc.Add(col);
                tc.Add(col);
                tc.Add(col);
                tc.Add(col);
                // Two triangles, 0-1-2 and 0-2-3, cover the quad.
                ti.Add(b);
                ti.Add(b + 1);
                ti.Add(b + 2);
                ti.Add(b);
                ti.Add(b + 2);
                ti.Add(b + 3);
            }
            // When no puff is visible the mesh keeps its old contents but is not submitted.
            if (tv.Count == 0) return;
            mesh.Clear();
            mesh.SetVertices(tv);
            mesh.SetUVs(0, tuv);
            mesh.SetColors(tc);
            mesh.SetTriangles(ti, 0);
            // Vertices are already in world space and drawn with an identity matrix, so bounds
            // must follow them for culling.
            mesh.RecalculateBounds();
            RenderParams rp = new RenderParams(malz)
            {
                shadowCastingMode = ShadowCastingMode.Off,
                receiveShadows = false,
            };
            // RenderMesh draws for the current frame only, which is why Ciz runs from every
            // LateUpdate.
            Graphics.RenderMesh(in rp, mesh, 0, Matrix4x4.identity);
        }

        /// <summary>
        /// Smoothstep: 0 at or below a, 1 at or above b, e.g. Gecis(0.8, 1, 0.9) = 0.5.
        /// </summary>
        static float Gecis(float a, float b, float x)
        {
            x = Mathf.Clamp01((x - a) / (b - a));
            return x * x * (3 - 2 * x);
        }

        /// <summary>
        /// Reports the live puff count, leaves excluded.
        /// </summary>
        public string Durum => $"puf {puflar.Count}";
    }
}
