// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, URP): quality and pipeline settings, frame timings, screenshots.
using System.IO;

namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public struct FrameTiming
    {
        public double cpuFrameTime;
        public double gpuFrameTime;
    }

    // The stand-in's frame is all CPU: the last frame's real duration (Time.unscaledDeltaTime, the real
    // clock's time since the frame before began), and no GPU time.
    public static class FrameTimingManager
    {
        static int yakalanan = -1;
        static double son;

        public static void CaptureFrameTimings() { if (Time.frameCount > 0) { yakalanan = Time.frameCount; son = Time.unscaledDeltaTime * 1000.0; } }

        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings)
        {
            if (yakalanan < 0 || numFrames == 0 || timings == null || timings.Length == 0) return 0;
            timings[0] = new FrameTiming { cpuFrameTime = son, gpuFrameTime = 0.0 };
            return 1;
        }
    }

    public static class ScreenCapture
    {
        // Writes a blank (black) PNG of the screen's size; there is no picture to capture.
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int k = Mathf.Max(1, superSize);
            string klasor = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!Directory.Exists(klasor)) return;
            File.WriteAllBytes(filename, Texture2D.BosPng(Mathf.Max(1, Screen.width) * k, Mathf.Max(1, Screen.height) * k));
        }
    }
}

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        static readonly Universal.UniversalRenderPipelineAsset urp = new Universal.UniversalRenderPipelineAsset { name = "URP" };
        public static RenderPipelineAsset currentRenderPipeline => urp;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingQuality { Low, Medium, High }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount { get; set; } = 4;
        public float renderScale { get; set; } = 1f;
        public float shadowDistance { get; set; } = 50f;
        public int mainLightShadowmapResolution { get; set; } = 2048;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
    }

    public static class CameraExtensions
    {
        // The camera's URP data, added on first use as URP does.
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var d = camera.GetComponent<UniversalAdditionalCameraData>();
            return d ? d : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
