/*
 * Picks a visual quality tier (0 high, 1 medium, 2 low) from the "kalite" setting and applies it
 * to the URP pipeline asset and the main camera. When that setting is 0 (automatic), Update
 * samples the frame rate and drops one tier after two slow windows in a row. Uygula is the only
 * method that writes Kademe and the render settings. It does nothing further when the tier is
 * unchanged.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Ogutucu
{
    public class GorselKalite : MonoBehaviour
    {
        /// <summary>
        /// -1 means nothing applied yet, so the first Uygula always applies; OnDestroy restores it
        /// so a new instance reapplies.
        /// </summary>
        public static int Kademe { get; private set; } = -1;
        public static string KademeAdi => Kademe == 0 ? "Yüksek" : Kademe == 1 ? "Orta" : Kademe == 2 ? "Düşük" : "-";

        private const string ACIKLAMA = "Otomatik: bilgisayar yetişemezse kendiliğinden düşer";
        private int otoKademe;
        private float olcumBasla;
        private float pencereBas;
        private int pencereKare;
        private int kotuPencere;
        private System.Action<string> ayarDinle;

        void Start()
        {
            olcumBasla = Time.realtimeSinceStartup + 10f;
            // A null name is treated like a change to "kalite". The delegate is kept so OnDestroy
            // can remove this same handler.
            OyunAyar.Degisti += ayarDinle = a => { if (a == null || a == "kalite") Uygula(); };
            Uygula();
        }

        void OnDestroy() { OyunAyar.Degisti -= ayarDinle; Kademe = -1; }

        void OnApplicationFocus(bool odak)
        {
            Debug.Log("KK pencere odağı: " + (odak ? "var" : "yok"));
            // After regaining focus, measuring waits at least 3 s, but a longer pending delay is
            // kept.
            if (odak) olcumBasla = Mathf.Max(olcumBasla, Time.realtimeSinceStartup + 3f);
        }

        int Hedef()
        {
            int secim = OyunAyar.I("kalite");
            // Setting 0 takes the automatic tier and 1..3 map to tiers 0..2. Out-of-range values
            // are clamped, so 5 gives 2.
            return Mathf.Clamp(secim == 0 ? otoKademe : secim - 1, 0, 2);
        }

        void Uygula()
        {
            int hedef = Hedef();
            bool oto = OyunAyar.I("kalite") == 0;
            var tanim = OyunAyar.Tanim("kalite");
            // The description refreshes even when the tier is unchanged and the method returns
            // early.
            if (tanim != null) tanim.aciklama = ACIKLAMA + (oto ? " (şu an: " + (hedef == 0 ? "Yüksek" : hedef == 1 ? "Orta" : "Düşük") + ")" : "");
            if (hedef == Kademe) return;
            Kademe = hedef;
            Debug.Log("KK görüntü kalitesi: " + KademeAdi + (oto ? " (otomatik)" : ""));
            // In the editor only Kademe and the log change; the pipeline asset and camera are left
            // alone.
            if (Application.isEditor) return;
            var rp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (rp != null)
            {
                rp.msaaSampleCount = hedef == 0 ? 4 : hedef == 1 ? 2 : 1;
                rp.renderScale = hedef == 2 ? 0.8f : 1f;
                rp.shadowDistance = hedef == 0 ? 70f : hedef == 1 ? 55f : 40f;
                rp.mainLightShadowmapResolution = hedef == 0 ? 4096 : hedef == 1 ? 2048 : 1024;
            }
            var cam = Camera.main;
            if (cam)
            {
                var d = cam.GetUniversalAdditionalCameraData();
                if (d) d.antialiasingQuality = hedef == 0 ? AntialiasingQuality.High : hedef == 1 ? AntialiasingQuality.Medium : AntialiasingQuality.Low;
            }
        }

        void Update()
        {
            // Measuring stops once automatic mode has reached the lowest tier.
            if (OyunAyar.I("kalite") != 0 || otoKademe >= 2) return;
            float simdi = Time.realtimeSinceStartup;
            if (!Application.isFocused) kotuPencere = 0;
            if (simdi < olcumBasla || !Application.isFocused)
            {
                pencereBas = simdi;
                pencereKare = 0;
                return;
            }
            pencereKare++;
            float dt = simdi - pencereBas;
            // Each window lasts at least 4 s. For example, 180 frames over 4.0 s gives 45 fps,
            // which is under 50 and so counts as slow.
            if (dt < 4f) return;
            float ort = pencereKare / dt;
            pencereBas = simdi;
            pencereKare = 0;
            if (ort >= 50f) { kotuPencere = 0; return; }
            // Only a second slow window in a row lowers the tier; any fast window resets the
            // count.
            if (++kotuPencere < 2) return;
            kotuPencere = 0;
            otoKademe++;
            Debug.Log("KK görüntü kalitesi: ortalama " + ort.ToString("0.0") + " fps, bir kademe iniyor");
            // Waits 6 s so the new tier settles before measuring again.
            olcumBasla = simdi + 6f;
            Uygula();
        }
    }
}
