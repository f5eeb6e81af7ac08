// Stand-in for the Unity engine (UnityEngine): MeshFilter, the renderers and Graphics' draw calls (nothing is drawn).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] malz = new Material[0];
        Dictionary<int, object> blok;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => malz.Length > 0 ? malz[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])malz.Clone(); set => malz = value == null ? new Material[0] : (Material[])value.Clone(); }

        // The world box of the mesh's bounds through the transform.
        public Bounds bounds
        {
            get
            {
                Bounds? b = YerelSinir();
                return b.HasValue ? Collider.Donustur(Matris, b.Value.center, b.Value.size) : new Bounds(transform.position, Vector3.zero);
            }
        }
        internal virtual Bounds? YerelSinir() => null;
        internal virtual Matrix4x4 Matris => transform.localToWorldMatrix;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => blok = properties == null ? null : new Dictionary<int, object>(properties.ozellik);
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.ozellik = blok == null ? new Dictionary<int, object>() : new Dictionary<int, object>(blok);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? YerelSinir() { var mf = GetComponent<MeshFilter>(); return mf && mf.sharedMesh ? mf.sharedMesh.bounds : (Bounds?)null; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Bounds? yerel;
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        /// <summary>
        /// Stored but never read: bounds here always come from localBounds, while Unity recomputes
        /// the skinned bounds every frame when this is true.
        /// </summary>
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get => yerel ?? (sharedMesh ? sharedMesh.bounds : default); set => yerel = value; }

        // Skinned bounds are taken relative to the root bone (or the renderer's own transform).
        internal override Bounds? YerelSinir() => sharedMesh || yerel.HasValue ? localBounds : (Bounds?)null;
        internal override Matrix4x4 Matris => rootBone ? rootBone.localToWorldMatrix : transform.localToWorldMatrix;
    }

    public struct RenderParams
    {
        public RenderParams(Material mat) : this() { material = mat; }
        public Material material { get; set; }
        public int layer { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public MaterialPropertyBlock matProps { get; set; }
    }

    // The stand-in has no GPU: draw calls are accepted and dropped.
    public static class Graphics
    {
        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }
        public static void RenderMeshInstanced<T>(in RenderParams rparams, Mesh mesh, int submeshIndex, T[] instanceData, int instanceCount = -1, int startInstance = 0) where T : unmanaged { }
        public static void RenderMeshInstanced<T>(in RenderParams rparams, Mesh mesh, int submeshIndex, List<T> instanceData, int instanceCount = -1, int startInstance = 0) where T : unmanaged { }
    }
}
