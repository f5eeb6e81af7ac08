// Stand-in for the Unity player: it plays the engine's part for the game's scripts. It calls the
// [RuntimeInitializeOnLoadMethod] methods around the placeholder scene (Sahne.cs), runs frames at 60 a
// second in real time, and takes commands, one a line, from standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Oynatici
{
    static class Program
    {
        const float KARE = 1f / 60f;
        static readonly ConcurrentQueue<string> komutlar = new ConcurrentQueue<string>();
        static volatile bool girdiBitti;
        static double bekleBitis;                 // the time (s, unscaled) that 'bekle' waits for
        static readonly System.Collections.Generic.List<(double bitis, Action birak)> birakilacak
            = new System.Collections.Generic.List<(double, Action)>();

        static int Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Motor.Baslat();
            Assembly oyun = typeof(Ogutucu.OyunDurumu).Assembly;
            var yuklemeler = oyun.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            // Every method whose load type is not AfterSceneLoad runs here in one batch, in
            // reflection order. Unity instead runs them grouped by load type, in a fixed order:
            // SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen, then
            // BeforeSceneLoad.
            foreach (var (m, a) in yuklemeler.Where(x => x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad)) m.Invoke(null, null);
            Sahne.Kur();
            foreach (var (m, a) in yuklemeler.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) m.Invoke(null, null);

            new Thread(() =>
            {
                string satir;
                while ((satir = Console.ReadLine()) != null) komutlar.Enqueue(satir);
                girdiBitti = true;
            }) { IsBackground = true }.Start();

            var saat = Stopwatch.StartNew();
            long kare = 0;
            while (!Motor.CikisIstendi)
            {
                double simdi = kare * (double)KARE;
                // Releases what 'bas', 'tut' and 'sol' hold once their time is up.
                for (int i = birakilacak.Count - 1; i >= 0; i--)
                    if (birakilacak[i].bitis <= simdi) { birakilacak[i].birak(); birakilacak.RemoveAt(i); }
                while (simdi >= bekleBitis && komutlar.TryDequeue(out string k)) Komut(k.Trim(), simdi);
                if (girdiBitti && komutlar.IsEmpty && simdi >= bekleBitis && birakilacak.Count == 0) break;
                // Each frame advances game time by exactly 1/60 s, unlike Unity, whose deltaTime
                // follows real elapsed time. When a frame runs late, bos is zero or negative and
                // there is no sleep, so frames run back to back until the loop is back on the wall
                // clock.
                Motor.Kare(KARE);
                kare++;
                int bos = (int)(kare * 1000.0 / 60.0 - saat.ElapsedMilliseconds);
                if (bos > 0) Thread.Sleep(bos);
            }
            Motor.Kapat();
            Console.Out.Flush();
            return 0;
        }

        static void Komut(string satir, double simdi)
        {
            if (satir.Length == 0 || satir.StartsWith("#")) return;
            string[] p = satir.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg(int i) => i < p.Length ? p[i] : "";
            float sayi(int i) => float.Parse(arg(i), System.Globalization.CultureInfo.InvariantCulture);
            try
            {
                switch (p[0])
                {
                    case "bekle": bekleBitis = simdi + sayi(1); break;
                    case "bas": Tut(Enum.Parse<Key>(arg(1), true), 0f, simdi); break;
                    case "tut": Tut(Enum.Parse<Key>(arg(1), true), sayi(2), simdi); break;
                    case "fare": Mouse.current.Kaydir(new Vector2(sayi(1), sayi(2))); break;
                    case "sol":
                        Mouse.current.Ayarla(0, true);
                        birakilacak.Add((simdi + Math.Max(sayi(1), KARE / 2f), () => Mouse.current.Ayarla(0, false)));
                        break;
                    case "teker": Mouse.current.Teker(sayi(1)); break;
                    case "tikla": Tikla(satir.Substring(p[0].Length).Trim()); break;
                    case "yaz": Yaz(arg(1), arg(2)); break;
                    case "ekran": Ekran(); break;
                    case "cik": Application.Quit(); break;
                    default: Console.WriteLine("? bilinmeyen komut: " + satir); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                Console.WriteLine("? " + satir + ": " + e.Message);
            }
        }

        // The key stays down for s seconds, or for one frame when s is 0.
        static void Tut(Key tus, float s, double simdi)
        {
            Keyboard.current.Ayarla(tus, true);
            birakilacak.Add((simdi + Math.Max(s, KARE / 2f), () => Keyboard.current.Ayarla(tus, false)));
        }

        static string Duz(Text t)
        {
            string s = t.supportRichText ? Regex.Replace(t.text ?? "", "<[^>]+>", "") : t.text ?? "";
            return s.Replace("\r", "").Replace("\n", " | ").Trim();
        }

        static bool Gorunur(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return false;
            for (Transform t = c.transform; t; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g && g.alpha <= 0.01f) return false;
                if (g && g.ignoreParentGroups) break;
            }
            return true;
        }

        static void Tikla(string ad)
        {
            foreach (var b in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
            {
                if (!b.enabled || !Gorunur(b) || !b.IsInteractable()) continue;
                var yazi = b.GetComponentInChildren<Text>();
                if (b.name == ad || (yazi && string.Equals(Duz(yazi), ad, StringComparison.OrdinalIgnoreCase)))
                {
                    b.onClick.Invoke();
                    return;
                }
            }
            Console.WriteLine("? tikla: düğme yok: " + ad);
        }

        static void Yaz(string ad, string metin)
        {
            var f = UnityEngine.Object.FindObjectsByType<InputField>(FindObjectsSortMode.None)
                .FirstOrDefault(x => x.name == ad && Gorunur(x));
            if (!f) { Console.WriteLine("? yaz: alan yok: " + ad); return; }
            f.Yaz(metin);
            f.Gonder();
        }

        // The screen: every visible Text of every canvas, one a line, between two marks.
        static void Ekran()
        {
            Console.WriteLine("=== ekran ===");
            foreach (var c in UnityEngine.Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
            {
                if (c.transform.parent && c.transform.parent.GetComponentInParent<Canvas>()) continue;
                foreach (var t in c.GetComponentsInChildren<Text>())
                {
                    if (!t.enabled || t.color.a <= 0.01f || !Gorunur(t)) continue;
                    string s = Duz(t);
                    if (s.Length > 0) Console.WriteLine(s);
                }
            }
            Console.WriteLine("=== son ===");
        }
    }
}
