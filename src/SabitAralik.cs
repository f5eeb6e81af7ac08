/*
 * Rebuilds a Text mesh so every digit occupies the same slot width while separators get narrower
 * slots, keeping the whole line centred where it was. It relies on the stream holding six vertices
 * per non-whitespace character and leaves the mesh unchanged otherwise.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    /// <summary>
    /// Sayaç metni: rakamları (0–9) en geniş rakamın genişliğinde sabit aralığa koyar, ayraçları daraltır.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class SabitAralik : BaseMeshEffect
    {
        [Range(0.2f, 1f)]
        public float darOran = 0.42f;   // ayraçların rakam genişliğine oranı

        readonly List<UIVertex> akis = new List<UIVertex>();

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var metin = GetComponent<Text>();
            if (!metin || !metin.font) return;
            akis.Clear();
            vh.GetUIVertexStream(akis);
            var yaz = new StringBuilder();
            foreach (char c in metin.text) if (!char.IsWhiteSpace(c)) yaz.Append(c);
            int sayi = akis.Count / 6;
            if (sayi == 0 || sayi != yaz.Length) return;   // glif sayısı metinle uyuşmuyorsa dokunma

            // Glyph metrics are requested at the size actually rendered, which is the best-fit
            // size when resizing is on.
            int boy = metin.resizeTextForBestFit ? metin.cachedTextGenerator.fontSizeUsedForBestFit : metin.fontSize;
            metin.font.RequestCharactersInTexture("0123456789", boy, metin.fontStyle);
            // The widest digit advance becomes the slot width, then is converted from font pixels
            // to mesh units by pixelsPerUnit.
            float rakam = 0f;
            for (char c = '0'; c <= '9'; c++)
                if (metin.font.GetCharacterInfo(c, out CharacterInfo bk, boy, metin.fontStyle)) rakam = Mathf.Max(rakam, bk.advance);
            if (rakam <= 0f) return;
            rakam /= Mathf.Max(0.01f, metin.pixelsPerUnit);

            float x0 = float.MaxValue, x1 = float.MinValue;
            foreach (var v in akis) { var p = v.position; x0 = Mathf.Min(x0, p.x); x1 = Mathf.Max(x1, p.x); }
            float w = 0f;
            for (int k = 0; k < yaz.Length; k++) w += Adim(yaz[k], rakam);
            // Slots start so the total width w is centred on the original mesh's horizontal
            // midpoint. Example: "12.5" with digit width 20 and darOran 0.42 gives w = 20 + 20 +
            // 8.4 + 20 = 68.4.
            float akim = (x0 + x1) * 0.5f - w * 0.5f;

            for (int k = 0; k < sayi; k++)
            {
                float a = float.MaxValue, b = float.MinValue;
                for (int i = 0; i < 6; i++) { float x = akis[k * 6 + i].position.x; a = Mathf.Min(a, x); b = Mathf.Max(b, x); }
                float dAdim = Adim(yaz[k], rakam);
                // Each glyph moves so its own centre lands on its slot's centre; its shape is
                // unchanged.
                float kay = (akim + dAdim * 0.5f) - (a + b) * 0.5f;
                for (int i = 0; i < 6; i++) { var v = akis[k * 6 + i]; v.position.x += kay; akis[k * 6 + i] = v; }
                akim += dAdim;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(akis);
        }

        float Adim(char c, float rakam)
        {
            if (char.IsDigit(c)) return rakam;
            if (c == '.' || c == ',' || c == ':') return rakam * darOran;
            if (c == '/') return rakam * 0.62f;
            return rakam * 0.9f;
        }
    }
}
