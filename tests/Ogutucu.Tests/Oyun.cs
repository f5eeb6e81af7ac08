using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ogutucu.Tests
{
    /// <summary>Runs the game through its player (stubs/Oynatici) with commands on standard input.</summary>
    public class Oyun
    {
        public string Cikti = "";

        static string Kok => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        static string Yapi => new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;   // Debug or Release
        public static string Dll(string proje) =>
            Path.Combine(Kok, "stubs", proje, "bin", Yapi, "net10.0", proje + ".dll");

        /// <summary>Starts the game with its own settings folder, sends the commands, and waits for its end.</summary>
        public static Oyun Oyna(string komutlar, string veri = null, params string[] argumanlar)
        {
            veri ??= YeniVeri();
            var bilgi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, UseShellExecute = false, StandardOutputEncoding = System.Text.Encoding.UTF8 };
            bilgi.ArgumentList.Add(Dll("Oynatici"));
            foreach (var a in argumanlar) bilgi.ArgumentList.Add(a);
            bilgi.Environment["OGUTUCU_VERI"] = veri;
            using var p = Process.Start(bilgi);
            var hata = p.StandardError.ReadToEndAsync();
            var cikti = p.StandardOutput.ReadToEndAsync();
            p.StandardInput.Write(komutlar.Replace("\r", "") + "\n");
            p.StandardInput.Close();
            if (!p.WaitForExit(180_000)) { p.Kill(true); throw new TimeoutException(komutlar); }
            return new Oyun { Cikti = cikti.Result + hata.Result };
        }

        public static string YeniVeri()
        {
            string d = Path.Combine(Path.GetTempPath(), "ogutucu-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>The screens that 'ekran' printed, in order, each as its lines.</summary>
        public List<List<string>> Ekranlar
        {
            get
            {
                var l = new List<List<string>>();
                List<string> e = null;
                foreach (var s in Cikti.Split('\n').Select(x => x.TrimEnd('\r')))
                {
                    if (s == "=== ekran ===") l.Add(e = new List<string>());
                    else if (s == "=== son ===") e = null;
                    else e?.Add(s);
                }
                return l;
            }
        }
    }
}
