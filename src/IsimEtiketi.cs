using ObneRex;
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    /// <summary>
    /// Hediye dronunun üstündeki ad etiketi: izleyicinin avatarı ve "@ad". Dronun çocuğudur, onunla
    /// gider ve her karede kameraya döner.
    /// </summary>
    public class IsimEtiketi : MonoBehaviour
    {
        private const float OLCEK = 0.006f;   // tuval birimi → metre
        private static Font font;
        private float ust = 1f;

        public static void Ekle(Transform hedef, string ad, string avatar)
        {
            var go = new GameObject("IsimEtiketi", typeof(RectTransform));
            go.transform.SetParent(hedef, false);
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            ((RectTransform)go.transform).sizeDelta = new Vector2(400f, 140f);
            // The parent's scale is cancelled so the tag has the same size on any drone.
            go.transform.localScale = Vector3.one * OLCEK / Mathf.Max(0.0001f, hedef.lossyScale.x);
            var e = go.AddComponent<IsimEtiketi>();
            // The tag floats 0.35 above the top of the drone's renderers.
            var rs = hedef.GetComponentsInChildren<Renderer>();
            if (rs.Length > 0)
            {
                var b = rs[0].bounds;
                foreach (var r in rs) b.Encapsulate(r.bounds);
                e.ust = b.max.y - hedef.position.y + 0.35f;
            }

            if (!font) font = Resources.Load<Font>("Fonts/BarlowCondensedSB");
            if (!font) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            var t = new GameObject("Ad", typeof(RectTransform)).AddComponent<Text>();
            t.transform.SetParent(go.transform, false);
            var tr = (RectTransform)t.transform;
            tr.anchorMin = new Vector2(0f, 0f); tr.anchorMax = new Vector2(1f, 0f); tr.pivot = new Vector2(0.5f, 0f);
            tr.anchoredPosition = Vector2.zero; tr.sizeDelta = new Vector2(0f, 60f);
            t.font = font;
            t.fontSize = 44;
            t.alignment = TextAnchor.MiddleCenter;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.color = Color.white;
            t.raycastTarget = false;
            t.text = "@" + (ad.Length > 16 ? ad.Substring(0, 16) : ad);
            var k = t.gameObject.AddComponent<Kontur>();
            k.kalinlik = 3f;

            // The avatar sits above the name and stays invisible until its texture arrives.
            var bag = KKBaglanti.Ornek;
            if (!bag || string.IsNullOrEmpty(avatar)) return;
            var resim = new GameObject("Avatar", typeof(RectTransform)).AddComponent<RawImage>();
            resim.transform.SetParent(go.transform, false);
            var rr = (RectTransform)resim.transform;
            rr.anchorMin = rr.anchorMax = new Vector2(0.5f, 1f); rr.pivot = new Vector2(0.5f, 1f);
            rr.anchoredPosition = Vector2.zero; rr.sizeDelta = new Vector2(72f, 72f);
            resim.raycastTarget = false;
            resim.color = new Color(1f, 1f, 1f, 0f);
            // The download may finish after the drone is gone, so the target is checked again.
            bag.Avatar(new KKKisi { Avatar = avatar }, tex => { if (resim && tex) { resim.texture = tex; resim.color = Color.white; } });
        }

        void LateUpdate()
        {
            // Straight above the drone whatever its tilt, turned the way the camera looks.
            transform.position = transform.parent.position + Vector3.up * ust;
            var cam = Camera.main;
            if (cam) transform.rotation = cam.transform.rotation;
        }
    }
}
