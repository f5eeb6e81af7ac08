// Stand-in for the Unity engine (UnityEngine): Mesh as data (vertices, attributes, sub-meshes, bounds), copied in and out as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
    }

    public sealed class Mesh : Object
    {
        internal Vector3[] kV = new Vector3[0];
        Vector3[] kN = new Vector3[0];
        Vector2[] kUV = new Vector2[0];
        Color[] kC = new Color[0];
        BoneWeight[] kBW = new BoneWeight[0];
        Matrix4x4[] kBP = new Matrix4x4[0];
        List<int[]> alt = new List<int[]> { new int[0] };
        int surum;
        Izgara izgara;

        // Every stand-in mesh stays readable.
        public bool isReadable => true;
        public Bounds bounds { get; set; }

        static T[] Kopya<T>(IList<T> l, int bas = 0, int boy = -1)
        {
            if (l == null) return new T[0];
            var a = new T[boy < 0 ? l.Count - bas : boy];
            for (int i = 0; i < a.Length; i++) a[i] = l[bas + i];
            return a;
        }
        void Degisti() => surum++;

        public Vector3[] vertices { get => Kopya(kV); set { kV = Kopya(value); Degisti(); } }
        public Vector3[] normals { get => Kopya(kN); set => kN = Kopya(value); }
        public Vector2[] uv { get => Kopya(kUV); set => kUV = Kopya(value); }
        public Color[] colors { get => Kopya(kC); set => kC = Kopya(value); }
        public BoneWeight[] boneWeights { get => Kopya(kBW); set => kBW = Kopya(value); }
        public Matrix4x4[] bindposes { get => Kopya(kBP); set => kBP = Kopya(value); }

        // All sub-meshes' triangles in one array; setting it makes one sub-mesh and recalculates the bounds.
        public int[] triangles
        {
            get { var l = new List<int>(); foreach (var t in alt) l.AddRange(t); return l.ToArray(); }
            // As in SetTriangles, indices are not checked against the vertex count here, while
            // Unity rejects triangles that point past the vertices; the collision grid later drops
            // any triangle with such an index.
            set { alt.Clear(); alt.Add(Kopya(value)); Degisti(); RecalculateBounds(); }
        }

        public int subMeshCount
        {
            get => alt.Count;
            set { while (alt.Count > Mathf.Max(value, 0)) alt.RemoveAt(alt.Count - 1); while (alt.Count < value) alt.Add(new int[0]); Degisti(); }
        }

        public void SetVertices(IList<Vector3> inVertices, int start = 0, int length = -1) { kV = Kopya(inVertices, start, length); Degisti(); }
        public void SetNormals(IList<Vector3> inNormals, int start = 0, int length = -1) => kN = Kopya(inNormals, start, length);
        public void SetColors(IList<Color> inColors, int start = 0, int length = -1) => kC = Kopya(inColors, start, length);
        /// <summary>
        /// Only channel 0 is stored and any other channel is silently ignored, unlike Unity, which
        /// keeps UV channels 0 to 7, so GetUVs-style reads of a higher channel have nothing behind
        /// them.
        /// </summary>
        public void SetUVs(int channel, IList<Vector2> uvs, int start = 0, int length = -1) { if (channel == 0) kUV = Kopya(uvs, start, length); }

        public void SetTriangles(IList<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= alt.Count) throw new IndexOutOfRangeException("Mesh.SetTriangles: sub-mesh index out of range");
            var t = Kopya(triangles);
            for (int i = 0; i < t.Length; i++) t[i] += baseVertex;
            alt[submesh] = t;
            Degisti();
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) => Kopya(alt[submesh]);

        /// <summary>
        /// keepVertexLayout is ignored, since the stub keeps no vertex layout; bindposes are left
        /// in place.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            kV = new Vector3[0]; kN = new Vector3[0]; kUV = new Vector2[0]; kC = new Color[0]; kBW = new BoneWeight[0];
            alt.Clear(); alt.Add(new int[0]);
            bounds = default;
            Degisti();
        }

        /// <summary>
        /// Empty in this stub; in Unity it only hints that the GPU buffers will be updated often,
        /// which has no effect when nothing is drawn.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (kV.Length == 0) { bounds = default; return; }
            Vector3 mn = kV[0], mx = kV[0];
            foreach (var v in kV) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        // Each vertex gets the area-weighted sum of its faces' normals; a face's front is Cross(b - a, c - a).
        public void RecalculateNormals()
        {
            var n = new Vector3[kV.Length];
            foreach (var t in alt)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(kV[t[i + 1]] - kV[t[i]], kV[t[i + 2]] - kV[t[i]]);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            kN = n;
        }

        // Nothing reads tangents back and nothing is drawn, so none are kept.
        public void RecalculateTangents() { }

        // The collision view of the mesh, rebuilt after its vertices or triangles change: all triangles, their local
        // bounds and a grid over local x/z holding the triangles that cross each cell.
        internal Izgara Izgara()
        {
            if (izgara == null || izgara.surum != surum) izgara = new Izgara(this, surum);
            return izgara;
        }

        internal List<int[]> AltUcgenler => alt;
    }

    internal sealed class Izgara
    {
        internal readonly int surum;
        internal readonly int[] ucgen;
        internal readonly Bounds sinir;
        readonly int nx, nz;
        readonly float x0, z0, hx, hz;
        readonly List<int>[] hucre;
        readonly int[] damga;
        int sorgu;

        internal Izgara(Mesh m, int surum)
        {
            this.surum = surum;
            var v = m.kV;
            var l = new List<int>();
            foreach (var t in m.AltUcgenler)
                for (int i = 0; i + 2 < t.Length; i += 3)
                    if (t[i] < v.Length && t[i + 1] < v.Length && t[i + 2] < v.Length) { l.Add(t[i]); l.Add(t[i + 1]); l.Add(t[i + 2]); }
            ucgen = l.ToArray();
            int n = ucgen.Length / 3;
            damga = new int[n];
            Vector3 mn = Vector3.zero, mx = Vector3.zero;
            for (int i = 0; i < ucgen.Length; i++) { var p = v[ucgen[i]]; if (i == 0) mn = mx = p; mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p); }
            sinir = new Bounds((mn + mx) * 0.5f, mx - mn);
            int k = Mathf.Clamp((int)Mathf.Sqrt(n / 2f), 1, 128);
            nx = nz = k; x0 = mn.x; z0 = mn.z;
            hx = Mathf.Max((mx.x - mn.x) / k, 1e-6f); hz = Mathf.Max((mx.z - mn.z) / k, 1e-6f);
            hucre = new List<int>[k * k];
            for (int u = 0; u < n; u++)
            {
                Vector3 a = v[ucgen[u * 3]], b = v[ucgen[u * 3 + 1]], c = v[ucgen[u * 3 + 2]];
                int i0 = X(Mathf.Min(a.x, Mathf.Min(b.x, c.x))), i1 = X(Mathf.Max(a.x, Mathf.Max(b.x, c.x)));
                int j0 = Z(Mathf.Min(a.z, Mathf.Min(b.z, c.z))), j1 = Z(Mathf.Max(a.z, Mathf.Max(b.z, c.z)));
                for (int i = i0; i <= i1; i++)
                    for (int j = j0; j <= j1; j++) (hucre[i * nz + j] ??= new List<int>()).Add(u);
            }
        }

        int X(float x) => Mathf.Clamp((int)Mathf.Floor((x - x0) / hx), 0, nx - 1);
        int Z(float z) => Mathf.Clamp((int)Mathf.Floor((z - z0) / hz), 0, nz - 1);

        // Each triangle once, from the cells under a local x/z rectangle.
        internal IEnumerable<int> Hucreler(float xa, float za, float xb, float zb)
        {
            if (ucgen.Length == 0) yield break;
            int q = ++sorgu;
            int i1 = X(xb), j0 = Z(za), j1 = Z(zb);
            for (int i = X(xa); i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                {
                    var h = hucre[i * nz + j];
                    if (h == null) continue;
                    foreach (int u in h) if (damga[u] != q) { damga[u] = q; yield return u; }
                }
        }
    }
}
