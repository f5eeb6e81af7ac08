/*
 * Builds the game's uGUI interface in code: screen-space canvases for the HUD and the Tab upgrade
 * window, a world-space upgrade board placed beside the player, and the rows of the settings menu.
 * Small helpers (Tuval, Yazi/YaziF, Golge, Pipler, Giris) make the canvases, texts and
 * decorations. Each builder keeps the references it needs in fields or in Satir records, and the
 * per-frame updaters later rewrite those through Ata so a text only changes when its value does.
 * Buying from a card, the board or a state change raises the shared `yenile` flag. Settings rows
 * push refresh actions into `satirlar` and write values only through OyunAyar.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Ogutucu
{
    /// <summary>
    /// Arayüz kurucuları: tuval, yazı, HUD, Tab penceresi, dünyadaki yükseltme panosu ve ayar
    /// satırları.
    /// </summary>
    public partial class OyunArayuz : MonoBehaviour
    {
        // Pano ölçüleri (tuval birimi): başlık payı, satır adımı ve genişlik.
        const float PANO_W = 900f;
        /// <summary>
        /// Distance in canvas units from the board's top edge to the top of the first row.
        /// PanoSatirKur places rows and PanoNisan measures hits from this same offset.
        /// </summary>
        const float PANO_UST = 170f;
        /// <summary>
        /// Vertical pitch between row tops. Rows are drawn 8 units shorter, so when aiming, the gap
        /// under a row still counts as that row.
        /// </summary>
        const float PANO_SATIR = 84f;

        // ---------------- Temel kurucular ----------------

        /// <summary>Ekran tuvali: 1080×1920 dikey referans, yüksekliğe göre ölçeklenir.</summary>
        Canvas Tuval(string ad, int sira)
        {
            // Layer 5 is Unity's built-in UI layer.
            var go = new GameObject(ad, typeof(RectTransform)) { layer = 5 };
            // Passing false keeps the new canvas at local defaults under this object, not at its
            // world position.
            go.transform.SetParent(transform, false);
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            // The HUD uses 10 and the Tab window 20, so the window always draws over the HUD.
            c.sortingOrder = sira;
            var o = go.AddComponent<CanvasScaler>();
            o.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            o.referenceResolution = new Vector2(1080f, 1920f);
            o.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // A match value of 1 scales by height alone. On a 1920-pixel-tall screen one unit is
            // one pixel at any width, and wider screens simply gain horizontal room.
            o.matchWidthOrHeight = 1f;
            // Buttons on this canvas need a raycaster to receive clicks.
            go.AddComponent<GraphicRaycaster>();
            return c;
        }

        Text Yazi(Transform e, string ad, string metin, int boy, TextAnchor hiza, Color renk, Vector2 capa, Vector2 pivot,
            Vector2 konum, Vector2 boyut, bool golge = false, FontStyle stil = FontStyle.Normal)
        {
            // Always passes the default font `yazi`, so YaziF's fallback does not matter here.
            var t = YaziF(yazi, e, ad, metin, boy, hiza, renk, capa, pivot, konum, boyut);
            t.fontStyle = stil;
            if (golge) Golge(t, 1.2f, 2.5f);
            return t;
        }

        /// <summary>Yazı, verilen yazı tipiyle; yoksa yerleşik yazı tipine düşer.</summary>
        Text YaziF(Font f, Transform e, string ad, string metin, int boy, TextAnchor hiza, Color renk, Vector2 capa,
            Vector2 pivot, Vector2 konum, Vector2 boyut)
        {
            var t = Dikdortgen(e, ad, capa, pivot, konum, boyut).gameObject.AddComponent<Text>();
            // Unity's object truth test also treats a destroyed Font as missing, so that case
            // falls back to `yazi` as well.
            t.font = f ? f : yazi;
            t.fontSize = boy;
            t.alignment = hiza;
            t.color = renk;
            // Rich text is off unless a caller turns it on, so names with '<' show as typed.
            t.supportRichText = false;
            // With both overflows on, text is never wrapped or clipped. The rect only anchors and
            // aligns it, which is why callers can pass generous widths such as 900.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            // Texts ignore raycasts so they never swallow clicks meant for the button or panel
            // beneath them.
            t.raycastTarget = false;
            t.text = metin ?? "";
            return t;
        }

        /// <summary>Kalın koyu kontur + aşağı düşen gölge.</summary>
        static void Golge(Text t, float kalinlik, float dusus)
        {
            var k = t.gameObject.AddComponent<Kontur>();
            k.kalinlik = kalinlik;
            k.renk = new Color(0.04f, 0.03f, 0.02f, 0.92f);
            var g = t.gameObject.AddComponent<Shadow>();
            g.effectColor = new Color(0f, 0f, 0f, 0.45f);
            // The offset has no x part, so the shadow falls straight down by `dusus` units.
            g.effectDistance = new Vector2(0f, -dusus);
        }

        /// <summary>Anlık büyütme; Sondur her kare bire geri çeker. Çarpmaz, atar.</summary>
        static void Zipla(RectTransform rt, float olcek)
        {
            if (rt) rt.localScale = new Vector3(olcek, olcek, 1f);
        }

        static void Sondur(RectTransform rt)
        {
            if (!rt) return;
            Vector3 s = rt.localScale;
            // Only x is checked because Zipla scales x and y equally. Snapping to exactly one near
            // the end stops Lerp from writing a fresh scale every frame forever.
            if (Mathf.Abs(s.x - 1f) < 0.0005f) { if (s.x != 1f) rt.localScale = Vector3.one; return; }
            // Unscaled time keeps the ease-back running even at time scale zero. At 60 fps the
            // factor is about 0.167, so a scale of 1.15 drops to about 1.125 after one frame.
            rt.localScale = Vector3.Lerp(s, Vector3.one, Time.unscaledDeltaTime * 10f);
        }

        /// <summary>Yalnız değişince yazar: her kare aynı metni atamak yeniden çizim ister.</summary>
        static void Ata(Text t, string s)
        {
            // The Unity null check also skips a destroyed Text.
            if (t && t.text != s) t.text = s;
        }

        InputField Giris(Transform e, string ad, Vector2 capa, Vector2 pivot, Vector2 konum, Vector2 boyut, int boy,
            TextAnchor hiza, string yer)
        {
            var ar = Panel(e, ad, capa, pivot, konum, boyut, KUTU, 14);
            Cerceve(ar, new Color(1, 1, 1, 0.18f), 14);
            // The background panel doubles as the field's click target and target graphic, so it
            // must accept raycasts.
            ar.raycastTarget = true;
            // The text areas are inset 14 units on each side and 4 on top and bottom inside the
            // box.
            var ic = boyut - new Vector2(28, 8);
            var yazan = Yazi(ar.transform, "Metin", "", boy, hiza, Color.white, ORTA, ORTA, Vector2.zero, ic, false, FontStyle.Bold);
            // The placeholder uses the hint text `yer`, three points smaller and at 28% white, so
            // it reads as a hint rather than a value.
            var bos = Yazi(ar.transform, "Yer", yer, boy - 3, hiza, new Color(1, 1, 1, 0.28f), ORTA, ORTA, Vector2.zero, ic, false, FontStyle.Normal);
            var g = ar.gameObject.AddComponent<InputField>();
            g.textComponent = yazan; g.placeholder = bos; g.targetGraphic = ar;
            GirisRenk(g);
            return g;
        }

        /// <summary>Seviye noktaları: en çok 34 genişlik, aralarında 6 boşluk.</summary>
        static Image[] Pipler(Transform e, int n, Vector2 capa, Vector2 konum, float gen, float h)
        {
            // A negative count gives an empty array instead of an exception.
            var p = new Image[Mathf.Max(0, n)];
            // Pips fill the width `gen` minus the 6-unit gaps, capped at 34. The card uses gen 410
            // with five levels: (410 − 24) / 5 = 77.2, so 34. The board uses gen 170: (170 − 24) /
            // 5 = 29.2 per pip.
            float w = n > 0 ? Mathf.Min(34f, (gen - (n - 1) * 6f) / n) : 0f;
            for (int i = 0; i < p.Length; i++)
                p[i] = Panel(e, "Pip" + i, capa, new Vector2(0f, 0.5f), konum + new Vector2(i * (w + 6f), 0f), new Vector2(w, h), SOLUK, h / 2f);
            return p;
        }

        // ---------------- HUD ----------------

        void EkranKur()
        {
            var tv = Tuval("Arayuz_Ekran", 10);
            ekranGrup = tv.gameObject.AddComponent<CanvasGroup>();
            // The HUD never takes clicks.
            ekranGrup.blocksRaycasts = false;
            // With interactable also false, nothing under the HUD canvas can take focus.
            ekranGrup.interactable = false;
            Transform k = tv.transform;

            SayacPlakaKur(k);

            // Nişangah: orta nokta + dört kısa çizgi; rengi Update verir.
            var nk = Dikdortgen(k, "Nisan", ORTA, ORTA, Vector2.zero, new Vector2(40, 40));
            nisan[0] = Panel(nk, "Nokta", ORTA, ORTA, Vector2.zero, new Vector2(6, 6), Color.white, 3);
            // Index 0 is the centre dot. Indices 1 and 2 are horizontal, the rest vertical. Odd
            // indices go negative and even ones positive, so 1 is left (−12,0), 2 right (12,0), 3
            // down (0,−12) and 4 up (0,12).
            for (int i = 1; i < nisan.Length; i++)
            {
                bool yatay = i <= 2;
                float yon = i % 2 == 0 ? 1f : -1f;
                nisan[i] = Resim(nk, "Cizgi" + i, ORTA, ORTA, yatay ? new Vector2(12 * yon, 0) : new Vector2(0, 12 * yon),
                    yatay ? new Vector2(8, 2) : new Vector2(2, 8), Color.white);
            }

            // İpucu hapı
            ipucuArka = Panel(k, "Ipucu", new Vector2(0.5f, GUV_ALT), ORTA, new Vector2(0, 80), new Vector2(220, 44), CAM, 22, true);
            ipucuT = Yazi(ipucuArka.transform, "Y", "", 23, TextAnchor.MiddleCenter, Color.white, ORTA, ORTA, new Vector2(0, 1), new Vector2(1000, 40), false, FontStyle.Bold);
            // The hint pill starts hidden until something shows it.
            ipucuArka.gameObject.SetActive(false);

            // Yük barı: alet adı, "yük / kapasite", dolgu ve dolu uyarısı.
            var yk = Panel(k, "Yuk", new Vector2(0.5f, YUK_ALT), new Vector2(0.5f, 0f), Vector2.zero, new Vector2(YUK_PW, 104), CAM, 24, true);
            yukKutu = yk.rectTransform;
            Yazi(yk.transform, "Baslik", "ÇANTA", 19, TextAnchor.MiddleLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(24, -10), new Vector2(200, 26), false, FontStyle.Bold);
            yukSayiT = YaziF(sayiYazi, yk.transform, "Sayi", "", 34, TextAnchor.MiddleRight, Color.white, Vector2.one, Vector2.one, new Vector2(-24, -4), new Vector2(520, 40));
            // Rich text is turned on only for the count, unlike every other text built by YaziF.
            yukSayiT.supportRichText = true;
            yukAletT = YaziF(sayiYazi, yk.transform, "Alet", "", 40, TextAnchor.MiddleLeft, Color.white, Vector2.zero, Vector2.zero, new Vector2(22, 10), new Vector2(170, 48));
            yukAletGrad = yukAletT.gameObject.AddComponent<Gradyan>();
            yukAletGrad.ust = ALTIN_UST; yukAletGrad.alt = new Color(0.95f, 0.66f, 0.18f);
            var yol = Panel(yk.transform, "Yol", Vector2.zero, Vector2.zero, new Vector2(190, 20), new Vector2(YUK_W, 30), new Color(1, 1, 1, 0.08f), 15);
            // The fill starts at zero width. Its left pivot makes it grow rightward from the
            // track's left edge as its width is set.
            yukDolgu = Panel(yol.transform, "Dolgu", new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(0, 30), Color.white, 15);
            // Update changes the gradient only when "full" flips, so the empty colours are set here.
            yukGrad = yukDolgu.gameObject.AddComponent<Gradyan>();
            yukGrad.ust = YESIL_ACIK; yukGrad.alt = YESIL_DERIN;
            // The shine starts fully transparent.
            yukParilti = Resim(yukDolgu.transform, "Parilti", new Vector2(0, 0.5f), ORTA, new Vector2(18, 0), new Vector2(44, 30), Color.clear);
            yukParilti.sprite = seritSprite;
            yukDurumT = YaziF(sayiYazi, yk.transform, "Durum", "", 30, TextAnchor.MiddleCenter, new Color(1f, 0.55f, 0.3f), new Vector2(0.5f, 1), new Vector2(0.5f, 0), new Vector2(0, 6), new Vector2(YUK_PW, 36));
            Golge(yukDurumT, 2f, 3f);

            // Toplama sayacı: barın sağ üstünde "+N".
            alimT = YaziF(sayiYazi, yk.transform, "Alim", "", 40, TextAnchor.MiddleRight, YESIL_ACIK, Vector2.one, new Vector2(1, 0), new Vector2(-24, 6), new Vector2(300, 44));
            Golge(alimT, 2f, 4f);

            // Bildirimler sağ altta, yük barının üstünde birikir.
            bildirimKok = Dikdortgen(k, "Bildirimler", new Vector2(1, 0), new Vector2(1, 0), new Vector2(-24, 250), new Vector2(10, 10));
        }

        /// <summary>
        /// Pickups of zero or less are ignored. Within one window totals add up: 5 and then 3 shows
        /// "+8".
        /// </summary>
        void AlimGeldi(long miktar)
        {
            if (miktar <= 0) return;
            // A pickup after the previous total has faded starts a new total.
            if (Time.time - alimSon > ALIM_BEKLE + ALIM_SON) alimBirikim = 0;
            alimBirikim += miktar;
            // Every pickup restarts the full hold time.
            alimSon = Time.time;
            // The running total is kept even when the text does not exist.
            if (!alimT) return;
            alimT.text = "+" + OyunDurumu.Sayi(alimBirikim);
            Zipla(alimT.rectTransform, 1.15f);
        }

        void AlimGuncelle()
        {
            if (!alimT) return;
            float yas = Time.time - alimSon;
            // Held fully for ALIM_BEKLE, then fades over ALIM_SON and is cleared.
            float a = yas < ALIM_BEKLE ? 1f : Mathf.Clamp01(1f - (yas - ALIM_BEKLE) / ALIM_SON);
            if (a <= 0f)
            {
                // The text and the total are cleared once, on the first fully faded frame. After
                // that the empty text skips this.
                if (alimT.text.Length > 0) { alimT.text = ""; alimBirikim = 0; }
            }
            else if (alimT.color.a != a)
            {
                var c = alimT.color; c.a = a; alimT.color = c;
            }
            // Eases the pop from AlimGeldi back to normal scale every frame.
            Sondur(alimT.rectTransform);
        }

        /// <summary>Düz metin bildirimi (katılım, öğütücü); HediyeBildir ile aynı yığında.</summary>
        void BildirimEkle(string metin)
        {
            // Before EkranKur has run, the message only goes to the log.
            if (!bildirimKok) { Debug.Log("KK: " + metin); return; }
            var k = Panel(bildirimKok, "Bildirim", new Vector2(1, 0), new Vector2(1, 0), new Vector2(60, 0), new Vector2(300, 52), CAM, 26, true);
            var t = Yazi(k.transform, "Y", metin, 22, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(20, 0), new Vector2(900, 40), false, FontStyle.Bold);
            // The pill is sized to the text plus 40 padding, capped at 940: text 300 wide gives a
            // 340-wide pill.
            k.rectTransform.sizeDelta = new Vector2(Mathf.Min(t.preferredWidth + 40f, 940f), 52f);
            // Each entry starts transparent. The tuple stores its rect, its group, its end time
            // and the 4.5 s length.
            var cg = k.gameObject.AddComponent<CanvasGroup>(); cg.alpha = 0;
            bildirim.Add((k.rectTransform, cg, Time.time + 4.5f, 4.5f));
            // At most five entries are kept. A sixth destroys the oldest, index 0, at once.
            if (bildirim.Count > 5) { Destroy(bildirim[0].rt.gameObject); bildirim.RemoveAt(0); }
        }

        // ---------------- Tab penceresi ----------------

        void PencereKur()
        {
            var tv = Tuval("Arayuz_Pencere", 20);
            pencere = tv.gameObject;
            Transform k = tv.transform;

            // Karartma: dışına tıklamak pencereyi kapatır.
            var perde = Resim(k, "Perde", ORTA, ORTA, Vector2.zero, Vector2.zero, new Color(0, 0, 0, 0.6f));
            Doldur(perde.rectTransform);
            // The backdrop must accept raycasts for its Button to get the outside clicks.
            perde.raycastTarget = true;
            var pb = perde.gameObject.AddComponent<Button>();
            // No transition and no navigation mean the backdrop never tints and is never picked by
            // keyboard or gamepad navigation.
            pb.transition = Selectable.Transition.None;
            pb.navigation = new Navigation { mode = Navigation.Mode.None };
            pb.onClick.AddListener(() => PencereAc(false));

            const float W = 1000f, H = 1600f;
            // The 1000×1600 card fits inside the 1080×1920 reference canvas.
            var kart = Panel(k, "Yetenekler", ORTA, ORTA, Vector2.zero, new Vector2(W, H), Color.white, 30);
            var kg = kart.gameObject.AddComponent<Gradyan>();
            kg.ust = new Color(0.085f, 0.095f, 0.125f, 0.98f); kg.alt = new Color(0.026f, 0.03f, 0.042f, 0.98f);
            // The card takes clicks so they don't fall through to the backdrop.
            kart.raycastTarget = true;
            Cerceve(kart, new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.38f), 30);
            var t = kart.transform;

            var bas = YaziF(sayiYazi, t, "Baslik", "YÜKSELTMELER", 70, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(44, -20), new Vector2(640, 80));
            var bg = bas.gameObject.AddComponent<Gradyan>(); bg.ust = ALTIN_UST; bg.alt = ALTIN_ALT;
            Golge(bas, 2.4f, 5f);
            Dugme(t, "PencereKapat", "×", Vector2.one, Vector2.one, new Vector2(-22, -22), new Vector2(64, 64), new Color(1, 1, 1, 0.08f), Color.white, 44, () => PencereAc(false), out _, 32f);

            string[] baslik = { "KIRPINTI", "YIĞINDA KALAN", "ÖĞÜTÜLEN" };
            for (int i = 0; i < 3; i++)
            {
                // The three boxes sit at x 40, 353 and 666, each 294 wide. The last one ends at
                // 960, leaving a 40-unit right margin in the 1000-wide card.
                var kutu = Panel(t, "Deger_" + i, new Vector2(0, 1), new Vector2(0, 1), new Vector2(40 + i * 313, -118), new Vector2(294, 100), new Color(1, 1, 1, 0.04f), 16, true);
                Yazi(kutu.transform, "Ad", baslik[i], 19, TextAnchor.MiddleLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(18, -10), new Vector2(270, 24), false, FontStyle.Bold);
                var d = YaziF(sayiYazi, kutu.transform, "Sayi", "", 44, TextAnchor.MiddleLeft, i == 0 ? ALTIN : Color.white, Vector2.zero, Vector2.zero, new Vector2(18, 8), new Vector2(270, 54));
                // The box index decides which field gets the number text: 0 is kırpıntı, 1
                // remaining and 2 ground.
                if (i == 0) pencereKirpinti = d; else if (i == 1) pKalan = d; else pOgutulen = d;
            }

            // Küpür başına öğütülen oranı: 336 genişlikte yol, dolguyu Update boyar.
            Yazi(t, "DesteBaslik", "ÖĞÜTÜLEN DESTELER", 20, TextAnchor.MiddleLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(44, -236), new Vector2(600, 26), false, FontStyle.Bold);
            // Five layer rows are stacked 36 units apart from y −272. KatmanAd must have at least
            // five entries.
            for (int d = 0; d < 5; d++)
            {
                float y = -272 - d * 36;
                YaziF(sayiYazi, t, "Katman" + d, OyunDurumu.KatmanAd[d], 28, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(44, y), new Vector2(140, 32));
                // The track's centre sits at y − 16, the middle of the 32-tall label whose top is
                // at y.
                var yol = Panel(t, "KatmanYol" + d, new Vector2(0, 1), new Vector2(0, 0.5f), new Vector2(190, y - 16), new Vector2(336, 14), new Color(1, 1, 1, 0.08f), 7);
                pKatmanDolgu[d] = Panel(yol.transform, "Dolgu", new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(0, 14), ALTIN, 7);
                pKatmanYuzde[d] = YaziF(sayiYazi, t, "KatmanYuzde" + d, "", 26, TextAnchor.MiddleLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(544, y), new Vector2(160, 32));
            }

            var liste = OyunDurumu.Yetenekler;
            // Cards go into two columns at x 40 and 510, with rows 176 apart from −470. Upgrade 3,
            // for example, lands at (510, −646).
            for (int i = 0; i < liste.Count; i++)
                kartlar.Add(KartKur(t, liste[i], new Vector2(40 + (i % 2) * 470, -470 - (i / 2) * 176)));

            Yazi(t, "Alt", "Tab / Esc: kapat      Kırpıntı öğütülen paradan gelir", 19, TextAnchor.MiddleCenter, SOLUK_YAZI, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 18), new Vector2(W, 26), false, FontStyle.Normal);
            // The window is built hidden and is shown only by PencereAc.
            pencere.SetActive(false);
        }

        Satir KartKur(Transform e, Yetenek y, Vector2 konum)
        {
            var s = new Satir { y = y };
            s.arka = Panel(e, "Kart_" + y.kimlik, new Vector2(0, 1), new Vector2(0, 1), konum, new Vector2(450, 164), KART, 18, true);
            s.rt = s.arka.rectTransform;
            var t = s.arka.transform;
            Yazi(t, "Ad", y.ad, 28, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(20, -12), new Vector2(320, 36), false, FontStyle.Bold);
            s.seviye = YaziF(sayiYazi, t, "Seviye", "", 30, TextAnchor.MiddleRight, GRI, Vector2.one, Vector2.one, new Vector2(-20, -12), new Vector2(110, 36));
            s.etki = Yazi(t, "Etki", y.aciklama, 20, TextAnchor.MiddleLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(20, -50), new Vector2(410, 26), false, FontStyle.Normal);
            s.pip = Pipler(t, y.enCok, new Vector2(0, 1), new Vector2(20, -92), 410, 10);
            s.bedel = YaziF(sayiYazi, t, "Bedel", "", 34, TextAnchor.MiddleLeft, ALTIN, Vector2.zero, Vector2.zero, new Vector2(20, 14), new Vector2(250, 44));
            s.dugme = Dugme(t, "Al_" + y.kimlik, "YÜKSELT", new Vector2(1, 0), new Vector2(1, 0), new Vector2(-16, 14), new Vector2(170, 56),
                YESIL, YESIL_KOYU, 28, () => Satinal(y), out s.dugmeYazi, 14, sayiYazi);
            // The cast assumes Dugme's target graphic is an Image, and KartGuncelle recolours it
            // through this reference.
            s.dugmeResim = (Image)s.dugme.targetGraphic;
            return s;
        }

        void PencereAc(bool ac)
        {
            // The click sound plays only on a real change, so closing an already closed window
            // stays silent.
            if (pencere.activeSelf != ac) Ses.Cal("tik", 0.35f, 0, 0.03f);
            pencere.SetActive(ac);
            // The cursor is freed while the window is open so its buttons can be clicked.
            if (oyuncu) { oyuncu.PencereAcik = ac; oyuncu.Imlec(!ac); }
            // Opening raises `yenile`, the same flag that purchases and board selection changes
            // raise.
            if (ac) yenile = true;
        }

        /// <summary>Kart düğmesi ve pano tıkı: alınırsa "satinal", alınamazsa "olmaz".</summary>
        void Satinal(Yetenek y)
        {
            // OyunDurumu.Al reports whether the purchase went through, and that choice picks the
            // sound.
            bool oldu = OyunDurumu.Al(y);
            Ses.Cal(oldu ? "satinal" : "olmaz", oldu ? 0.7f : 0.6f);
            // `yenile` is raised even after a refused purchase.
            yenile = true;
        }

        void KartGuncelle(Satir s)
        {
            var y = s.y;
            // The three states exclude each other in order: a maxed upgrade is never shown as
            // locked, and a locked one never counts as affordable.
            bool tamam = y.Tamam, kilit = !tamam && y.Kilitli, yeter = !tamam && !kilit && OyunDurumu.Kirpinti >= y.Bedel;
            Ata(s.seviye, y.seviye + "/" + y.enCok);
            for (int i = 0; i < s.pip.Length; i++)
            {
                // Pips below the current level are gold: at level 2 of 5, pips 0 and 1 are lit.
                Color c = i < y.seviye ? ALTIN : SOLUK;
                if (s.pip[i].color != c) s.pip[i].color = c;
            }
            Ata(s.bedel, tamam ? "EN ÜST" : OyunDurumu.Sayi(y.Bedel));
            if (s.bedel) s.bedel.color = tamam ? GRI : yeter ? ALTIN : KIRMIZIMSI;
            if (s.etki)
            {
                // If the prerequisite id can't be resolved, its raw id is shown in place of its
                // name.
                var gerek = OyunDurumu.Y(y.gerek);
                Ata(s.etki, kilit ? "Önce: " + (gerek != null ? gerek.ad : y.gerek) : y.aciklama);
                s.etki.color = kilit ? KIRMIZIMSI : GRI;
            }
            Ata(s.dugmeYazi, tamam ? "TAMAM" : kilit ? "KİLİTLİ" : "YÜKSELT");
            if (s.dugmeYazi) s.dugmeYazi.color = yeter ? YESIL_KOYU : GRI;
            if (s.dugmeResim) s.dugmeResim.color = yeter ? YESIL : new Color(1, 1, 1, 0.08f);
            // Unaffordable stays clickable, so the click can refuse with "olmaz".
            if (s.dugme) s.dugme.interactable = !tamam;
            // An affordable card gets a faint green wash. All other cards use the plain card
            // colour.
            s.arka.color = yeter ? new Color(YESIL.r, YESIL.g, YESIL.b, 0.07f) : KART;
        }

        void SatirGuncelle(Satir s, bool secili)
        {
            KartGuncelle(s);
            // The highlight must come after KartGuncelle, because that call sets the background
            // again.
            if (secili) s.arka.color = KART_SECILI;
        }

        // ---------------- Yükseltme panosu (dünyada) ----------------

        void PanolariKur()
        {
            var liste = OyunDurumu.Yetenekler;
            // The board height is the header plus one row per upgrade plus a 56-unit footer: six
            // upgrades give 170 + 504 + 56 = 730.
            float h = PANO_UST + liste.Count * PANO_SATIR + 56f;
            var go = new GameObject("Pano_Yukseltme", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.WorldSpace;
            var rt = (RectTransform)go.transform;
            rt.pivot = ORTA;
            rt.sizeDelta = new Vector2(PANO_W, h);
            // 900 units × 0.0018 = 1.62 m wide.
            rt.localScale = Vector3.one * 0.0018f;
            panoYuk = rt;

            // Oyuncunun başladığı yerin sağ önünde, ona dönük durur.
            Vector3 ayak = oyuncu ? oyuncu.transform.position : Vector3.zero;
            Vector3 ileri = oyuncu ? oyuncu.transform.forward : Vector3.forward;
            ileri.y = 0f;
            // Forward is flattened to the ground. If the player faces straight up or down, +Z is
            // used so the board still gets a direction.
            ileri = ileri.sqrMagnitude > 0.001f ? ileri.normalized : Vector3.forward;
            // Cross(up, forward) points to the player's right in Unity's left-handed axes: forward
            // +Z gives +X.
            Vector3 sag = Vector3.Cross(Vector3.up, ileri);
            // The board sits 1.6 m ahead, 2.8 m to the right and 1.9 m up from the player's feet.
            Vector3 yer = ayak + ileri * 1.6f + sag * 2.8f + Vector3.up * 1.9f;
            Vector3 bak = yer - ayak; bak.y = 0f;
            // The canvas is read looking along its +z, so +z points away from the player.
            rt.SetPositionAndRotation(yer, Quaternion.LookRotation(bak.normalized, Vector3.up));
            // The hit plane is computed once here, so it matches the board only while the board
            // stays where it was placed.
            panoDuzlem = new Plane(rt.forward, rt.position);

            var arka = Panel(rt, "Arka", ORTA, ORTA, Vector2.zero, Vector2.zero, new Color(0.04f, 0.05f, 0.07f, 0.96f), 30);
            Doldur(arka.rectTransform);
            Cerceve(arka, new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.45f), 30);
            var bas = YaziF(sayiYazi, rt, "Baslik", "YÜKSELTMELER", 72, TextAnchor.MiddleCenter, Color.white, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -18), new Vector2(PANO_W, 84));
            var bg = bas.gameObject.AddComponent<Gradyan>(); bg.ust = ALTIN_UST; bg.alt = ALTIN_ALT;
            panoKirpinti = YaziF(sayiYazi, rt, "Kirpinti", "", 44, TextAnchor.MiddleCenter, ALTIN, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -104), new Vector2(PANO_W, 52));
            for (int i = 0; i < liste.Count; i++)
                panoSatir.Add(PanoSatirKur(rt, liste[i], -PANO_UST - i * PANO_SATIR));
            Yazi(rt, "Alt", "Nişan alın, sol tık: yükselt", 22, TextAnchor.MiddleCenter, GRI, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 14), new Vector2(PANO_W, 30), false, FontStyle.Normal);
        }

        Satir PanoSatirKur(Transform e, Yetenek y, float ust)
        {
            var s = new Satir { y = y };
            // Rows are 860 × 76, leaving 20 units on each side and 8 units between rows.
            s.arka = Panel(e, "Satir_" + y.kimlik, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, ust), new Vector2(PANO_W - 40, PANO_SATIR - 8), KART, 14);
            s.rt = s.arka.rectTransform;
            var t = s.arka.transform;
            Yazi(t, "Ad", y.ad, 30, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(20, 0), new Vector2(280, 40), false, FontStyle.Bold);
            s.pip = Pipler(t, y.enCok, new Vector2(0, 0.5f), new Vector2(300, 0), 170, 12);
            s.seviye = YaziF(sayiYazi, t, "Seviye", "", 30, TextAnchor.MiddleLeft, GRI, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(478, 0), new Vector2(70, 40));
            s.bedel = YaziF(sayiYazi, t, "Bedel", "", 30, TextAnchor.MiddleRight, ALTIN, new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-148, 0), new Vector2(170, 44));
            // No button on the board: the pill only shows the state; a left click buys.
            s.dugmeResim = Panel(t, "Durum", new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-12, 0), new Vector2(126, 50), YESIL, 14);
            // These two fields take the place a button would on a Tab card, so KartGuncelle can
            // recolour the pill and its label the same way.
            s.dugmeYazi = YaziF(sayiYazi, s.dugmeResim.transform, "Y", "", 26, TextAnchor.MiddleCenter, YESIL_KOYU, ORTA, ORTA, new Vector2(0, 1), new Vector2(126, 44));
            return s;
        }

        /// <summary>Nişangah panodaki bir satırda mı (erişim içinde)? Sol tık o yükseltmeyi alır.</summary>
        void PanoNisan()
        {
            int secili = -1;
            // Aiming is off while a menu or the Tab window is open, or when there are no rows. In
            // those cases `secili` stays −1.
            if (panoYuk && oyuncu && oyuncu.kamera && !MenuAcik && !pencere.activeSelf && panoSatir.Count > 0)
            {
                Transform k = oyuncu.kamera.transform;
                var isin = new Ray(k.position, k.forward);
                // Only hits in front of the camera and within the player's reach count.
                if (panoDuzlem.Raycast(isin, out float uzak) && uzak <= oyuncu.Erisim)
                {
                    // Board-local canvas units: y measured down from the first row's top.
                    Vector3 p = panoYuk.InverseTransformPoint(isin.GetPoint(uzak));
                    // The canvas pivot is its centre, so its top edge is at height/2. With height
                    // 730 the top is 365, and a hit at p.y = 100 gives 365 − 170 − 100 = 95 units
                    // below the first row's top.
                    float asagi = ((RectTransform)panoYuk).sizeDelta.y / 2f - PANO_UST - p.y;
                    int i = Mathf.FloorToInt(asagi / PANO_SATIR);
                    // 95 / 84 floors to row 1. Hits above the first row, below the last, or beyond
                    // 430 units from the centre line (the rows' half-width) select nothing.
                    if (asagi >= 0f && i < panoSatir.Count && Mathf.Abs(p.x) <= PANO_W / 2f - 20f) secili = i;
                }
            }
            // Refreshes are requested only when the aimed row changes, not every frame.
            if (secili != panoSecili) { panoSecili = secili; yenile = true; }
            PanoHedefte = secili >= 0;
            var fare = Mouse.current;
            // wasPressedThisFrame buys once per click even if the button is held down.
            if (PanoHedefte && fare != null && fare.leftButton.wasPressedThisFrame) Satinal(panoSatir[secili].y);
        }

        // ---------------- Ayar satırları ----------------

        /// <summary>"−" ve "+" düğmeleri; ayar anahtarıyla adlanır (Eksi_x / Arti_x).</summary>
        void AdimDugmeleri(RectTransform s, AyarTanim t, float arti, float eksi)
        {
            // The offsets count from the row's right edge. Each button is 64 wide, so a − at 306
            // covers 306–370 from the right, which is why SayiSatiri reserves 370.
            Dugme(s, "Eksi_" + t.anahtar, "−", new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-eksi, 0), new Vector2(64, 60),
                new Color(1, 1, 1, 0.08f), Color.white, 38, () => Adimla(t, -1), out _, 14);
            Dugme(s, "Arti_" + t.anahtar, "+", new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-arti, 0), new Vector2(64, 60),
                new Color(1, 1, 1, 0.08f), Color.white, 38, () => Adimla(t, 1), out _, 14);
        }

        /// <summary>Satır gövdesi: ad + açıklama, yüksekliği açıklamaya göre.</summary>
        Text SatirBaslat(AyarTanim t, float sagPay, out RectTransform s)
        {
            s = SatirKok(78);
            // The description gets whatever width is left after the left padding and the
            // right-hand controls (`sagPay`).
            var ac = SolYazi(s, t.ad, AciklamaYazi(t), IC_W - 26 - sagPay - 20);
            SatirBoyu(s, SatirYuk(ac));
            // The description is stored by setting key so Adimla can write limit notes under the
            // right row.
            aciklamalar[t.anahtar] = ac;
            return ac;
        }

        /// <summary>Sayı satırı: − [değer] +. Değer yazılıp Enter'a basılınca alınır.</summary>
        void SayiSatiri(AyarTanim t)
        {
            var ac = SatirBaslat(t, 370, out var s);
            AdimDugmeleri(s, t, 22, 306);
            // The field is named after the setting's key, so it can be found by name.
            var g = Giris(s, t.anahtar, new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-96, 0), new Vector2(200, 60), 26, TextAnchor.MiddleCenter, OrnekYazi(t));
            g.text = DegerYazi(t, t.deger);
            // Unity's onEndEdit fires on Enter and also when the field loses focus, so both apply
            // the typed value.
            g.onEndEdit.AddListener(v => DegerYazildi(t, v, g, ac));
            // The refresh skips a focused field so it never overwrites what the user is typing.
            satirlar.Add(() => { if (g && !g.isFocused) g.text = DegerYazi(t, t.deger); });
        }

        void SecimSatiri(AyarTanim t)
        {
            SatirBaslat(t, 340, out var s);
            var d = Dugme(s, "Secim_" + t.anahtar, OyunAyar.Yazi(t), new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-22, 0), new Vector2(320, 60),
                new Color(1, 1, 1, 0.08f), Color.white, 26, () => ListeAc(t), out Text y, 14);
            Cerceve((Image)d.targetGraphic, new Color(1, 1, 1, 0.16f), 14);
            satirlar.Add(() => Ata(y, OyunAyar.Yazi(t)));
        }

        /// <summary>Açık/kapalı anahtarı: yeşil hap + kayan topuz.</summary>
        void AnahtarSatiri(AyarTanim t)
        {
            SatirBaslat(t, 172, out var s);
            var d = Dugme(s, "Anahtar_" + t.anahtar, "", new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-22, 0), new Vector2(150, 56),
                Color.white, Color.white, 24, () => { OyunAyar.Ata(t.anahtar, OyunAyar.B(t.anahtar) ? 0 : 1); Ses.Cal("tik", 0.3f); }, out Text y, 28);
            var img = (Image)d.targetGraphic;
            var topuz = Panel(img.transform, "Topuz", new Vector2(0, 0.5f), ORTA, new Vector2(28, 0), new Vector2(44, 44), Color.white, 22).rectTransform;
            Action goster = () =>
            {
                bool a = t.deger >= 0.5;
                img.color = a ? YESIL : new Color(1, 1, 1, 0.12f);
                Ata(y, a ? "Açık" : "Kapalı");
                y.color = a ? YESIL_KOYU : GRI;
                // The label moves to the side opposite the knob: the knob sits at x 122 when on
                // and 28 when off, inside a 150-wide pill.
                y.rectTransform.anchoredPosition = new Vector2(a ? -20 : 22, 1);
                topuz.anchoredPosition = new Vector2(a ? 122 : 28, 0);
            };
            // Called once now so the first frame shows the stored state, then registered for later
            // refreshes.
            goster();
            satirlar.Add(goster);
        }

        /// <summary>Ses düzeyi: − [çubuk] %değer +.</summary>
        void CubukSatiri(AyarTanim t)
        {
            SatirBaslat(t, 510, out var s);
            AdimDugmeleri(s, t, 22, 446);
            // The 240-wide track covers 196–436 from the right, between the value text (96–186)
            // and the − button (446–510).
            var yol = Panel(s, "Cubuk_" + t.anahtar, new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-196, 0), new Vector2(240, 14), new Color(1, 1, 1, 0.1f), 7);
            var dolgu = Panel(yol.transform, "Dolgu", new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(0, 14), ALTIN, 7).rectTransform;
            var d = YaziF(sayiYazi, s, "Deger", "", 32, TextAnchor.MiddleCenter, Color.white, new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-96, 0), new Vector2(90, 40));
            Action goster = () =>
            {
                // The lower bound of 1e-9 avoids dividing by zero when min equals max. With range
                // 0–1 and a value of 0.25 the fill is 60 of 240 units.
                float o = (float)((t.deger - t.min) / Math.Max(1e-9, t.max - t.min));
                dolgu.sizeDelta = new Vector2(240f * Mathf.Clamp01(o), 14f);
                Ata(d, DegerYazi(t, t.deger));
            };
            goster();
            satirlar.Add(goster);
        }

        /// <summary>Yayın kodu: alan + KAYDET; Enter da kaydeder. Altında denetim notu.</summary>
        void KodSatiri()
        {
            var s = SatirKok(176);
            // The field leaves 216 units on the right for the 200-wide KAYDET button plus a gap.
            kodAlan = Giris(s, "KodAlan", new Vector2(0, 1), new Vector2(0, 1), new Vector2(26, -20), new Vector2(IC_W - 52 - 216, 70), 28, TextAnchor.MiddleLeft, "Yayın kodunu buraya yapıştırın");
            kodAlan.characterLimit = 64;
            kodAlan.text = kodYazi;
            // `kodYazi` follows every keystroke, so the typed code survives even if the row is
            // rebuilt.
            kodAlan.onValueChanged.AddListener(v => kodYazi = v ?? "");
            kodAlan.onEndEdit.AddListener(v => { kodYazi = v ?? ""; KodKaydet(); });
            Dugme(s, "KodKaydet", "KAYDET", Vector2.one, Vector2.one, new Vector2(-26, -20), new Vector2(200, 70), YESIL, YESIL_KOYU, 32, KodKaydet, out _, 16, sayiYazi);
            // The note was stored by KodNot even before this row existed.
            notT = Yazi(s, "Not", kodNot, 21, TextAnchor.UpperLeft, kodNotRenk, new Vector2(0, 1), new Vector2(0, 1), new Vector2(26, -104), new Vector2(IC_W - 52, 26), false, FontStyle.Normal);
            notT.horizontalOverflow = HorizontalWrapMode.Wrap;
        }

        /// <summary>Hediyeler sekmesi: her eylem, bağlı hediyeleri ve bağlama düğmesi; en altta bilinmeyen hediye.</summary>
        void HediyeSekmesi()
        {
            MenuBolum("HEDİYE BAĞLANTILARI");
            const float x = 330f, sag = IC_W - 26 - 190 - 16;
            // `sigan` is how many 56-unit picture slots fit between x 330 and the bind button,
            // always at least one.
            int sigan = Mathf.Max(1, (int)((sag - x) / 56f));
            foreach (string e in HediyeEslem.EYLEM)
            {
                var hl = HediyeEslem.Hediyeler(e);
                var s = SatirKok(112);
                Yazi(s, "Ad", HediyeEslem.Ad(e), 30, TextAnchor.UpperLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(26, -17), new Vector2(290, 36), false, FontStyle.Bold);
                Yazi(s, "Aciklama", REHBER.TryGetValue(e, out var r) ? r : "", 21, TextAnchor.UpperLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(26, -57), new Vector2(290, 26), false, FontStyle.Normal);
                // With no gifts there is no picture row, so the text moves up from 68 to 40.
                float ustY = hl.Count == 0 ? 40 : 68;
                var adlar = Yazi(s, "Hediyeler", hl.Count == 0 ? "Bağlı hediye yok" : string.Join(", ", hl), 20, TextAnchor.UpperLeft,
                    hl.Count == 0 ? SOLUK_YAZI : Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(x, -ustY), new Vector2(sag - x, 26), false, FontStyle.Normal);
                adlar.horizontalOverflow = HorizontalWrapMode.Wrap;
                // Rows are at least 112 tall and grow with the wrapped list of names.
                float h = Mathf.Max(112, ustY + adlar.preferredHeight + 16);
                SatirBoyu(s, h);
                // Pictures sit in a row above the names; anchored at mid-height, so placed from the final height.
                for (int i = 0; i < hl.Count && i < sigan; i++) HediyeResmi(s, hl[i], new Vector2(x + 24 + i * 56, h / 2f - 38), 48);
                Dugme(s, "Bagla_" + e, "+ HEDİYE", new Vector2(1, 0.5f), new Vector2(1, 0.5f), new Vector2(-22, 0), new Vector2(190, 60),
                    new Color(YESIL.r, YESIL.g, YESIL.b, 0.14f), YESIL, 28, () => SeciciAc(e), out _, 14, sayiYazi);
            }
            MenuBolum("LİSTEDE OLMAYAN HEDİYE");
            AyarlariDiz("hediye");
        }

        /// <summary>Hediye resmi; adresi bilinmiyorsa (ya da gelene dek) baş harfli renkli rozet.</summary>
        void HediyeResmi(Transform e, string ad, Vector2 konum, float boy)
        {
            // A circle (corner radius half the size) coloured from the gift name sits under the
            // letter, and the photo covers it.
            var k = Panel(e, "Resim", new Vector2(0, 0.5f), ORTA, konum, new Vector2(boy, boy), HarfRengi(ad), boy / 2f);
            string harf = string.IsNullOrEmpty(ad) ? "?" : ad.Substring(0, 1).ToUpper(TR);
            Yazi(k.transform, "Harf", harf, Mathf.RoundToInt(boy * 0.5f), TextAnchor.MiddleCenter, new Color(0.06f, 0.05f, 0.03f), ORTA, ORTA, new Vector2(0, 1), new Vector2(boy, boy), false, FontStyle.Bold);
            // Pictures are looked up by the name after Sade. A missing or empty address leaves
            // just the letter badge.
            if (!hediyeResim.TryGetValue(Sade(ad), out string url) || string.IsNullOrEmpty(url)) return;
            var img = Dikdortgen(k.transform, "Foto", ORTA, ORTA, Vector2.zero, new Vector2(boy, boy)).gameObject.AddComponent<RawImage>();
            // The photo starts fully transparent over the badge.
            img.raycastTarget = false; img.color = new Color(1, 1, 1, 0);
            ResimYukle(url, img);
        }

        /// <summary>Yazılan değeri çözer ve atar; anlaşılmazsa ya da sınıra kırpılırsa sınırları not düşer.</summary>
        void DegerYazildi(AyarTanim t, string metin, InputField g, Text not)
        {
            // A value that can't be parsed leaves the setting unchanged and shows the limits in
            // red. A value OyunAyar.Ata reports as adjusted shows them in orange.
            if (!OyunAyar.Coz(t, metin, out double v))
                Not(not, "Anlaşılmadı. Sınırlar: " + OyunAyar.SinirYazi(t), KIRMIZIMSI);
            else if (OyunAyar.Ata(t.anahtar, v))
                Not(not, "Sınırlar: " + OyunAyar.SinirYazi(t), TURUNCU);
            // Either way the field is rewritten from the stored value, so it always shows what was
            // actually kept.
            if (g) g.text = DegerYazi(t, t.deger);
        }

        /// <summary>− / + adımı: parada 1-2-2,5-5 merdiveni, ötekilerde Adim kadar.</summary>
        void Adimla(AyarTanim t, int yon)
        {
            // A null setting or a zero step does nothing at all, not even the click sound.
            if (t == null || yon == 0) return;
            double v = t.deger;
            if (t.tur == AyarTur.Para)
                for (int i = 0; i < Math.Abs(yon); i++) v = Merdiven(v, Math.Sign(yon));
            else v += yon * Adim(t);
            // A limit note appears only when Ata reports the value was adjusted and the row's
            // description exists.
            if (OyunAyar.Ata(t.anahtar, v) && aciklamalar.TryGetValue(t.anahtar, out Text ac))
                Not(ac, "Sınırlar: " + OyunAyar.SinirYazi(t), TURUNCU);
            // The click plays even when the value was already at a limit.
            Ses.Cal("tik", 0.2f, 0, 0.03f);
        }
    }
}
