// Stand-in for the Unity engine (UnityEngine): Transform — hierarchy and local/world poses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 yerelKonum;
        internal Quaternion yerelDonus = Quaternion.identity;
        internal Vector3 yerelOlcek = Vector3.one;
        internal Transform ebeveyn;
        internal List<Transform> cocuklar = new List<Transform>();

        protected Transform() { }

        public Transform parent => ebeveyn;
        public int childCount => cocuklar.Count;
        public Transform GetChild(int index) => cocuklar[index];
        public IEnumerator GetEnumerator() { for (int i = 0; i < cocuklar.Count; i++) yield return cocuklar[i]; }

        public void SetAsFirstSibling()
        {
            // A root object keeps its place here; Unity moves it to the top of the scene's root
            // list.
            if (ebeveyn is null) return;
            ebeveyn.cocuklar.Remove(this);
            ebeveyn.cocuklar.Insert(0, this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t.ebeveyn) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, ebeveyn)) return;
            for (var t = p; t is not null; t = t.ebeveyn)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child."); return; }
            bool once = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            ebeveyn?.cocuklar.Remove(this);
            ebeveyn = p;
            p?.cocuklar.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; yerelOlcek = p is null ? ws : Bol(ws, p.lossyScale); }
            if (once != go.activeInHierarchy) Yasam.EtkinlikDegisti(go, !once);
        }

        public Vector3 localPosition { get => yerelKonum; set => yerelKonum = value; }
        public Quaternion localRotation { get => yerelDonus; set => yerelDonus = value; }
        public Vector3 localScale { get => yerelOlcek; set => yerelOlcek = value; }

        public Vector3 position
        {
            get => ebeveyn is null ? yerelKonum : ebeveyn.TransformPoint(yerelKonum);
            set => yerelKonum = ebeveyn is null ? value : ebeveyn.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ebeveyn is null ? yerelDonus : ebeveyn.rotation * yerelDonus;
            set => yerelDonus = ebeveyn is null ? value : Quaternion.Inverse(ebeveyn.rotation) * value;
        }
        /// <summary>
        /// Read-only in this stub, unlike Unity's eulerAngles, which can also be set.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => ebeveyn is null ? yerelOlcek : Vector3.Scale(ebeveyn.lossyScale, yerelOlcek);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(yerelKonum, yerelDonus, yerelOlcek);
                return ebeveyn is null ? m : ebeveyn.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) yerelDonus = yerelDonus * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = yerelDonus * Vector3.Scale(position, yerelOlcek) + yerelKonum;
            return ebeveyn is null ? p : ebeveyn.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = ebeveyn is null ? position : ebeveyn.InverseTransformPoint(position);
            return Bol(Quaternion.Inverse(yerelDonus) * (p - yerelKonum), yerelOlcek);
        }
        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = yerelDonus * Vector3.Scale(vector, yerelOlcek);
            return ebeveyn is null ? v : ebeveyn.TransformVector(v);
        }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = ebeveyn is null ? vector : ebeveyn.InverseTransformVector(vector);
            return Bol(Quaternion.Inverse(yerelDonus) * v, yerelOlcek);
        }

        static Vector3 Bol(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }
}
