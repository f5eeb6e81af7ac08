// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): UIVertex, VertexHelper and the UI mesh effects.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero, uv1 = Vector4.zero
        };
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI mesh: vertices and triangle indices.</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> koseler = new List<UIVertex>();
        readonly List<int> ucgenler = new List<int>();

        public int currentVertCount => koseler.Count;
        public int currentIndexCount => ucgenler.Count;

        public void Clear() { koseler.Clear(); ucgenler.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = koseler[i];
        public void SetUIVertex(UIVertex vertex, int i) => koseler[i] = vertex;
        public void AddVert(UIVertex v) => koseler.Add(v);

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            koseler.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { ucgenler.Add(idx0); ucgenler.Add(idx1); ucgenler.Add(idx2); }

        /// <summary>The mesh as a triangle list, three vertices per triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in ucgenler) stream.Add(koseler[i]);
        }

        /// <summary>Replaces the mesh with a triangle list.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            Clear();
            koseler.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) ucgenler.Add(i);
        }

        public void Dispose() => Clear();
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>A copy of the mesh under it, moved by effectDistance, in effectColor.</summary>
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var akis = new List<UIVertex>();
            vh.GetUIVertexStream(akis);
            var cikis = new List<UIVertex>(akis.Count * 2);
            foreach (var k in akis)
            {
                var v = k;
                v.position += new Vector3(effectDistance.x, effectDistance.y, 0f);
                Color32 c = effectColor;
                if (useGraphicAlpha) c.a = (byte)(c.a * k.color.a / 255);
                v.color = c;
                cikis.Add(v);
            }
            cikis.AddRange(akis);
            vh.AddUIVertexTriangleStream(cikis);
        }
    }
}
