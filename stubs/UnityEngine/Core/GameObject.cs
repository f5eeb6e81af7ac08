// Stand-in for the Unity engine (UnityEngine): GameObject — components, activation, layer and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> sahne = new List<GameObject>(); // live scene objects, in creation order
        internal readonly List<Component> bilesenler = new List<Component>();      // the Transform first
        internal Transform donusum;
        internal bool aktif = true, sahnede;

        public GameObject(string name, params Type[] components) : this(name, true, typeof(Transform))
        {
            foreach (var t in components) AddComponent(t);
        }

        // An asset (sahnede false) is not in the scene: not found, gets no messages.
        internal GameObject(string ad, bool sahnede, Type donusumTuru)
        {
            this.ad = ad;
            donusum = (Transform)Activator.CreateInstance(donusumTuru, true);
            donusum.go = this;
            bilesenler.Add(donusum);
            if (sahnede) { this.sahnede = true; sahne.Add(this); }
        }

        public Transform transform => donusum;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => aktif;
        public bool activeInHierarchy => aktif && (donusum.ebeveyn is null || donusum.ebeveyn.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == aktif) return;
            bool once = activeInHierarchy;
            aktif = value;
            if (once != activeInHierarchy) Yasam.EtkinlikDegisti(this, !once);
        }

        /// <summary>
        /// Only an exact name matches here, unlike Unity, where a name containing '/' is followed
        /// as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in sahne) if (go.ad == name && go.activeInHierarchy) return go;
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent g in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (Bilesen(g.m_Type0) is null) AddComponent(g.m_Type0);
            if (typeof(Transform).IsAssignableFrom(componentType)) return DonusumDegistir(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            bilesenler.Add(c);
            if (sahnede && c is MonoBehaviour b) Yasam.Ekle(b);
            return c;
        }

        // A Transform subclass (RectTransform) takes the place of the Transform: same parent, children, index and pose.
        Transform DonusumDegistir(Type tur)
        {
            Transform eski = donusum;
            if (eski.GetType() == tur) return eski;
            var yeni = (Transform)Activator.CreateInstance(tur, true);
            yeni.go = this;
            yeni.yerelKonum = eski.yerelKonum; yeni.yerelDonus = eski.yerelDonus; yeni.yerelOlcek = eski.yerelOlcek;
            yeni.ebeveyn = eski.ebeveyn;
            if (eski.ebeveyn is not null) eski.ebeveyn.cocuklar[eski.ebeveyn.cocuklar.IndexOf(eski)] = yeni;
            yeni.cocuklar = eski.cocuklar;
            foreach (var c in yeni.cocuklar) c.ebeveyn = yeni;
            eski.cocuklar = new List<Transform>();
            eski.yok = true;
            bilesenler[0] = donusum = yeni;
            return yeni;
        }

        internal Component Bilesen(Type t)
        {
            foreach (var c in bilesenler) if (t.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in bilesenler) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] l = GetComponentsInChildren<T>(includeInactive);
            return l.Length > 0 ? l[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Topla(l, includeInactive, true);
            return l.ToArray();
        }

        void Topla<T>(List<T> l, bool pasif, bool ilk)
        {
            if (!pasif && !(ilk ? activeInHierarchy : aktif)) return;
            foreach (var c in bilesenler) if (c is T t) l.Add(t);
            foreach (var t in donusum.cocuklar) t.go.Topla(l, pasif, false);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = donusum; t is not null; t = t.ebeveyn)
                if (t.go.activeInHierarchy && t.go.GetComponent<T>() is T c) return c;
            return default;
        }
    }
}
