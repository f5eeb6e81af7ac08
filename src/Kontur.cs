/*
 * Draws an outline behind a UI graphic by copying its whole triangle stream yon times. Each copy
 * is shifted kalinlik units in an evenly spaced direction and recoloured to renk. The untouched
 * original is appended last, so it renders over the copies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    public class Kontur : BaseMeshEffect
    {
        public Color renk = new Color(0.10f, 0.06f, 0.01f, 1f);
        public float kalinlik = 4f;
        public int yon = 12;
        /// <summary>
        /// Shared scratch lists, cleared at the start of every call; output holds (yon + 1) × input
        /// vertices, so 13× with the default 12.
        /// </summary>
        private static readonly List<UIVertex> giris = new List<UIVertex>(), cikis = new List<UIVertex>();

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh.currentVertCount == 0) return;

            giris.Clear(); cikis.Clear();
            vh.GetUIVertexStream(giris);
            int n = giris.Count;

            for (int i = 0; i < yon; i++)
            {
                float yonAcisi = i * Mathf.PI * 2 / yon;
                Vector3 ofset = new Vector3(Mathf.Cos(yonAcisi) * kalinlik, Mathf.Sin(yonAcisi) * kalinlik, 0);
                for (int j = 0; j < n; j++)
                {
                    var v = giris[j];
                    v.position += ofset;
                    Color32 c = renk;
                    // Outline alpha follows each source vertex: renk alpha 255 with vertex alpha
                    // 128 gives 255·128/255 = 128 in integer maths.
                    c.a = (byte)(c.a * v.color.a / 255);
                    v.color = c;
                    cikis.Add(v);
                }
            }
            cikis.AddRange(giris);
            vh.Clear();
            vh.AddUIVertexTriangleStream(cikis);
        }

        public void SetVerticesDirtyGuvenli()
        {
            if (graphic) graphic.SetVerticesDirty();
        }
    }
}
