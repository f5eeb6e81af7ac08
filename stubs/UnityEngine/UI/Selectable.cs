// Stand-in for the Unity engine (UnityEngine.UI): Selectable, Button, Scrollbar, ScrollRect and InputField.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.9608f, 0.9608f, 0.9608f, 1f),
            pressedColor = new Color(0.7843f, 0.7843f, 0.7843f, 1f), selectedColor = new Color(0.9608f, 0.9608f, 0.9608f, 1f),
            disabledColor = new Color(0.7843f, 0.7843f, 0.7843f, 0.502f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        bool etkin = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }

        /// <summary>Turning it off deselects it.</summary>
        public bool interactable
        {
            get => etkin;
            set
            {
                etkin = value;
                var es = EventSystem.current;
                if (!value && es && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>interactable, and no CanvasGroup above (up to one with ignoreParentGroups) turns interaction off.</summary>
        public bool IsInteractable()
        {
            if (!etkin) return false;
            for (var t = transform; t; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (!g || !g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) return true;
            }
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es) es.SetSelectedGameObject(gameObject);
        }

        /// <summary>Called by the EventSystem when this object is selected or deselected.</summary>
        internal virtual void SecimDegisti(bool secildi) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        float deger, boy = 0.2f;
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float value { get => deger; set => deger = Mathf.Clamp01(value); }
        public float size { get => boy; set => boy = Mathf.Clamp01(value); }
    }

    /// <summary>Scroll settings, kept only: nothing scrolls it but code that moves content.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
    }

    /// <summary>
    /// A text field. Selecting it activates it (isFocused); deselecting, disabling, Enter or Esc deactivate it,
    /// which sends onEndEdit (Esc first restores the text it had when activated). The host types with Yaz and
    /// presses Enter with Gonder.
    /// </summary>
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class EndEditEvent : UnityEvent<string> { }

        string metin = "", ilk;
        bool odak, iptal;
        Text yazi;
        Graphic yer;

        public Text textComponent { get => yazi; set { yazi = value; Etiket(); } }
        public Graphic placeholder { get => yer; set { yer = value; Etiket(); } }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public bool readOnly { get; set; }
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public int caretWidth { get; set; } = 1;
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();

        public bool isFocused => odak;

        /// <summary>Setting a different text sends onValueChanged.</summary>
        public string text { get => metin; set => Ata(value, true); }
        public void SetTextWithoutNotify(string input) => Ata(input, false);

        void Ata(string v, bool bildir)
        {
            v ??= "";
            if (metin == v) return;
            if (lineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\t", "");
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            metin = v;
            Etiket();
            if (bildir) onValueChanged.Invoke(metin);
        }

        void Etiket()
        {
            if (yazi) yazi.text = metin;
            if (yer) yer.enabled = metin.Length == 0;
        }

        /// <summary>Focuses the field (and selects its object).</summary>
        public void ActivateInputField()
        {
            if (odak || !yazi || !IsActive() || !IsInteractable()) return;
            odak = true; iptal = false; ilk = metin;
            var es = EventSystem.current;
            if (es && es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField()
        {
            if (!odak) return;
            odak = false;
            if (yazi && IsInteractable())
            {
                if (iptal) text = ilk;
                onEndEdit.Invoke(metin);
            }
            iptal = false;
        }

        internal override void SecimDegisti(bool secildi)
        {
            if (secildi) { if (IsActive() && IsInteractable()) ActivateInputField(); }
            else DeactivateInputField();
        }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        /// <summary>Host: types into the field as a user would (focus, then the whole text): onValueChanged once.</summary>
        public void Yaz(string metin)
        {
            if (readOnly || !IsActive() || !IsInteractable()) return;
            ActivateInputField();
            if (odak) text = metin;
        }

        /// <summary>Host: Enter. onSubmit(text), then deactivation sends onEndEdit(text).</summary>
        public void Gonder()
        {
            if (!odak) return;
            onSubmit.Invoke(metin);
            DeactivateInputField();
        }

        // Esc: the text goes back to what it was when the field was activated.
        internal void Iptal() { if (!odak) return; iptal = true; DeactivateInputField(); }
    }
}
