/*
 * Drops one collectible stack at a time onto the heap drawn by YiginCizici, draws it procedurally,
 * and grinds a batch when the player reaches it. Kur must run first: it stores the collaborators,
 * builds the tinted material, two soft textures and two dynamic meshes, and schedules the first
 * spawn. Update runs the cycle: wait for sonraki, place the stack with Dogur, follow the heap
 * surface, then collect with Al, which reschedules. LateUpdate redraws the falling, bobbing model
 * plus a light column and a ring each frame from the shared state var, konum, dogus and aci.
 */
using UnityEngine;

namespace Ogutucu
{
    public class AltinDeste : MonoBehaviour
    {
        [Tooltip("Oyun başladıktan sonra ilk altın destenin gelmesi (sn)")]
        public float ilkBekleme = 45f;
        [Tooltip("Alındıktan sonra yenisinin gelmesi (sn)")]
        public float aralik = 80f;
        [Tooltip("Alınca öğütülen: o anki alet kapasitesinin kaç katı")]
        public int cantaKat = 6;
        [Tooltip("Oyuncu bu kadar yaklaşınca alınır (m, yatay)")]
        public float alinmaR = 1.7f;
        [Tooltip("Altın destenin yığın destesine göre boyu")]
        public float boy = 1.5f;

        /// <summary>
        /// Set by Kur and cleared in OnDestroy only if it still points at this instance, so other
        /// code reaches the active one.
        /// </summary>
        public static AltinDeste Ornek;
        public bool Var => var;
        public Vector3 Konum => konum;

        YiginCizici yigin;
        OyuncuKontrol oyuncu;
        Camera kam;
        Mesh[] parca;
        Material altinMalz, isikMalz, halkaMalz;
        /// <summary>
        /// kalip is the placement matrix returned by yigin.Kalip(0, 0); merkez is the centre of the
        /// union of all part bounds, subtracted when drawing so the model turns around its middle.
        /// </summary>
        Matrix4x4 kalip;
        Vector3 merkez;
        Mesh isikMesh, halkaMesh;
        /// <summary>
        /// While var is false, sonraki is the Time.time from which a spawn may be tried.
        /// </summary>
        bool var;
        Vector3 konum;
        /// <summary>
        /// dogus is the spawn time that drives the descent and the pickup delay; aci is the yaw in
        /// degrees, advanced 70 per second.
        /// </summary>
        float dogus, sonraki, aci;

        const float DUSUS = 1.3f;   // gökten iniş süresi (sn)

        const float DUSUS_Y = 13f;  // gökten iniş yüksekliği

        public void Kur(YiginCizici y, OyuncuKontrol o, Camera k)
        {
            Ornek = this;
            yigin = y; oyuncu = o; kam = k;
            // Missing template data or a missing shader disables the component, so Update and
            // LateUpdate never run on half-built state.
            var golgelendirici = Resources.Load<Shader>("Efekt/KKParcacik");
            if (y == null || y.katman == null || y.katman.Length == 0 || y.katman[0].cesit[0] == null || golgelendirici == null)
            { Debug.LogWarning("KK altın deste: kalıp / gölgelendirici yok"); enabled = false; return; }
            var cs = y.katman[0].cesit[0];
            if (cs.parca == null || cs.malzeme == null || cs.malzeme.Length == 0 ||
                !y.Kalip(0, 0, out kalip)) { enabled = false; return; }
            parca = cs.parca;
            var b = new Bounds();
            bool ilk = true;
            // The first valid part seeds the bounds so the default empty Bounds at the origin is
            // not folded into the union.
            foreach (var m in parca) if (m) { if (ilk) { b = m.bounds; ilk = false; } else b.Encapsulate(m.bounds); }
            merkez = b.center;
            // A copy, so the template material shared with the heap is left unchanged.
            altinMalz = new Material(cs.malzeme[0]) { name = "KK_AltinDeste" };
            // Each property is set only when the shader has it, covering both listed naming
            // schemes.
            foreach (var tp in new[] { "_BaseMap", "_MainTex" }) if (altinMalz.HasProperty(tp)) altinMalz.SetTexture(tp, null);
            var altin = new Color(0.62f, 0.38f, 0.06f);
            foreach (var tp in new[] { "_BaseColor", "_Color" }) if (altinMalz.HasProperty(tp)) altinMalz.SetColor(tp, altin);
            if (altinMalz.HasProperty("_Metallic")) altinMalz.SetFloat("_Metallic", 0.9f);
            if (altinMalz.HasProperty("_SpecColor")) altinMalz.SetColor("_SpecColor", new Color(1f, 0.76f, 0.3f));
            if (altinMalz.HasProperty("_Smoothness")) altinMalz.SetFloat("_Smoothness", 0.78f);
            if (altinMalz.HasProperty("_EmissionColor"))
            {
                altinMalz.EnableKeyword("_EMISSION");
                // emisyon GI'ya verilmez
                altinMalz.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
                altinMalz.SetColor("_EmissionColor", new Color(0.42f, 0.24f, 0.03f));
            }
            // Queue 3010 sits above the ring's 3009, so among transparent objects the ring is
            // drawn before the column.
            isikMalz = new Material(golgelendirici) { name = "KK_AltinIsik", renderQueue = 3010 };
            isikMalz.SetTexture("_MainTex", SutunDoku()); halkaMalz = new Material(golgelendirici) { name = "KK_AltinHalka", renderQueue = 3009 };
            halkaMalz.SetTexture("_MainTex", HalkaDoku());
            isikMesh = new Mesh { name = "KK_AltinIsik" }; isikMesh.MarkDynamic();
            halkaMesh = new Mesh { name = "KK_AltinHalka" }; halkaMesh.MarkDynamic();
            sonraki = Time.time + OyunAyar.F("altinIlk");
            // Removed again in OnDestroy.
            OyunDurumu.TurBitti += TurBitti;
        }

        void OnDestroy()
        {
            OyunDurumu.TurBitti -= TurBitti; if (Ornek == this) Ornek = null;
            // The materials, their textures and the meshes made in Kur are released with it.
            foreach (var m in new[] { isikMalz, halkaMalz }) if (m) Destroy(m.GetTexture("_MainTex"));
            foreach (Object o in new Object[] { altinMalz, isikMalz, halkaMalz, isikMesh, halkaMesh }) if (o) Destroy(o);
        }

        void TurBitti(bool a)
        { var = false; sonraki = Time.time + OyunAyar.F("altinIlk"); }

        // Işık sütunu dokusu: yatayda çan eğrisi biçiminde saydamlık
        static Texture2D SutunDoku()
        {
            // Alpha varies only across the width: exp(-5·dx²)·1.05 − 0.03 for dx in −1..1. Near
            // the centre this is about 1.02, clamped to 255; at the edges about −0.023, clamped to
            // 0, so the strip's sides fade out fully.
            const int G = 64, Y = 4;
            var t = new Texture2D(G, Y, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "KK_AltinSutun" };
            var p = new Color32[G * Y];
            for (int x = 0; x < G; x++)
            {
                float dx = (x + 0.5f) / G * 2f - 1f; byte c = (byte)(Mathf.Clamp01(Mathf.Exp(-dx * dx * 5f) * 1.05f - 0.03f) * 255);
                for (int y = 0; y < Y; y++) p[y * G + x] = new Color32(255, 255, 255, c);
            }
            // No mipmaps; the second argument drops the CPU-side pixel copy after upload.
            t.SetPixels32(p); t.Apply(false, true);
            return t;
        }

        static Texture2D HalkaDoku()
        {
            const int N = 128;
            var t = new Texture2D(N, N, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Clamp, name = "KK_AltinHalkaDoku" };
            var p = new Color32[N * N];
            for (int y = 0; y < N; y++) for (int x = 0; x < N; x++)
            {
                float dx = (x + 0.5f) / N * 2f - 1f, dy = (y + 0.5f) / N * 2f - 1f;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                float halka = Mathf.Exp(-Mathf.Pow((r - 0.78f) / 0.07f, 2f));   // keskin halka
                float dair = Mathf.Clamp01(1f - r) * 0.55f;                      // zayıf iç ışıma
                // At r 0.78 the ring term is 1 and the sum about 1.12, clamped to 255; at the
                // centre the ring term is near 0 and the glow gives about 140; at r ≥ 1 alpha is
                // forced to 0.
                p[y * N + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(halka + dair) * (r < 1f ? 255 : 0)));
            }
            // Unlike the column texture, mipmaps are generated here before the pixels are made
            // unreadable.
            t.SetPixels32(p); t.Apply(true, true);
            return t;
        }

        public bool Dogur(bool yakina = false)
        {
            // Returns whether a stack was placed; nothing is tried while the heap is not ready or
            // nothing remains to grind.
            if (yigin == null || !yigin.Hazir || OyunDurumu.Kalan <= 0) return false;
            Vector3 poz = oyuncu ? oyuncu.transform.position : Vector3.zero;
            // Up to 60 random candidates; each must pass yigin.ParaVar, and a spawn away from the
            // player must also lie 6–22 m away horizontally.
            for (int i = 0; i < 60; i++)
            {
                Vector3 a;
                if (yakina && oyuncu)
                {
                    // oyuncunun önüne 3–5 m, bakış yönünden hafif sapmalı
                    var ileri = oyuncu.transform.forward; ileri.y = 0;
                    // Falls back to world forward when the player faces almost straight up or
                    // down, so a near-zero vector is never normalized.
                    ileri = ileri.sqrMagnitude > 0.01f ? ileri.normalized : Vector3.forward;
                    a = poz + Quaternion.Euler(0, Random.Range(-25f, 25f), 0) * ileri * Random.Range(3f, 5f);
                }
                else a = yigin.AlanNoktasi();
                if (!yigin.ParaVar(a)) continue;
                float d = Vector2.Distance(new Vector2(a.x, a.z), new Vector2(poz.x, poz.z));
                // son 10 denemede uzaklık şartı aranmaz
                if (!yakina && (d < 6f || d > 22f) && i < 50) continue;
                a.y = yigin.Yuzey(a);
                konum = a; var = true; dogus = Time.time; aci = Random.Range(0f, 360f);
                Ses.Cal("altin_gel", 0.4f, 2, 1f, 0f);
                return true;
            }
            return false;
        }

        void Update()
        {
            if (yigin == null) return;
            bool acik = OyunAyar.B("altinAcik");
            if (var && !acik) { var = false; sonraki = Time.time + OyunAyar.F("altinIlk"); }   // kapatılınca destenin gelmiş olanı kalkar
            if (!var)
            {
                // While switched off, sonraki is kept at least 1 s ahead, so turning it back on
                // never spawns on that same frame.
                if (!acik) { sonraki = Mathf.Max(sonraki, Time.time + 1f); return; }
                // A failed placement retries after 5 s instead of every frame; no spawn happens
                // during the countdown or when nothing remains.
                if (Time.time >= sonraki && OyunDurumu.Kalan > 0 && !OyunDurumu.GeriSayimda && !Dogur()) sonraki = Time.time + 5f;
                return;
            }
            konum.y = yigin.Yuzey(konum);        // tur boyunca yığın düşer, takip et
            aci += 70f * Time.deltaTime;
            // 1.105 s is 85% of the 1.3 s descent, where the eased factor is already 1 − 0.15² ≈
            // 0.98.
            if (Time.time - dogus < 1.105f) return;   // iniş büyük ölçüde bitmeden alınmaz
            bool alindi = false;
            // Any one of three triggers collects: standing within alinmaR horizontally and 2.2 m
            // vertically, a dig within 1.5 m in the last 0.2 s, or a pull target within 1.8 m.
            if (oyuncu)
            {
                Vector3 p = oyuncu.transform.position;
                var mesafe = Vector2.Distance(new Vector2(p.x, p.z), new Vector2(konum.x, konum.z));
                if (mesafe < alinmaR && Mathf.Abs(p.y - konum.y) < 2.2f) alindi = true;
                // ya da oyuncu az önce desteye kazdıysa
                if (Time.time - OyuncuKontrol.SonKaziZaman < 0.2f && Vector3.Distance(OyuncuKontrol.SonKaziNokta, konum) < 1.5f) alindi = true;
                if (oyuncu.CekimHedefVar && Vector3.Distance(oyuncu.CekimHedef, konum) < 1.8f) alindi = true;
            }
            if (alindi) Al();
        }

        void Al()
        {
            // The stack is removed and the next one scheduled from altinAralik even when nothing
            // is left to grind.
            var = false;
            sonraki = Time.time + OyunAyar.F("altinAralik");
            // The cast to long keeps Kapasite × altinKat from overflowing int. Example: capacity
            // 200 and factor 6 give 1200; with only 500 remaining, 500 is ground.
            long m = System.Math.Min(OyunDurumu.Kalan, (long)OyunDurumu.Kapasite * OyunAyar.I("altinKat"));   // alet-kapasite katsayısı
            if (m <= 0) return;
            int kat = yigin.KatmanAt(konum.y);    // alınan noktanın katmanı
            // The amount and layer go to OyunDurumu.DronOgut; its result k is shown by the
            // interface and logged with m.
            var k = OyunDurumu.DronOgut(m, kat);
            if (DarbeEfekti.Ornek) DarbeEfekti.Ornek.Darbe(konum, 2, 1.3f);   // "al" darbesi
            Ses.Cal("altin_al", 0.55f, 3, 0.5f, 0f);
            if (OyunArayuz.Ornek) OyunArayuz.Ornek.AltinAlindi(m, k);
            Debug.Log($"KK altın deste alındı: {m} öğütüldü, {k} kırpıntı");
        }

        void LateUpdate()
        {
            // Graphics.RenderMesh submits for the current frame only, so everything here is
            // redrawn each LateUpdate while a stack exists.
            if (!var || !kam) return;
            float t = Mathf.Clamp01((Time.time - dogus) / DUSUS);
            // At t 0.5, e is 0.75, so the model is 13 × 0.25 = 3.25 m above its floating height;
            // the column alpha and ring size also grow with e.
            float e = 1f - (1f - t) * (1f - t);                     // yavaşlayarak iniş
            float yuzer = 0.75f + 0.12f * Mathf.Sin(Time.time * 2.6f);
            Vector3 k = konum + Vector3.up * (Mathf.Lerp(DUSUS_Y, 0f, e) + yuzer);   // gökten süzülür, sonra yüzer
            Quaternion rot = Quaternion.Euler(0, aci, 0) * Quaternion.Euler(14f * Mathf.Sin(Time.time * 1.7f), 0, 10f);

            var rp = new RenderParams(altinMalz) { shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, receiveShadows = true };
            for (int i = 0; i < 3; i++)             // üç dönmüş kopya
            {
                // Three copies at yaw 0, 90 and 20 degrees, stacked along the tilted up axis at
                // −0.1, 0 and +0.1 times boy (±0.15 m at boy 1.5).
                var r = rot * Quaternion.Euler(0, 0, 0) * Quaternion.Euler(0, i == 1 ? 90f : (i == 2 ? 20f : 0f), 0);
                // Read right to left: shift by −merkez to centre the parts, apply kalip, then
                // scale by boy, rotate and move to k.
                var m = Matrix4x4.TRS(k + rot * Vector3.up * ((i - 1) * 0.1f * boy), r, Vector3.one * boy)
                    * kalip * Matrix4x4.Translate(-merkez);
                for (int j = 0; j < parca.Length; j++) if (parca[j]) Graphics.RenderMesh(rp, parca[j], 0, m);
            }

            // ışık sütunu: yerden göğe uzanan iki kat şerit
            float nabizIsik = 0.85f + 0.15f * Mathf.Sin(Time.time * 3.1f);
            var kamPoz = kam.transform.position;
            // Horizontal and perpendicular to the camera-to-stack direction, so each strip turns
            // toward the camera around the vertical axis; world right is used when the camera is
            // straight above.
            var yatPerp = Vector3.Cross(Vector3.up, konum - kamPoz);
            yatPerp.y = 0; yatPerp = yatPerp.sqrMagnitude > 1e-4f ? yatPerp.normalized : Vector3.right;
            var isV = new Vector3[8]; var isC = new Color[8]; var isU = new Vector2[8];
            // Vertices are built in world space, hence the identity matrix when drawing; the
            // strips run from 0.2 m below the stack to 16 m above it.
            float isBot = konum.y - 0.2f, isTop = konum.y + 16f;
            // A narrow bright strip (half width 0.55, base alpha 0.85) and a wide faint one (1.6,
            // 0.32); top vertices have alpha 0, so each fades upward.
            float[] yariGen = { 0.55f, 1.6f }, alfa = { 0.85f, 0.32f };
            for (int s = 0; s < 2; s++)
            {
                int o = s * 4;
                isV[o + 0] = new Vector3(konum.x, isBot, konum.z) - yatPerp * yariGen[s];
                isV[o + 1] = new Vector3(konum.x, isBot, konum.z) + yatPerp * yariGen[s];
                isV[o + 2] = new Vector3(konum.x, isTop, konum.z) + yatPerp * yariGen[s];
                isV[o + 3] = new Vector3(konum.x, isTop, konum.z) - yatPerp * yariGen[s];
                var altR = new Color(1f, 0.86f, 0.4f, alfa[s] * nabizIsik * e);
                var ustR = new Color(1f, 0.9f, 0.5f, 0f);
                isC[o + 0] = altR; isC[o + 1] = altR; isC[o + 2] = ustR; isC[o + 3] = ustR;
                isU[o + 0] = new Vector2(0, 0); isU[o + 1] = new Vector2(1, 0); isU[o + 2] = new Vector2(1, 1); isU[o + 3] = new Vector2(0, 1);
            }
            isikMesh.Clear();
            isikMesh.vertices = isV; isikMesh.colors = isC; isikMesh.uv = isU;
            isikMesh.triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 };
            isikMesh.RecalculateBounds();
            var prs = new RenderParams(isikMalz) { shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off, receiveShadows = false };
            Graphics.RenderMesh(prs, isikMesh, 0, Matrix4x4.identity);

            // halka: kameraya bakan billboard
            float nabiz = (1.15f + 0.12f * Mathf.Sin(Time.time * 3.1f)) * e;
            var kt = kam.transform;
            // The centre is pushed 0.5 m past the model, away from the camera, so the ring sits
            // behind it.
            var halkaMerkez = k + (k - kamPoz).normalized * 0.5f;
            // Camera right and up scaled by nabiz are half-extents, so the quad always faces the
            // camera and is 2·nabiz wide, about 2.3 m once e reaches 1.
            var sag = kt.right * nabiz; var yukari = kt.up * nabiz;
            halkaMesh.Clear();
            halkaMesh.vertices = new[] { halkaMerkez - sag - yukari, halkaMerkez + sag - yukari, halkaMerkez + sag + yukari, halkaMerkez - sag + yukari };
            var renk = new Color(1f, 0.78f, 0.28f, 0.7f * nabizIsik);
            halkaMesh.colors = new[] { renk, renk, renk, renk };
            halkaMesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            halkaMesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            halkaMesh.RecalculateBounds();
            prs = new RenderParams(halkaMalz) { shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off, receiveShadows = false };
            Graphics.RenderMesh(prs, halkaMesh, 0, Matrix4x4.identity);
        }
    }
}
