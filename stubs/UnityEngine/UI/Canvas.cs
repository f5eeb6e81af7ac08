// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): Canvas, CanvasScaler, GraphicRaycaster, CanvasGroup.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>A screen-space root canvas is the screen in canvas units: Screen size / scaleFactor.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>Given by an enabled CanvasScaler on a screen-space canvas, as the scaler drives it; 1 otherwise.</summary>
        public float scaleFactor
        {
            get
            {
                var s = renderMode == RenderMode.WorldSpace ? null : GetComponent<CanvasScaler>();
                return s && s.enabled ? s.Olcek() : 1f;
            }
        }

        public bool isRootCanvas => !(transform.parent && transform.parent.GetComponentInParent<Canvas>());

        internal Vector2 EkranBoyutu()
        {
            float k = Mathf.Max(scaleFactor, 0.0001f);
            return new Vector2(Screen.width / k, Screen.height / k);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }

        /// <summary>The canvas scale for the current Screen size (1 in the other modes, at their default settings).</summary>
        internal float Olcek()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return 1f;
            float w = Mathf.Max(1, Screen.width) / referenceResolution.x, h = Mathf.Max(1, Screen.height) / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default:
                    float lw = System.MathF.Log2(w), lh = System.MathF.Log2(h);
                    return System.MathF.Pow(2f, lw + (lh - lw) * Mathf.Clamp01(matchWidthOrHeight));
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
