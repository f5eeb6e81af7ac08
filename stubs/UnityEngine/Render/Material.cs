// Stand-in for the Unity engine (UnityEngine): Shader, Material and MaterialPropertyBlock as property stores.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> kimlik = new Dictionary<string, int>();

        Shader(string ad) { name = ad; }

        // Any name gives a shader of that name: the stand-in has no shader code to miss.
        public static Shader Find(string name) => name == null ? null : new Shader(name);

        // One stable id per property name, as Unity's.
        public static int PropertyToID(string name)
        {
            lock (kimlik)
            {
                if (!kimlik.TryGetValue(name, out int id)) kimlik[name] = id = kimlik.Count + 1;
                return id;
            }
        }
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4 }

    public class Material : Object
    {
        readonly Dictionary<int, object> ozellik = new Dictionary<int, object>();

        public Material(Shader shader) { name = ""; }

        // A copy: name, properties, queue and instancing.
        public Material(Material source)
        {
            name = source.name; renderQueue = source.renderQueue; enableInstancing = source.enableInstancing; globalIlluminationFlags = source.globalIlluminationFlags;
            foreach (var kv in source.ozellik) ozellik[kv.Key] = kv.Value;
        }

        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        // The stand-in's shaders all use the Geometry queue (2000).
        public int renderQueue { get; set; } = 2000;

        // Only properties set on the material exist: the stand-in's shaders declare none.
        public bool HasProperty(int nameID) => ozellik.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => ozellik[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => ozellik[Shader.PropertyToID(name)] = value;
        public Color GetColor(int nameID) => ozellik.TryGetValue(nameID, out var v) && v is Color c ? c : default;
        public void SetVector(string name, Vector4 value) => ozellik[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => ozellik[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => ozellik.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;

        // Keywords pick shader variants; the stand-in has none and nothing reads them back.
        public void EnableKeyword(string keyword) { }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, object> ozellik = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => ozellik[nameID] = value;
    }
}
