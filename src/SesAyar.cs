/*
 * Loads the three volume levels from OyunAyar clamped to 0–1, applies the main level to
 * AudioListener, and rebuilds the set of muted clip names from every sound group whose setting is
 * off. Other code queries the result through Acik and Dongu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ogutucu
{
    /// <summary>
    /// Ses ayarları: ana, efekt ve makine seviyeleri. Kapatılan ses gruplarının klipleri burada susturulur.
    /// </summary>
    public static class SesAyar
    {
        public static float Ana = 1f, Efekt = 1f, Makine = 1f;
        public static event System.Action Degisti;
        static readonly HashSet<string> kapali = new HashSet<string>();
        static bool bagli;

        public static void Yukle()
        {
            Ana = Mathf.Clamp01(OyunAyar.Oran("sesAna"));
            Efekt = Mathf.Clamp01(OyunAyar.Oran("sesEfekt"));
            Makine = Mathf.Clamp01(OyunAyar.Oran("sesMakine"));
            AudioListener.volume = Ana;
            kapali.Clear();
            foreach (var g in OyunAyar.SES_GRUP)
                if (!OyunAyar.B(g.anahtar)) foreach (var k in g.kaynak) kapali.Add(k);
            // bagli ensures the settings listener is added once, even though Yukle runs again on
            // every null or "ses"-prefixed change; Degisti fires after each reload.
            if (!bagli) { bagli = true; OyunAyar.Degisti += a => { if (a == null || a.StartsWith("ses")) Yukle(); }; }
            Degisti?.Invoke();
        }

        public static bool Acik(string klip) => !kapali.Contains(klip);
        /// <summary>Döngülü makine sesi: kapalıysa 0, açıksa makine seviyesi.</summary>
        public static float Dongu(string klip) => kapali.Contains(klip) ? 0f : Makine;
    }
}
