// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): Font and the legacy Text, measured by estimate.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    /// <summary>A dynamic font with no glyph data: every character advances Text.EN × size.</summary>
    public class Font : Object
    {
        public Font(string name) { this.name = name; }

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = new CharacterInfo { advance = Mathf.RoundToInt(UI.Text.EN * (size > 0 ? size : 16)) };
            return true;
        }
    }

    public sealed class TextGenerator
    {
        readonly UI.Text metin;
        internal TextGenerator(UI.Text t) { metin = t; }
        /// <summary>The size best fit picks for the text's rect (its fontSize without best fit).</summary>
        public int fontSizeUsedForBestFit => metin.EnIyiBoy();
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// preferredWidth and preferredHeight are estimated: every character is EN × fontSize wide, a line is
    /// SATIR × fontSize high; rich-text tags are left out when supportRichText is on; with Wrap,
    /// preferredHeight wraps words at the rect's width.
    /// </summary>
    public class Text : MaskableGraphic
    {
        internal const float EN = 0.55f, SATIR = 1.15f;
        static readonly Regex Etiket = new Regex(@"</?(b|i|size|color|material)(=[^>]*)?>|<quad[^>]*>");

        string yazi = "";
        TextGenerator uretec;

        public virtual string text
        {
            get => yazi;
            set { value ??= ""; if (yazi == value) return; yazi = value; SetVerticesDirty(); }
        }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        /// <summary>The canvas's scaleFactor (a dynamic font), 1 without a canvas.</summary>
        public float pixelsPerUnit { get { var c = canvas; return c ? c.scaleFactor : 1f; } }
        public TextGenerator cachedTextGenerator => uretec ??= new TextGenerator(this);

        public virtual float preferredWidth => Genislik(Gorunen, fontSize);
        public virtual float preferredHeight
        {
            get
            {
                string s = Gorunen;
                if (s.Length == 0) return 0f;
                float gen = horizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : float.PositiveInfinity;
                return SatirSayisi(s, gen, fontSize) * fontSize * SATIR;
            }
        }

        string Gorunen => supportRichText ? Etiket.Replace(yazi, "") : yazi;

        static float Genislik(string s, int boy)
        {
            int en = 0;
            foreach (var satir in s.Split('\n')) en = Math.Max(en, satir.Length);
            return en * EN * boy;
        }

        // Lines after greedy word wrap at width gen; a word longer than a line is broken.
        static int SatirSayisi(string s, float gen, int boy)
        {
            int sig = float.IsInfinity(gen) ? int.MaxValue : Math.Max(1, (int)(gen / (EN * boy))), n = 0;
            foreach (var satir in s.Split('\n'))
            {
                int sat = 1, uz = 0;
                foreach (var kelime in satir.Split(' '))
                {
                    if (uz > 0 && uz + 1 + kelime.Length <= sig) { uz += 1 + kelime.Length; continue; }
                    if (uz > 0) sat++;
                    uz = kelime.Length;
                    while (uz > sig) { sat++; uz -= sig; }
                }
                n += sat;
            }
            return n;
        }

        internal int EnIyiBoy()
        {
            if (!resizeTextForBestFit) return fontSize;
            Rect r = rectTransform.rect;
            string s = Gorunen;
            bool sar = horizontalOverflow == HorizontalWrapMode.Wrap;
            for (int boy = resizeTextMaxSize; boy > resizeTextMinSize; boy--)
                if ((sar || Genislik(s, boy) <= r.width)
                    && SatirSayisi(s, sar ? r.width : float.PositiveInfinity, boy) * boy * SATIR <= r.height) return boy;
            return resizeTextMinSize;
        }
    }
}
