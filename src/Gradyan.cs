/*
 * Finds the lowest and highest vertex y, then multiplies each vertex colour by a blend from alt at
 * the bottom to ust at the top, so the existing colour stays as the base.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    // UI mesh köşelerine, mesh yüksekliği üzerinden dikey renk eğimi basar.
    public class Gradyan : BaseMeshEffect
    {
        public Color ust = Color.white;
        public Color alt = Color.gray;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh.currentVertCount == 0) return;
            UIVertex v = default;
            float altY = float.MaxValue, ustY = float.MinValue;
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                altY = Mathf.Min(altY, v.position.y);
                ustY = Mathf.Max(ustY, v.position.y);
            }
            // The 0.001 floor avoids dividing by zero when all vertices share one height; every
            // vertex then gets alt.
            float yay = Mathf.Max(0.001f, ustY - altY);
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                Color c = Color.Lerp(alt, ust, (v.position.y - altY) / yay);
                Color32 e = v.color;
                v.color = new Color32((byte)(e.r * c.r), (byte)(e.g * c.g), (byte)(e.b * c.b), (byte)(e.a * c.a));
                vh.SetUIVertex(v, i);
            }
        }
    }
}
