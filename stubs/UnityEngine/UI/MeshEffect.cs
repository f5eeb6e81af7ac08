// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): UIVertex, VertexHelper and the UI mesh effects.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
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

        public void Clear() { koseler.Clear(); ucgenler.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = koseler[i];
        public void SetUIVertex(UIVertex vertex, int i) => koseler[i] = vertex;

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

    /// <summary>Kept settings: the stand-in builds no UI meshes, so no effect is ever asked to modify one.</summary>
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);

        public override void ModifyMesh(VertexHelper vh) { }
    }
}
