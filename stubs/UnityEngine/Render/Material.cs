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
        readonly HashSet<string> anahtar = new HashSet<string>();
        int sira = -1;

        public Material(Shader shader) { this.shader = shader; name = ""; }

        // A copy: shader, name, properties, keywords, queue and instancing.
        public Material(Material source)
        {
            shader = source.shader; name = source.name; sira = source.sira; enableInstancing = source.enableInstancing; globalIlluminationFlags = source.globalIlluminationFlags;
            foreach (var kv in source.ozellik) ozellik[kv.Key] = kv.Value;
            anahtar.UnionWith(source.anahtar);
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        // -1 uses the shader's queue, which for the stand-in's shaders is Geometry (2000).
        public int renderQueue { get => sira < 0 ? 2000 : sira; set => sira = value; }

        // Only properties set on the material exist: the stand-in's shaders declare none.
        public bool HasProperty(int nameID) => ozellik.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => ozellik[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => ozellik[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => ozellik.TryGetValue(nameID, out var v) && v is Color c ? c : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetVector(int nameID, Vector4 value) => ozellik[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => ozellik[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public void EnableKeyword(string keyword) => anahtar.Add(keyword);
        public void DisableKeyword(string keyword) => anahtar.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => anahtar.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, object> ozellik = new Dictionary<int, object>();

        public void Clear() => ozellik.Clear();
        public void SetColor(int nameID, Color value) => ozellik[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
    }
}
