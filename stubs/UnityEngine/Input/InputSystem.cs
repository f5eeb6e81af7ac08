// Stand-in for the Unity engine (UnityEngine.InputSystem): keyboard and mouse, set by the host between frames.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine.InputSystem
{
    /// <summary>Key codes in the Input System's order (US layout names).</summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus,
        NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6,
        Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>The keyboard. The host sets keys with Ayarla; a change counts from the next frame.</summary>
    public class Keyboard
    {
        readonly Dictionary<Key, KeyControl> tuslar = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!tuslar.TryGetValue(key, out var k)) tuslar[key] = k = new KeyControl();
                return k;
            }
        }
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];

        /// <summary>Host: presses or releases a key; the next frame sees it.</summary>
        public void Ayarla(Key key, bool basili) => this[key].Ayarla(basili);
    }

    /// <summary>The mouse. The host sets buttons, movement and the wheel; each counts for the next frame only.</summary>
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();

        /// <summary>Host: button 0 left, 1 right, 2 middle.</summary>
        public void Ayarla(int dugme, bool basili) => (dugme == 0 ? leftButton : dugme == 1 ? rightButton : middleButton).Ayarla(basili);
        /// <summary>Host: adds pointer movement to the next frame's delta.</summary>
        public void Kaydir(Vector2 fark) => delta.Ekle(fark);
        /// <summary>Host: adds a wheel turn (y) to the next frame's scroll.</summary>
        public void Teker(float y) => scroll.Ekle(new Vector2(0f, y));
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button whose changes take effect on frame Time.frameCount + 1.</summary>
    public class ButtonControl
    {
        bool eski, yeni;
        int kare = int.MinValue, basKare = -1;

        public bool isPressed => Time.frameCount >= kare ? yeni : eski;
        public bool wasPressedThisFrame => basKare == Time.frameCount;

        internal void Ayarla(bool basili)
        {
            int f = Time.frameCount + 1;
            if (kare != f) { eski = isPressed; kare = f; }
            if (basili == yeni) return;
            yeni = basili;
            if (basili) basKare = f;
        }
    }

    public class KeyControl : ButtonControl { }

    /// <summary>A per-frame amount (movement, wheel): the sum given before a frame, read during that frame only.</summary>
    public class Vector2Control
    {
        Vector2 toplam;
        int kare = -1;
        public Vector2 ReadValue() => kare == Time.frameCount ? toplam : Vector2.zero;

        internal void Ekle(Vector2 fark)
        {
            int f = Time.frameCount + 1;
            if (kare != f) { toplam = Vector2.zero; kare = f; }
            toplam += fark;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module: Enter submits and Esc cancels the focused InputField.</summary>
    public class InputSystemUIInputModule : UIBehaviour
    {
        public void AssignDefaultActions() { }

        void Update()
        {
            var es = EventSystem.current;
            if (!es || es.gameObject != gameObject) return;
            var secili = es.currentSelectedGameObject;
            var g = secili ? secili.GetComponent<InputField>() : null;
            if (!g || !g.isFocused) return;
            var k = Keyboard.current;
            if (k.escapeKey.wasPressedThisFrame) g.Iptal();
            else if ((k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame)
                     && g.lineType != InputField.LineType.MultiLineNewline) g.Gonder();
        }
    }
}
