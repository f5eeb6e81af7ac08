// Stand-in for the Unity engine (UnityEngine.UI): Selectable, Button, Scrollbar, ScrollRect and InputField.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            highlightedColor = new Color(0.9608f, 0.9608f, 0.9608f, 1f), pressedColor = new Color(0.7843f, 0.7843f, 0.7843f, 1f),
            selectedColor = new Color(0.9608f, 0.9608f, 0.9608f, 1f), fadeDuration = 0.1f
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

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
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
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class EndEditEvent : UnityEvent<string> { }

        string metin = "", ilk;
        bool odak, iptal;
        Text yazi;
        Graphic yer;

        public Text textComponent { get => yazi; set { yazi = value; Etiket(); } }
        public Graphic placeholder { get => yer; set { yer = value; Etiket(); } }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public int caretWidth { get; set; } = 1;
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();

        public bool isFocused => odak;

        /// <summary>Setting a different text sends onValueChanged.</summary>
        public string text
        {
            get => metin;
            set
            {
                value ??= "";
                if (metin == value) return;
                if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                metin = value;
                Etiket();
                onValueChanged.Invoke(metin);
            }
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
            if (secildi) ActivateInputField();
            else DeactivateInputField();
        }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        /// <summary>Host: types into the field as a user would (focus, then the whole text): onValueChanged once.</summary>
        public void Yaz(string metin)
        {
            if (!IsActive() || !IsInteractable()) return;
            ActivateInputField();
            if (odak) text = metin;
        }

        /// <summary>Host: Enter. Deactivation sends onEndEdit(text).</summary>
        public void Gonder() => DeactivateInputField();

        // Esc: the text goes back to what it was when the field was activated.
        internal void Iptal() { if (!odak) return; iptal = true; DeactivateInputField(); }
    }
}
