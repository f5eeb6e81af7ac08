/*
 * Reads the launch command line once at startup to turn rendering features off for A/B
 * comparisons, then gathers per-frame timings and logs averages every 4 seconds of unscaled time.
 * With -kk_otodeneme it also starts a coroutine that waits for the connection or offline demo,
 * walks through each tool with forced digging, saves screenshots to a folder, and quits. SonFps
 * and SonEnKotuMs hold the last window's results, and KaziMs is zeroed after each log, so its
 * value only ever covers the current window.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Ogutucu
{
    // Android measurement harness, driven by launch keys.
    //   Logs fps, worst frame and CPU/GPU frame timings every 4 s.
    //   -kk_yiginsiz, -kk_golgesiz, -kk_msaa1, -kk_post0, -kk_isikgolgesiz, -kk_yavas : A/B toggles
    public class Olcum : MonoBehaviour
    {
        public static float SonFps, SonEnKotuMs, KaziMs;
        float t, enKotu;
        int kare;
        /// <summary>
        /// Single-element buffer reused every frame so that reading the latest timing does not
        /// allocate.
        /// </summary>
        FrameTiming[] zaman = new FrameTiming[1];
        double cpuTop, gpuTop;
        int zSay;
        bool yavas;

        void Start()
        {
            // The arguments are joined, and each key is then checked as a substring of that one
            // line, so argument order does not matter.
            string satir = string.Join(" ", System.Environment.GetCommandLineArgs());
            YiginCizici yc = FindFirstObjectByType<YiginCizici>();
            if (satir.Contains("-kk_yiginsiz") && yc) yc.enabled = false;
            if (satir.Contains("-kk_golgesiz") && yc) yc.golge = false;
            // This only takes effect when the active pipeline is a URP asset, and it changes that
            // asset at runtime.
            if (satir.Contains("-kk_msaa1"))
                if (UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline is UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset u) u.msaaSampleCount = 1;
            if (satir.Contains("-kk_post0") && Camera.main)
                Camera.main.GetUniversalAdditionalCameraData().renderPostProcessing = false;
            yavas = satir.Contains("-kk_yavas");
            // Directional lights keep their shadows; only point, spot and other non-directional
            // lights lose them.
            if (satir.Contains("-kk_isikgolgesiz"))
                foreach (Light isik in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                    if (isik.type != LightType.Directional) isik.shadows = LightShadows.None;
            // vsync off; -kk_fpssinirsiz lifts the 60 fps cap
            QualitySettings.vSyncCount = 0;
            // With vsync at 0, this value alone paces frames; -1 removes the cap.
            Application.targetFrameRate = satir.Contains("-kk_fpssinirsiz") ? -1 : 60;
            Debug.Log("KK ölçüm anahtarları: " + satir);
            // -kk_otodeneme [klasor]: waits for the connection (or the offline demo), then takes
            // one screenshot per tool, a closing screenshot, then quits
            string[] args = System.Environment.GetCommandLineArgs();
            int oi = System.Array.IndexOf(args, "-kk_otodeneme");
            // The next argument is used as the folder only if it exists and does not start with
            // "-". For example, "-kk_otodeneme -kk_msaa1" falls back to persistentDataPath.
            if (oi >= 0) StartCoroutine(OtoDeneme(oi + 1 < args.Length && !args[oi + 1].StartsWith("-") ? args[oi + 1] : Application.persistentDataPath));
        }

        void Update()
        {
            // Adds 26 ms of artificial load to every frame, which keeps the frame rate below about
            // 38 fps.
            if (yavas) System.Threading.Thread.Sleep(26);
            float dt = Time.unscaledDeltaTime;
            t += dt; kare++; enKotu = Mathf.Max(enKotu, dt);
            FrameTimingManager.CaptureFrameTimings();
            // GetLatestTimings can return 0 when no timing data is available. zSay counts only the
            // frames that did report, so the averages divide correctly, and -1 is logged when none
            // reported.
            if (FrameTimingManager.GetLatestTimings(1, zaman) > 0) { cpuTop += zaman[0].cpuFrameTime; gpuTop += zaman[0].gpuFrameTime; zSay++; }
            // The window closes after 4 s. For example, 240 frames over 4.0 s gives 60.0 fps.
            if (t < 4f) return;
            SonFps = kare / t; SonEnKotuMs = enKotu * 1000f;
            Debug.Log($"KK ölçüm: fps {SonFps:0.0}, en kötü kare {SonEnKotuMs:0.0} ms, cpu {(zSay > 0 ? cpuTop / zSay : -1):0.0} ms, gpu {(zSay > 0 ? gpuTop / zSay : -1):0.0} ms, en uzun kazı {KaziMs:0.0} ms, yığın {YiginSayisi()}");
            t = 0f; kare = 0; enKotu = 0f; KaziMs = 0f; cpuTop = gpuTop = 0; zSay = 0;
        }

        IEnumerator OtoDeneme(string klasor)
        {
            Directory.CreateDirectory(klasor);
            float t0 = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - t0 < 20 && (!ObneRex.KKBaglanti.Ornek || string.IsNullOrEmpty(ObneRex.KKBaglanti.Ornek.Kod) && !ObneRex.KKBaglanti.Ornek.CevrimdisiDemo)) yield return null;
            Debug.Log($"KK otodeneme: kod {(ObneRex.KKBaglanti.Ornek ? ObneRex.KKBaglanti.Ornek.Kod : "-")}{(ObneRex.KKBaglanti.Ornek && ObneRex.KKBaglanti.Ornek.CevrimdisiDemo ? " (sunucusuz demo)" : "")}, {Time.realtimeSinceStartup - t0:0.0} sn");
            yield return new WaitForSecondsRealtime(3f);
            Kare(klasor, "0_menu");
            yield return new WaitForSecondsRealtime(0.5f);
            if (OyunArayuz.Ornek) OyunArayuz.Ornek.TestHazir();
            OyuncuKontrol oy = FindFirstObjectByType<OyuncuKontrol>();
            if (!oy) { Debug.Log("KK otodeneme: oyuncu yok"); Application.Quit(); yield break; }
            oy.TestIsinla(new Vector3(-15f, 0.05f, -25.3f), 0f, 42f);
            yield return new WaitForSecondsRealtime(1f);
            string[] adlar = { "el", "kurek", "kova", "vakum" };
            for (int al = 0; al < OyuncuKontrol.ALET_SAYISI; al++)
            {
                // Before tool al is selected, tools 1 through al are raised to at least level 1.
                // "el" at index 0 is never touched.
                for (int d = 1; d <= al; d++) { Yetenek y = OyunDurumu.Y(adlar[d]); if (y != null && y.seviye < 1) y.seviye = 1; }
                oy.AletSec(al, true);
                OyunDurumu.Bosalt();
                // Each tool is placed 3 units further along x; for example, al = 2 puts the player
                // at x = -9.
                oy.TestIsinla(new Vector3(-15f + al * 3f, 0.05f, -25.3f), 0f, 42f);
                yield return new WaitForSecondsRealtime(0.6f);
                OyuncuKontrol.TestKaz = true;
                yield return new WaitForSecondsRealtime(al == 3 ? 1.5f : 0.7f); // the vacuum's sweep is longer
                Kare(klasor, $"{al + 1}_{adlar[al]}");
                yield return new WaitForSecondsRealtime(3f);
                OyuncuKontrol.TestKaz = false;
                Debug.Log($"KK otodeneme: {adlar[al]} alet {oy.Alet}, yük {OyunDurumu.Yuk}/{OyunDurumu.Kapasite}");
                yield return new WaitForSecondsRealtime(0.5f);
            }
            OyunDurumu.Bosalt();
            // Leaves 30 s after the last tool before the closing screenshot.
            yield return new WaitForSecondsRealtime(30f);
            Kare(klasor, "5_son");
            yield return new WaitForSecondsRealtime(1f);
            Debug.Log("KK otodeneme: bitti");
            Application.Quit();
        }

        static void Kare(string klasor, string ad)
        {
            // The screenshot is written at the end of the frame, which is why a wait comes before
            // Application.Quit.
            ScreenCapture.CaptureScreenshot(Path.Combine(klasor, ad + ".png"));
            Debug.Log("KK otodeneme kare " + ad);
        }

        static int YiginSayisi()
        {
            YiginCizici yc = FindFirstObjectByType<YiginCizici>();
            // Returns 0 when there is no YiginCizici in the scene.
            return yc ? yc.Toplam : 0;
        }
    }
}
