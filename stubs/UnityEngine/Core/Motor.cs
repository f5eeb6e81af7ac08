// Stand-in for the Unity engine (UnityEngine): the frame loop (host API Motor), script messages, coroutines and Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Host API: the program that plays the engine's part drives the frames through this.</summary>
    public static class Motor
    {
        static readonly AnaBaglam baglam = new AnaBaglam();
        static bool odakGitti;

        /// <summary>Set by Application.Quit(): the host ends its frame loop.</summary>
        public static bool CikisIstendi { get; set; }

        /// <summary>Installs the main-thread SynchronizationContext on the calling thread and resets Time.</summary>
        public static void Baslat()
        {
            SynchronizationContext.SetSynchronizationContext(baglam);
            Time.Sifirla();
            CikisIstendi = odakGitti = false;
        }

        /// <summary>One frame of dt seconds: Start, Update, coroutines, LateUpdate, posted callbacks, then due Destroys.</summary>
        public static void Kare(float dt)
        {
            Time.Ilerle(dt);
            if (!odakGitti) { odakGitti = true; Yasam.Hepsine(m => m.OnApplicationFocus, true); }
            Yasam.Baslangiclar();
            Yasam.Her(m => m.Update);
            Yasam.Rutinler();
            Yasam.Her(m => m.LateUpdate);
            baglam.Calistir();
            Yasam.Silmeler();
        }

        /// <summary>Sends OnApplicationQuit, destroys the scene (OnDisable, OnDestroy) and saves PlayerPrefs.</summary>
        public static void Kapat()
        {
            Yasam.Hepsine(m => m.OnApplicationQuit);
            foreach (var go in GameObject.sahne.ToArray()) if (go.donusum.ebeveyn is null) Yasam.YokEt(go);
            PlayerPrefs.Save();
        }

        // async continuations in the game resume on the frame loop, as with Unity's context.
        sealed class AnaBaglam : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback f, object s)> kuyruk = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => kuyruk.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;
            internal void Calistir()
            {
                for (int n = kuyruk.Count; n > 0 && kuyruk.TryDequeue(out var i); n--)
                    try { i.f(i.s); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        static readonly Stopwatch saat = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)saat.Elapsed.TotalSeconds;

        static double onceki;

        internal static void Sifirla() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; frameCount = 0; saat.Restart(); }
        // Unscaled time is the real clock, as in Unity: the time since the last frame began (the first
        // frame takes dt). Play's time (deltaTime, time) stays on the host's fixed step dt.
        internal static void Ilerle(float dt)
        {
            double simdi = saat.Elapsed.TotalSeconds;
            unscaledDeltaTime = frameCount == 0 ? dt : (float)(simdi - onceki);
            unscaledTime += unscaledDeltaTime; onceki = simdi;
            frameCount++;
            // deltaTime is never multiplied by a time scale, since this Time has no timeScale; in
            // Unity both deltaTime and time are scaled by it.
            deltaTime = Math.Min(dt, 1f / 3f); // Unity's maximumDeltaTime
            time += deltaTime;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour sahip;
        internal readonly Stack<IEnumerator> yigin = new Stack<IEnumerator>();
        internal bool bitti;
        object bekle; int kare; float bitis;
        internal Coroutine(MonoBehaviour sahip) { this.sahip = sahip; }

        internal bool Hazir => Time.frameCount > kare
            && (bekle is Coroutine c ? c.bitti : bekle is AsyncOperation a ? a.isDone : Time.time >= bitis);

        // Runs until the next yield; a yielded IEnumerator runs nested, to its end, first.
        internal void Ilerle()
        {
            while (!bitti)
            {
                var e = yigin.Peek();
                bool devam;
                try { devam = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); Bitir(); return; }
                if (!devam) { yigin.Pop(); if (yigin.Count == 0) Bitir(); continue; }
                if (e.Current is IEnumerator alt) { yigin.Push(alt); continue; }
                bekle = e.Current;
                kare = Time.frameCount;
                bitis = bekle is WaitForSeconds w ? Time.time + w.saniye : 0f;
                return;
            }
        }
        internal void Bitir() { bitti = true; sahip.rutinler?.Remove(this); }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float saniye;
        public WaitForSeconds(float seconds) { saniye = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float sure;
        float bitis = -1f;
        public WaitForSecondsRealtime(float time) { sure = time; }
        public override bool keepWaiting
        {
            get
            {
                if (bitis < 0f) bitis = Time.realtimeSinceStartup + sure;
                if (Time.realtimeSinceStartup < bitis) return true;
                bitis = -1f;
                return false;
            }
        }
    }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is always true in this stub, so a coroutine that yields an AsyncOperation resumes
        /// on the next frame; in Unity it stays false until the operation has finished.
        /// </summary>
        public virtual bool isDone => true;
    }

    // Unity's script messages, found by reflection on MonoBehaviours and called in Unity's order.
    internal static class Yasam
    {
        internal sealed class Mesajlar
        {
            /// <summary>
            /// Only these messages are looked up, so FixedUpdate and OnGUI on a script are never
            /// called here, unlike in Unity's player loop.
            /// </summary>
            internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus;
            internal int sira;
        }
        static readonly Dictionary<Type, Mesajlar> turler = new Dictionary<Type, Mesajlar>();
        static readonly List<MonoBehaviour> davranislar = new List<MonoBehaviour>(); // by execution order, then creation
        static readonly List<(Object o, float t)> silinecek = new List<(Object, float)>();
        static readonly List<Coroutine> rutinler = new List<Coroutine>();

        static Mesajlar Al(Type t)
        {
            if (turler.TryGetValue(t, out var m)) return m;
            MethodInfo B(string ad, params Type[] p)
            {
                for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                {
                    var y = k.GetMethod(ad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, p, null);
                    if (y != null) return y;
                }
                return null;
            }
            var s = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
            return turler[t] = new Mesajlar
            {
                Awake = B("Awake"), OnEnable = B("OnEnable"), Start = B("Start"), Update = B("Update"), LateUpdate = B("LateUpdate"),
                OnDisable = B("OnDisable"), OnDestroy = B("OnDestroy"), OnApplicationQuit = B("OnApplicationQuit"),
                OnApplicationFocus = B("OnApplicationFocus", typeof(bool)), sira = s?.order ?? 0,
            };
        }

        // An exception in a message is logged and the frame goes on, as in Unity.
        static void Cagir(MonoBehaviour b, MethodInfo m, params object[] a)
        {
            if (m == null) return;
            try
            {
                if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, a, null) is IEnumerator e) b.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Kaydet(MonoBehaviour b)
        {
            b.m = Al(b.GetType());
            davranislar.Insert(davranislar.FindLastIndex(x => x.m.sira <= b.m.sira) + 1, b);
        }

        internal static void Ekle(MonoBehaviour b)
        {
            Kaydet(b);
            if (b.go.activeInHierarchy) Uyandir(b);
        }

        static void Uyandir(MonoBehaviour b)
        {
            if (!b.uyandi) { b.uyandi = true; Cagir(b, b.m.Awake); }
            if (!b.yok && !b.etkin && b.acik && b.go.activeInHierarchy) { b.etkin = true; Cagir(b, b.m.OnEnable); }
        }

        // A cloned hierarchy joins the scene, then wakes if active.
        internal static void SahneyeAl(GameObject kok)
        {
            void Gir(GameObject g)
            {
                g.sahnede = true;
                GameObject.sahne.Add(g);
                foreach (var c in g.bilesenler) if (c is MonoBehaviour b) Kaydet(b);
                foreach (var t in g.donusum.cocuklar) Gir(t.go);
            }
            Gir(kok);
            if (kok.activeInHierarchy) EtkinlikDegisti(kok, true);
        }

        // The object's activeInHierarchy changed: Awake/OnEnable down the newly active part, or OnDisable (and coroutines stop).
        internal static void EtkinlikDegisti(GameObject go, bool acildi)
        {
            if (!go.sahnede || go.activeInHierarchy != acildi) return;
            foreach (var c in go.bilesenler.ToArray())
                if (c is MonoBehaviour b && !b.yok && b.m != null)
                {
                    if (acildi) Uyandir(b); else Kapat(b);
                    if (go.activeInHierarchy != acildi) return;
                }
            foreach (var t in go.donusum.cocuklar.ToArray()) if (t.go.aktif) EtkinlikDegisti(t.go, acildi);
        }

        static void Kapat(MonoBehaviour b)
        {
            if (b.rutinler != null) { foreach (var r in b.rutinler) r.bitti = true; b.rutinler.Clear(); }
            if (b.etkin) { b.etkin = false; Cagir(b, b.m.OnDisable); }
        }

        internal static void AcikDegisti(MonoBehaviour b)
        {
            if (b.m == null || b.yok || !b.uyandi || !b.go.activeInHierarchy) return;
            if (b.acik && !b.etkin) { b.etkin = true; Cagir(b, b.m.OnEnable); }
            else if (!b.acik && b.etkin) { b.etkin = false; Cagir(b, b.m.OnDisable); }
        }

        internal static void Sil(Object o, float t) => silinecek.Add((o, Time.time + t));

        internal static void Silmeler()
        {
            for (int tur = 0; tur < 8; tur++)
            {
                var vakti = silinecek.FindAll(x => x.t <= Time.time);
                if (vakti.Count == 0) return;
                silinecek.RemoveAll(x => x.t <= Time.time);
                foreach (var x in vakti) YokEt(x.o);
            }
        }

        internal static void YokEt(Object o)
        {
            if (o.yok) return;
            if (o is GameObject go)
            {
                void Devre(GameObject g) { foreach (var c in g.bilesenler.ToArray()) if (c is MonoBehaviour b && b.m != null) Kapat(b); foreach (var t in g.donusum.cocuklar.ToArray()) Devre(t.go); }
                void Sok(GameObject g)
                {
                    foreach (var c in g.bilesenler.ToArray()) Bilesen(c);
                    foreach (var t in g.donusum.cocuklar.ToArray()) Sok(t.go);
                    g.yok = true;
                    GameObject.sahne.Remove(g);
                }
                Devre(go);
                Sok(go);
                go.donusum.ebeveyn?.cocuklar.Remove(go.donusum);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c) { Bilesen(c); c.go.bilesenler.Remove(c); }
            else o.yok = true;
        }

        static void Bilesen(Component c)
        {
            if (c is MonoBehaviour b && b.m != null)
            {
                Kapat(b);
                if (b.uyandi) Cagir(b, b.m.OnDestroy);
                davranislar.Remove(b);
            }
            c.yok = true;
        }

        internal static Coroutine RutinBaslat(MonoBehaviour b, IEnumerator e)
        {
            if (b.yok || !b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(b);
            c.yigin.Push(e);
            (b.rutinler ??= new List<Coroutine>()).Add(c);
            rutinler.Add(c);
            c.Ilerle();
            return c;
        }

        internal static void Rutinler()
        {
            foreach (var c in rutinler.ToArray()) if (!c.bitti && c.Hazir) c.Ilerle();
            rutinler.RemoveAll(c => c.bitti);
        }

        internal static void Baslangiclar()
        {
            for (bool yine = true; yine;)
            {
                yine = false;
                foreach (var b in davranislar.ToArray())
                    if (!b.basladi && b.etkin && !b.yok) { b.basladi = yine = true; Cagir(b, b.m.Start); }
            }
        }

        internal static void Her(Func<Mesajlar, MethodInfo> sec)
        {
            foreach (var b in davranislar.ToArray())
                if (b.basladi && b.etkin && !b.yok) Cagir(b, sec(b.m));
        }

        internal static void Hepsine(Func<Mesajlar, MethodInfo> sec, params object[] a)
        {
            foreach (var b in davranislar.ToArray())
                if (b.uyandi && !b.yok && b.go.activeInHierarchy) Cagir(b, sec(b.m), a);
        }
    }
}
