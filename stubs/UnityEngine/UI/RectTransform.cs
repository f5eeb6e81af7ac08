// Stand-in for the Unity engine (UnityEngine): RectTransform, a UI rectangle laid out in its parent's rect.
namespace UnityEngine
{
    /// <summary>
    /// rect comes from the parent's rect (a root screen-space Canvas: the screen in canvas units), the anchors,
    /// the pivot and sizeDelta. anchoredPosition is the pivot's offset from the anchor point and is kept in step
    /// with localPosition: a changed parent rect moves localPosition, a changed localPosition moves anchoredPosition.
    /// </summary>
    public class RectTransform : Transform
    {
        Vector2 amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        Vector2 boyut = new Vector2(100f, 100f), konum, yazilan;
        bool yazildi;

        public Vector2 anchorMin { get => amin; set { Esitle(); amin = value; Degisti(); } }
        public Vector2 anchorMax { get => amax; set { Esitle(); amax = value; Degisti(); } }
        public Vector2 pivot { get => piv; set { Esitle(); piv = value; Degisti(); } }
        public Vector2 sizeDelta { get => boyut; set { Esitle(); boyut = value; Degisti(); } }
        public Vector2 anchoredPosition { get { Esitle(); return konum; } set { Esitle(); konum = value; Yaz(); } }

        public Vector2 offsetMin
        {
            get { Esitle(); return konum - boyut * piv; }
            set
            {
                Esitle();
                Vector2 f = value - (konum - boyut * piv);
                boyut -= f; konum += f * (Vector2.one - piv);
                Degisti();
            }
        }
        public Vector2 offsetMax
        {
            get { Esitle(); return konum + boyut * (Vector2.one - piv); }
            set
            {
                Esitle();
                Vector2 f = value - (konum + boyut * (Vector2.one - piv));
                boyut += f; konum += f * piv;
                Degisti();
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Boyut();
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        Vector2 Boyut()
        {
            var c = GetComponent<Canvas>();
            if (c && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas) return c.EkranBoyutu();
            return (parent is RectTransform u ? u.rect.size : Vector2.zero) * (amax - amin) + boyut;
        }

        // The anchor point in the parent's local space: the anchors lerped by the pivot, inside the parent's rect.
        Vector2 Dayanak()
        {
            if (!(parent is RectTransform u)) return Vector2.zero;
            Rect r = u.rect;
            Vector2 a = amin + (amax - amin) * piv;
            return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
        }

        // Takes a localPosition set from outside (position, SetParent keeping the world pose) into anchoredPosition.
        void Esitle()
        {
            Vector3 lp = localPosition;
            if (yazildi && (lp.x != yazilan.x || lp.y != yazilan.y)) konum = new Vector2(lp.x, lp.y) - Dayanak();
            Yaz();
        }

        void Yaz()
        {
            Vector3 lp = localPosition;
            yazilan = konum + Dayanak();
            yazildi = true;
            if (lp.x != yazilan.x || lp.y != yazilan.y) localPosition = new Vector3(yazilan.x, yazilan.y, lp.z);
        }

        // The rect changed: this and every RectTransform below take their new anchor points.
        void Degisti()
        {
            Esitle();
            for (int i = 0; i < childCount; i++)
                if (GetChild(i) is RectTransform c) c.Degisti();
        }
    }
}
