// Stand-in for the Unity engine (UnityEngine): Object — identity, destruction, cloning and finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0 }

    public class Object
    {
        internal string ad = "";
        internal bool yok; // destroyed

        public string name
        {
            get => this is Component c && c.go is not null ? c.go.ad : ad;
            set { if (this is Component c && c.go is not null) c.go.ad = value; else ad = value; }
        }

        // Unity's rule: a reference that is not null compares by identity; against null, a destroyed object counts as null.
        static bool Esit(Object a, Object b)
        {
            if (a is null) return b is null || b.yok;
            if (b is null) return a.yok;
            return ReferenceEquals(a, b);
        }
        public static implicit operator bool(Object exists) => !Esit(exists, null);
        public static bool operator ==(Object x, Object y) => Esit(x, y);
        public static bool operator !=(Object x, Object y) => !Esit(x, y);
        public override bool Equals(object other) => (other is null || other is Object) && Esit(this, other as Object);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => yok ? "null" : name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0f) { if (obj is not null) Yasam.Sil(obj, t); }
        public static void DontDestroyOnLoad(Object target) { } // one scene only: nothing is unloaded

        public static T Instantiate<T>(T original) where T : Object => Kopya(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Kopya(original, (position, rotation));

        public static T FindFirstObjectByType<T>() where T : Object => Bul<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Bul<T>().ToArray();

        static IEnumerable<T> Bul<T>() where T : Object
        {
            foreach (var go in GameObject.sahne)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.bilesenler) if (c is T t) yield return t;
            }
        }

        // ── Instantiate: new objects and components, serialized fields copied, references into the source remapped ──
        static T Kopya<T>(T asil, (Vector3 p, Quaternion r)? poz) where T : Object
        {
            GameObject kaynak = asil as GameObject ?? (asil as Component)?.go;
            if (kaynak is null)
            {
                // An Object that is neither a GameObject nor a Component is cloned as a shallow
                // copy, so lists, arrays and other references in its fields are shared with the
                // original; Unity copies the serialized data instead.
                var k = (Object)asil.MemberwiseClone();
                k.ad = asil.ad + "(Clone)";
                return (T)k;
            }
            var harita = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject kok = Kur(kaynak, harita);
            kok.ad = kaynak.ad + "(Clone)";
            foreach (var cift in harita) AlanKopyala(cift.Key, cift.Value, harita);
            if (poz.HasValue) { kok.donusum.yerelKonum = poz.Value.p; kok.donusum.yerelDonus = poz.Value.r; }
            Yasam.SahneyeAl(kok);
            return (T)harita[asil];
        }

        static GameObject Kur(GameObject k, Dictionary<Object, Object> h)
        {
            var g = new GameObject(k.ad, false, k.donusum.GetType()) { layer = k.layer, tag = k.tag, aktif = k.aktif };
            h[k] = g;
            h[k.donusum] = g.donusum;
            foreach (var c in k.bilesenler)
            {
                if (c is Transform) continue;
                var y = (Component)Activator.CreateInstance(c.GetType(), true);
                y.go = g;
                g.bilesenler.Add(y);
                h[c] = y;
            }
            foreach (var t in k.donusum.cocuklar)
            {
                var cg = Kur(t.go, h);
                cg.donusum.ebeveyn = g.donusum;
                g.donusum.cocuklar.Add(cg.donusum);
            }
            return g;
        }

        static void AlanKopyala(Object k, Object y, Dictionary<Object, Object> h)
        {
            if (k is GameObject) return;
            if (k is Transform kt) { var yt = (Transform)y; yt.yerelKonum = kt.yerelKonum; yt.yerelDonus = kt.yerelDonus; yt.yerelOlcek = kt.yerelOlcek; }
            if (k is Behaviour kb) ((Behaviour)y).acik = kb.acik;
            for (Type t = k.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                // Engine stand-in components keep all their state; game scripts only what Unity serializes.
                bool motor = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (motor || Serilesir(f)) f.SetValue(y, Esle(f.GetValue(k), h));
            }
        }

        static bool Serilesir(FieldInfo f)
        {
            Type t = f.FieldType;
            // Only public fields pass this test; Unity also copies private fields marked
            // SerializeField, which keep their constructor values in this stub's clone.
            return f.IsPublic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface
                && (!t.IsGenericType || t.GetGenericTypeDefinition() == typeof(List<>))
                && (!t.IsClass || t == typeof(string) || t.IsArray || t.IsGenericType || t.IsSerializable || typeof(Object).IsAssignableFrom(t));
        }

        static object Esle(object v, Dictionary<Object, Object> h)
        {
            if (v is Object o) return h.TryGetValue(o, out var y) ? y : v;
            if (v is Array a && a.Rank == 1)
            {
                var b = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < b.Length; i++) b.SetValue(Esle(a.GetValue(i), h), i);
                return b;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var yeni = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) yeni.Add(Esle(x, h));
                return yeni;
            }
            // An instance of a Serializable class is returned as is, so the clone and the source
            // share it; Unity gives the clone its own copy.
            return v;
        }
    }

    public class ScriptableObject : Object { }
}
