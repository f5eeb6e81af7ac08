// Stand-in for the game's Unity scene: blank placeholders holding only what the scripts look up by
// name (camera, player with its bones and tools, hall floor, grinder, drone, heap). Engine scenes are
// not written; this builds the plainest one in code.
using System.Collections.Generic;
using Ogutucu;
using UnityEngine;

namespace Oynatici
{
    static class Sahne
    {
        // The hall floor spans x -22..34, z -30..14. The grinder stands where OyunBaslat puts it (x 23.4,
        // z 2); the heap's pit spans x -17..13, z -24.8..-1, so that the automatic run (-kk_otodeneme), which
        // digs from z -25.3 looking north, finds it too.
        static readonly Vector3 YIGIN = new Vector3(-2f, 0f, -12.9f);
        static readonly Vector2 YIGIN_YARI = new Vector2(15f, 11.9f);
        const float YIGIN_TEPE = 3f, YIGIN_YAMAC = 3f;

        static Material malzeme;

        public static void Kur()
        {
            malzeme = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Bos" };

            var kamera = new GameObject("Main Camera") { tag = "MainCamera" };
            kamera.AddComponent<Camera>();
            kamera.transform.position = new Vector3(0f, 1.7f, -10f);

            var salon = new GameObject("Salon");
            Parca("Zemin", salon.transform, Duzlem(56f, 44f), new Vector3(6f, 0f, -8f));

            var ogutucu = new GameObject("Ogutucu");
            ogutucu.transform.position = new Vector3(23.4f, 0f, 2f);
            Parca("Govde", ogutucu.transform, Kutu(new Vector3(3f, 3f, 2.5f)), new Vector3(0f, 1.5f, 0f));

            var dron = new GameObject("Dron");
            dron.transform.position = YIGIN + new Vector3(0f, 7f, 0f);
            Parca("Dron_Govde", dron.transform, Kutu(new Vector3(0.8f, 0.25f, 0.8f)), new Vector3(0f, -0.2f, 0f));

            var yigin = new GameObject("Yigin");
            var yc = yigin.AddComponent<YiginCizici>();
            yc.yuzeyDeste = 20000;   // about as many bundles a square metre as on a small pit
            var deste = Kutu(new Vector3(0.16f, 0.04f, 0.07f));
            var yaprak = Kutu(new Vector3(0.16f, 0.002f, 0.07f));
            foreach (var k in yc.katman)
                for (int c = 0; c < k.cesit.Length; c++)
                {
                    k.cesit[c].parca = new[] { c == 3 ? yaprak : deste };
                    k.cesit[c].malzeme = new[] { malzeme };
                }
            Parca("Yigin_Dolgu_K0", yigin.transform, Tumsek(YIGIN_YARI, YIGIN_TEPE, YIGIN_YAMAC), YIGIN);

            Oyuncu();
        }

        // The player: an Animator, a skinned body whose right arm the first-person view cuts out, the
        // bones that OyuncuKontrol and ElGorunumu look up, and the tool socket with the three tools.
        static void Oyuncu()
        {
            var oyuncu = new GameObject("Oyuncu");
            oyuncu.AddComponent<Animator>();
            Transform Kemik(string ad, Transform ust, Vector3 yer)
            {
                var t = new GameObject(ad).transform;
                t.SetParent(ust, false);
                t.localPosition = yer;
                return t;
            }
            var kalca = Kemik("Hips", oyuncu.transform, new Vector3(0f, 1f, 0f));
            var omurga = Kemik("Spine", kalca, new Vector3(0f, 0.3f, 0f));
            var boyun = Kemik("Neck", omurga, new Vector3(0f, 0.4f, 0f));
            Kemik("Head", boyun, new Vector3(0f, 0.15f, 0f));
            Kemik("LeftArm", Kemik("LeftShoulder", omurga, new Vector3(-0.1f, 0.35f, 0f)), new Vector3(-0.12f, 0f, 0f));
            var omuz = Kemik("RightShoulder", omurga, new Vector3(0.1f, 0.35f, 0f));
            var kol = Kemik("RightArm", omuz, new Vector3(0.12f, 0f, 0f));
            var onKol = Kemik("RightForeArm", kol, new Vector3(0.28f, 0f, 0f));
            var el = Kemik("RightHand", onKol, new Vector3(0.25f, 0f, 0f));
            var isaret = Kemik("RightHandIndex3", Kemik("RightHandIndex2", Kemik("RightHandIndex1", el,
                new Vector3(0.08f, 0f, 0.02f)), new Vector3(0.03f, 0f, 0f)), new Vector3(0.025f, 0f, 0f));
            Kemik("RightHandThumb2", Kemik("RightHandThumb1", el, new Vector3(0.03f, 0f, 0.04f)), new Vector3(0.03f, 0f, 0f));

            var kemikler = new[] { kol, onKol, el };
            var govde = new GameObject("Govde");
            govde.transform.SetParent(oyuncu.transform, false);
            var smr = govde.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = Kolu(kemikler, oyuncu.transform);
            smr.bones = kemikler;
            smr.rootBone = kalca;
            smr.sharedMaterial = malzeme;

            var soket = Kemik("Alet_Soket", el, new Vector3(0.05f, 0f, 0f));
            Parca("Kurek_Yuk", Parca("Kurek", soket, Kutu(new Vector3(0.05f, 1.2f, 0.05f)), Vector3.zero),
                  Kutu(new Vector3(0.25f, 0.05f, 0.3f)), new Vector3(0f, -0.6f, 0f));
            Parca("Kova_Dolu_Yuzey", Parca("Kova", soket, Kutu(new Vector3(0.3f, 0.3f, 0.3f)), Vector3.zero),
                  Kutu(new Vector3(0.28f, 0.02f, 0.28f)), new Vector3(0f, 0.12f, 0f));
            Parca("Vakum", soket, Kutu(new Vector3(0.12f, 0.9f, 0.12f)), new Vector3(0f, -0.3f, 0f));
        }

        static Transform Parca(string ad, Transform ust, Mesh mesh, Vector3 yer)
        {
            var go = new GameObject(ad);
            go.transform.SetParent(ust, false);
            go.transform.localPosition = yer;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = malzeme;
            return go.transform;
        }

        // A readable box centred on its origin.
        static Mesh Kutu(Vector3 boy)
        {
            var v = new List<Vector3>();
            var tr = new List<int>();
            Vector3 h = boy * 0.5f;
            foreach (var (n, a, b) in new[] {
                (Vector3.right, Vector3.forward, Vector3.up), (Vector3.left, Vector3.up, Vector3.forward),
                (Vector3.up, Vector3.right, Vector3.forward), (Vector3.down, Vector3.forward, Vector3.right),
                (Vector3.forward, Vector3.up, Vector3.right), (Vector3.back, Vector3.right, Vector3.up) })
            {
                // Each face is wound clockwise seen from outside, as Unity's front faces are.
                Vector3 m = Vector3.Scale(n, h), u = Vector3.Scale(a, h), w = Vector3.Scale(b, h);
                int i = v.Count;
                v.Add(m - u - w); v.Add(m - u + w); v.Add(m + u + w); v.Add(m + u - w);
                tr.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            return Bitir(new Mesh { name = "Kutu" }, v, tr);
        }

        // A flat floor facing up, centred on its origin.
        static Mesh Duzlem(float x, float z)
        {
            var v = new List<Vector3> { new Vector3(-x / 2, 0, -z / 2), new Vector3(-x / 2, 0, z / 2),
                                        new Vector3(x / 2, 0, z / 2), new Vector3(x / 2, 0, -z / 2) };
            return Bitir(new Mesh { name = "Zemin" }, v, new List<int> { 0, 1, 2, 0, 2, 3 });
        }

        // The full heap: a flat-topped mound of height h over a pit of half-size r whose floor is the
        // origin, rising from the pit's edge over a slope of width yamac.
        static Mesh Tumsek(Vector2 r, float h, float yamac)
        {
            const int N = 40;
            var v = new List<Vector3>();
            var tr = new List<int>();
            for (int j = 0; j <= N; j++)
                for (int i = 0; i <= N; i++)
                {
                    float x = (i / (float)N * 2f - 1f) * r.x, z = (j / (float)N * 2f - 1f) * r.y;
                    float kenar = Mathf.Min(r.x - Mathf.Abs(x), r.y - Mathf.Abs(z));
                    v.Add(new Vector3(x, h * Mathf.Clamp01(kenar / yamac), z));
                }
            for (int j = 0; j < N; j++)
                for (int i = 0; i < N; i++)
                {
                    int a = j * (N + 1) + i, b = a + N + 1;
                    tr.AddRange(new[] { a, b, b + 1, a, b + 1, a + 1 });
                }
            return Bitir(new Mesh { name = "Yigin_Dolgu" }, v, tr);
        }

        // The right arm as three boxes, each bound wholly to its bone.
        static Mesh Kolu(Transform[] kemikler, Transform kok)
        {
            var v = new List<Vector3>();
            var tr = new List<int>();
            var agirlik = new List<BoneWeight>();
            var bind = new Matrix4x4[kemikler.Length];
            for (int k = 0; k < kemikler.Length; k++)
            {
                bind[k] = kemikler[k].worldToLocalMatrix * kok.localToWorldMatrix;
                var kutu = Kutu(new Vector3(0.26f, 0.09f, 0.09f));
                Vector3 merkez = kok.InverseTransformPoint(kemikler[k].TransformPoint(new Vector3(0.13f, 0f, 0f)));
                int ilk = v.Count;
                foreach (var p in kutu.vertices) { v.Add(p + merkez); agirlik.Add(new BoneWeight { boneIndex0 = k, weight0 = 1f }); }
                foreach (int i in kutu.triangles) tr.Add(ilk + i);
            }
            var m = Bitir(new Mesh { name = "Govde" }, v, tr);
            m.boneWeights = agirlik.ToArray();
            m.bindposes = bind;
            return m;
        }

        static Mesh Bitir(Mesh m, List<Vector3> v, List<int> tr)
        {
            m.SetVertices(v);
            m.SetTriangles(tr, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
