using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Ogutucu.Tests
{
    /// <summary>
    /// The game run through its player (stubs/Oynatici), as a person plays it: commands on standard input,
    /// the screen ('ekran') and the log read back from its output.
    /// </summary>
    public sealed class Oyun : IDisposable
    {
        readonly Process p;
        readonly StringBuilder cikti = new StringBuilder();
        readonly BlockingCollection<string> satirlar = new BlockingCollection<string>();

        static string Kok => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        static string Yapi => new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;   // Debug or Release
        public static string Dll(string proje) => Path.Combine(Kok, "stubs", proje, "bin", Yapi, "net10.0", proje + ".dll");

        /// <summary>
        /// Starts the game with its own settings folder (a new one unless given). Unless the arguments name a
        /// live-stream server, the game is pointed at a closed port of this machine, so it plays its offline demo.
        /// </summary>
        public Oyun(string veri = null, params string[] argumanlar)
        {
            Veri = veri ?? YeniVeri();
            if (Array.IndexOf(argumanlar, "-kk_yerel") < 0)
                argumanlar = argumanlar.Concat(new[] { "-kk_yerel", "-kk_yerelsunucu", "http://127.0.0.1:9" }).ToArray();
            p = Baslat("Oynatici", argumanlar, Veri);
            void Oku(StreamReader r)
            {
                string s;
                while ((s = r.ReadLine()) != null) { lock (cikti) cikti.AppendLine(s); satirlar.Add(s); }
            }
            new System.Threading.Thread(() => Oku(p.StandardOutput)) { IsBackground = true }.Start();
            new System.Threading.Thread(() => { Oku(p.StandardError); }) { IsBackground = true }.Start();
        }

        public string Veri { get; }
        public string Cikti { get { lock (cikti) return cikti.ToString(); } }

        public static Process Baslat(string proje, IEnumerable<string> argumanlar, string veri = null)
        {
            var bilgi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8 };
            bilgi.ArgumentList.Add(Dll(proje));
            foreach (var a in argumanlar) bilgi.ArgumentList.Add(a);
            if (veri != null) bilgi.Environment["OGUTUCU_VERI"] = veri;
            return Process.Start(bilgi);
        }

        public static string YeniVeri()
        {
            string d = Path.Combine(Path.GetTempPath(), "ogutucu-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>For tests in process: PlayerPrefs in a fresh folder (once per run), then the engine stand-in.</summary>
        public static void MotorBaslat()
        {
            if (Environment.GetEnvironmentVariable("OGUTUCU_VERI") == null)
                Environment.SetEnvironmentVariable("OGUTUCU_VERI", YeniVeri());
            UnityEngine.Motor.Baslat();
        }

        /// <summary>Sends commands, one a line.</summary>
        public Oyun Yaz(string komutlar)
        {
            p.StandardInput.Write(komutlar.Replace("\r", "") + "\n");
            p.StandardInput.Flush();
            return this;
        }

        /// <summary>Runs the commands, then prints the screen and waits for it: its visible texts.</summary>
        public List<string> Ekran(string once = "")
        {
            if (once.Length > 0) Yaz(once);
            Yaz("ekran");
            var e = new List<string>();
            bool icinde = false;
            var sure = Stopwatch.StartNew();
            while (satirlar.TryTake(out string s, TimeSpan.FromSeconds(Math.Max(1, 120 - sure.Elapsed.TotalSeconds))))
            {
                if (s == "=== ekran ===") { icinde = true; e.Clear(); }
                else if (s == "=== son ===" && icinde) return e;
                else if (icinde) e.Add(s);
            }
            throw new TimeoutException("ekran gelmedi:\n" + Cikti);
        }

        /// <summary>Waits for the game to end by itself (Application.Quit); false when it is still running.</summary>
        public bool KendiKapanir(TimeSpan sure) => p.WaitForExit(sure);

        /// <summary>Quits the game and waits for its end; gives the whole output.</summary>
        public string Bitir()
        {
            try { Yaz("cik"); p.StandardInput.Close(); } catch (IOException) { }
            if (!p.WaitForExit(60_000)) p.Kill(true);
            p.WaitForExit();
            return Cikti;
        }

        public void Dispose()
        {
            if (!p.HasExited) Bitir();
            p.Dispose();
        }
    }
}
