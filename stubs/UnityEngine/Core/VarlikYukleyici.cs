// Stand-in for the Unity engine (UnityEngine): Resources and TextAsset, read from the Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => VarlikYukleyici.Yukle(path, typeof(T)) as T;
        /// <summary>
        /// A path that names a single file gives nothing here, because only files under the folder
        /// "path/" match (an empty path gives every resource); Unity's LoadAll returns that one
        /// asset in this case.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => VarlikYukleyici.Hepsi(path, typeof(T)).OfType<T>().ToArray();
        /// <summary>
        /// Only fonts are served: any name gives a Font named after the file name without its
        /// extension, and every other type gives null, while Unity's built-in resources also
        /// include meshes.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => VarlikYukleyici.Gomulu(path, typeof(T)) as T;
    }

    // Loads a file by its kind: .json/.txt/.bytes TextAsset, .wav AudioClip, .shader Shader, .ttf/.otf/.font Font,
    // .mat Material, .prefab GameObject (an asset, outside the scene). One instance per file.
    internal static class VarlikYukleyici
    {
        const string LIT = "Universal Render Pipeline/Lit";
        static readonly Dictionary<string, Object> onbellek = new Dictionary<string, Object>();
        static List<(string kok, string dosya, Type tur)> dosyalar;

        static Type Tur(string uzanti) => uzanti switch
        {
            ".json" or ".txt" or ".bytes" => typeof(TextAsset),
            ".wav" => typeof(AudioClip),
            ".shader" => typeof(Shader),
            ".ttf" or ".otf" or ".font" => typeof(Font),
            ".mat" => typeof(Material),
            ".prefab" => typeof(GameObject),
            _ => null,
        };

        // Every resource file as (path without extension, "/"-separated; full path; type).
        static List<(string kok, string dosya, Type tur)> Dosyalar
        {
            get
            {
                if (dosyalar != null) return dosyalar;
                dosyalar = new List<(string, string, Type)>();
                string d = Path.Combine(AppContext.BaseDirectory, "Resources");
                if (Directory.Exists(d))
                    foreach (string f in Directory.GetFiles(d, "*", SearchOption.AllDirectories))
                    {
                        string u = Path.GetExtension(f);
                        Type t = Tur(u.ToLowerInvariant());
                        string r = Path.GetRelativePath(d, f).Replace('\\', '/');
                        if (t != null) dosyalar.Add((r.Substring(0, r.Length - u.Length), f, t));
                    }
                dosyalar.Sort((a, b) => string.CompareOrdinal(a.kok, b.kok));
                return dosyalar;
            }
        }

        internal static Object Yukle(string yol, Type tur)
        {
            foreach (var x in Dosyalar)
                if (string.Equals(x.kok, yol, StringComparison.OrdinalIgnoreCase) && tur.IsAssignableFrom(x.tur)) return Ac(x);
            return null;
        }

        internal static IEnumerable<Object> Hepsi(string klasor, Type tur)
        {
            string on = klasor.Trim('/');
            foreach (var x in Dosyalar)
                if ((on.Length == 0 || x.kok.StartsWith(on + "/", StringComparison.OrdinalIgnoreCase)) && tur.IsAssignableFrom(x.tur)
                    && Ac(x) is Object o) yield return o;
        }

        internal static Object Gomulu(string yol, Type tur)
        {
            if (!tur.IsAssignableFrom(typeof(Font))) return null;
            string ad = Path.GetFileNameWithoutExtension(yol);
            if (!onbellek.TryGetValue("gomulu:" + ad, out var o)) onbellek["gomulu:" + ad] = o = new Font(ad);
            return o;
        }

        static Object Ac((string kok, string dosya, Type tur) x)
        {
            if (onbellek.TryGetValue(x.dosya, out var o)) return o;
            string ad = Path.GetFileName(x.kok);
            try
            {
                // Only text assets get a file's full content: a .mat always becomes a new material
                // on the Lit shader and its content is ignored, a font or shader file is never
                // read, and a clip gets only its length, channels and rate from the header with no
                // sample data, unlike the assets Unity loads.
                if (x.tur == typeof(TextAsset)) o = new TextAsset(File.ReadAllText(x.dosya)) { name = ad };
                else if (x.tur == typeof(AudioClip)) o = Ses(ad, x.dosya);
                else if (x.tur == typeof(Shader)) o = Shader.Find(x.kok);
                else if (x.tur == typeof(Font)) o = new Font(ad);
                else if (x.tur == typeof(Material)) o = new Material(Shader.Find(LIT)) { name = ad };
                else o = Kalip(File.ReadAllLines(x.dosya));
            }
            catch (Exception e) { Debug.LogWarning("Resources: " + x.kok + ": " + e.Message); }
            return onbellek[x.dosya] = o;
        }

        // The length comes from the header: data bytes / (channels × bytes per sample).
        static AudioClip Ses(string ad, string yol)
        {
            using var r = new BinaryReader(File.OpenRead(yol));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") return null;
            r.ReadBytes(8);
            int kanal = 1, hiz = 44100, bit = 16;
            while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                uint boy = r.ReadUInt32();
                long son = r.BaseStream.Position + boy + (boy & 1);
                if (id == "fmt ") { r.ReadInt16(); kanal = Math.Max(1, (int)r.ReadInt16()); hiz = r.ReadInt32(); r.ReadBytes(6); bit = Math.Max(8, (int)r.ReadInt16()); }
                else if (id == "data") return AudioClip.Create(ad, (int)Math.Max(1, boy / (kanal * bit / 8)), kanal, hiz, false);
                r.BaseStream.Position = son;
            }
            return null;
        }

        // PNG: IHDR width and height; JPEG: the first start-of-frame segment.
        // .prefab: "path [sx sy sz [px py pz]]" per line; the first line is the root. A size gives a box mesh and a material.
        static GameObject Kalip(string[] satirlar)
        {
            GameObject kok = null;
            foreach (string s in satirlar)
            {
                string l = s.Trim();
                if (l.Length == 0 || l[0] == '#') continue;
                string[] p = l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string[] yol = p[0].Split('/', StringSplitOptions.RemoveEmptyEntries);
                GameObject go;
                if (kok is null) go = kok = new GameObject(yol[yol.Length - 1], false, typeof(Transform));
                else
                {
                    go = kok;
                    for (int i = yol.Length > 1 && yol[0] == kok.ad ? 1 : 0; i < yol.Length; i++) go = Cocuk(go, yol[i]);
                }
                float F(int k) => float.Parse(p[k], CultureInfo.InvariantCulture);
                if (p.Length >= 4) Kutu(go, new Vector3(F(1), F(2), F(3)));
                if (p.Length >= 7) go.transform.localPosition = new Vector3(F(4), F(5), F(6));
            }
            return kok;
        }

        static GameObject Cocuk(GameObject ust, string ad)
        {
            foreach (var t in ust.donusum.cocuklar) if (t.go.ad == ad) return t.go;
            var g = new GameObject(ad, false, typeof(Transform));
            g.transform.SetParent(ust.transform, false);
            return g;
        }

        // A box centred on the origin; each face's triangles run clockwise seen from outside (Unity's front face).
        static void Kutu(GameObject go, Vector3 boy)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            Vector3 h = boy * 0.5f;
            void Yuz(Vector3 n, Vector3 u, Vector3 w) // cross(u, w) == n
            {
                int i = v.Count;
                Vector3 c = Vector3.Scale(n, h), a = Vector3.Scale(u, h), b = Vector3.Scale(w, h);
                v.Add(c - a - b); v.Add(c - a + b); v.Add(c + a + b); v.Add(c + a - b);
                t.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
            }
            Vector3 x = Vector3.right, y = Vector3.up, z = Vector3.forward;
            Yuz(x, y, z); Yuz(-x, z, y); Yuz(y, z, x); Yuz(-y, x, z); Yuz(z, x, y); Yuz(-z, y, x);
            var mesh = new Mesh { name = go.ad, vertices = v.ToArray(), triangles = t.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(LIT)) { name = go.ad };
        }
    }
}
