using UnityEngine;
using System.Collections.Generic;

namespace Ogutucu
{
    /// <summary>
    /// KK TARZI SES SISTEMI.
    ///
    ///  • Sahnede _Ses nesnesi YOK — Kur() runtime'da kendi nesnesini olusturur.
    ///  • Resources/Ses/ altindaki HER ses acilista bellege alinir; "Ad_17" gibi numarali dosyalar
    ///    "Ad" altinda toplanir ve her calista aralarindan rastgele biri secilir.
    ///  • 10 AudioSource'lik sabit havuz; ayni anda en fazla 3 ses calar.
    ///  • Cal("saldiri", 0.8f) tek satir yeter — ses adi = dosya adi.
    ///  • oncelik: 0 iken 2 ses calarken yenisi atilir; 3 ses doluyken en dusuk oncelikli
    ///    (esitse en erken bitecek) ses, yenisi ondan onemsiz degilse durdurulur.
    ///  • Zamanlama Time.unscaledTime ile yapilir.
    ///  • Dongu(): surekli calan ortam sesi; bag verilirse 3D olarak o nesneye baglanir.
    /// </summary>
    public class Ses : MonoBehaviour
    {
        public static Ses Ornek;

        // Sahnede ses nesnesi yoksa kurar; tekrar cagrilmasi zararsizdir.
        public static void Kur()
        {
            if (Ornek) return;
            var go = new GameObject("Ses");
            Ornek = go.AddComponent<Ses>();
        }

        private readonly Dictionary<string, AudioClip[]> klipler = new Dictionary<string, AudioClip[]>();
        private readonly Dictionary<string, float> son = new Dictionary<string, float>(); // son calma zamani
        private readonly List<AudioSource> havuz = new List<AudioSource>();
        private readonly int[] oncelik = new int[HAVUZ];
        private readonly float[] bitis = new float[HAVUZ];
        private const int EN_COK_CALAN = 3;
        private const int HAVUZ = 10;

        void Awake()
        {
            // Her ses bellege alinir; numarali varyantlar ayni ad altinda toplanir.
            foreach (var clip in Resources.LoadAll<AudioClip>("Ses"))
            {
                var ad = clip.name;
                // "Ad_17" groups under "Ad". A non-numeric suffix or a leading underscore keeps
                // the full name.
                var altCizgi = ad.LastIndexOf('_');               // "Ses_17" → "Ses"; "Ses" → "Ses"
                if (altCizgi > 0 && int.TryParse(ad.Substring(altCizgi + 1), out _))
                    ad = ad.Substring(0, altCizgi);
                klipler.TryGetValue(ad, out var liste);
                var yeni = new List<AudioClip>(liste ?? new AudioClip[0]);
                yeni.Add(clip);
                klipler[ad] = yeni.ToArray();
            }
            for (int i = 0; i < HAVUZ; i++)
            {
                var s = gameObject.AddComponent<AudioSource>();
                s.playOnAwake = false;
                s.spatialBlend = 0f;                          // 2D
                havuz.Add(s);
            }
            Debug.Log($"KK ses: {klipler.Count} ses");
        }

        /// <summary>
        /// Clears the static only if it still points at this instance.
        /// </summary>
        void OnDestroy() { if (Ornek == this) Ornek = null; }

        private AudioClip Klip(string ad)
        {
            if (!klipler.TryGetValue(ad, out var liste) || liste.Length == 0) return null;
            return liste[Random.Range(0, liste.Length)];
        }

        // GUVENLI STATIK HOOK — ses sistemi kurulmamissa sessizce atla.
        // ad: "Ses_17" veya "Ses" (Resources/Ses/Ses[.ext]); enAz: ayni sesin iki calisi arasi en az sure (spam engeli).
        // perdeSapma: perdenin rastgele asagi-yukari sapmasi.
        public static void Cal(string ad, float ses = 1f, int oncelik = 1, float enAz = 0.06f, float perdeSapma = 0.05f)
        {
            if (Ornek) Ornek.Oynat(ad, ses, oncelik, enAz, perdeSapma);
        }

        private void Oynat(string ad, float ses, int onc, float enAz, float sapma)
        {
            if (SesAyar.Efekt <= 0.001f) return;              // efekt sesi kapali
            if (!SesAyar.Acik(ad)) return;                       // o ses kapatilmis

            // Unscaled time keeps throttling and end times working while timeScale is 0.
            float t = Time.unscaledTime;
            // tekrar engeli — "ses spamini engeller"
            if (son.TryGetValue(ad, out var sonCalma) && t - sonCalma < enAz) return;

            var klip = Klip(ad);
            if (!klip) return;

            // Bitmis kanallari birak.
            int calan = 0, atilacak = -1;
            for (int i = 0; i < HAVUZ; i++)
            {
                // A channel counts as free once it has stopped or passed its computed end, even if
                // the source still reports isPlaying. Clearing bitis keeps it from being ranked
                // below.
                if (!havuz[i].isPlaying || t >= bitis[i]) { bitis[i] = 0f; continue; }
                calan++;
                // Picks the eviction candidate: lowest priority, and on a tie the one ending
                // soonest.
                if (atilacak < 0 || oncelik[i] < oncelik[atilacak] || (oncelik[i] == oncelik[atilacak] && bitis[i] < bitis[atilacak])) atilacak = i;
            }
            // Priority 0 is dropped as soon as two sounds play, so it never takes the third slot.
            if (onc == 0 && calan >= EN_COK_CALAN - 1) return;          // 2'si caliyorken 3. gider
            int secilen = -1;
            if (calan >= EN_COK_CALAN)
            {
                if (atilacak < 0 || oncelik[atilacak] > onc) return;             // tumu daha onemli
                havuz[atilacak].Stop(); secilen = atilacak;
            }
            else for (int i = 0; i < HAVUZ; i++) if (!havuz[i].isPlaying) { secilen = i; break; }
            // Sources past bitis but still reporting isPlaying are skipped by the search above, so
            // no slot may be found and the sound is dropped.
            if (secilen < 0) return;
            var s = havuz[secilen];
            s.clip = klip; s.volume = Mathf.Clamp01(ses * SesAyar.Efekt); s.pitch = 1f + Random.Range(-sapma, sapma);
            // End time scales with pitch. A 1 s clip at pitch 1.05 ends about 0.95 s later. The
            // 0.5 floor keeps the divisor from going below 0.5.
            s.Play(); oncelik[secilen] = onc; bitis[secilen] = t + klip.length / Mathf.Max(0.5f, s.pitch);
            // Recorded only on actual playback, so throttled or dropped calls do not extend the
            // repeat window.
            son[ad] = t;
        }

        // Surekli calan ortam sesi; sessiz (volume 0) baslar, rastgele bir noktadan.
        // bag verilirse yeni bir nesnede 3D olarak ona baglanir, yoksa 2D calar.
        public static AudioSource Dongu(string ad, Transform bag = null, float minUzak = 3f, float maxUzak = 40f)
        {
            if (!Ornek) return null;
            var klip = Ornek.Klip(ad);
            if (!klip) return null;

            // 2D loops go on the manager object, outside the fixed pool and its three-sound limit.
            var go = bag ? new GameObject("Ses_" + ad) : Ornek.gameObject;
            if (bag) go.transform.SetParent(bag, false);

            var s = go.AddComponent<AudioSource>();
            s.clip = klip;
            s.loop = true;
            s.playOnAwake = false;
            s.volume = 0f;
            s.spatialBlend = bag ? 1f : 0f;
            if (bag)
            {
                s.rolloffMode = AudioRolloffMode.Linear;
                s.minDistance = minUzak;
                s.maxDistance = maxUzak;
                s.dopplerLevel = 0f;
            }
            // Starts within the first 90% of the clip, so loops of the same sound do not play in
            // step.
            s.time = Random.Range(0f, klip.length * 0.9f);
            s.Play();
            return s;
        }
    }
}
