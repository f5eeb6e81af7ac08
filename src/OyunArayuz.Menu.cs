/*
 * Builds the game's settings menu at runtime and lays out the rows of its active tab; it also
 * generates a tileable frosted-ice texture. MenuKur creates the whole card once: a dimming
 * curtain, a title, a tab bar, a masked scrolling area, fixed bottom buttons and a hidden warning
 * plate. It then subscribes to settings-change events and leaves the menu hidden. SekmeAc rebuilds
 * the scroll content for one tab, so MenuKur must run first to create icerik and kaydir. The row
 * helpers share the vertical cursor imlec, which each one advances as it places content top to
 * bottom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Ogutucu
{
    public partial class OyunArayuz : MonoBehaviour
    {
        // ==================== SPRITE SANATI (runtime) ====================
        static Texture2D BuzDokusu()
        {
            // Uses Repeat wrapping so the 256×256 texture can tile without visible seams.
            const int n = 256;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear, name = "KK_Buz" };
            var piksel = new Color32[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // Maps each pixel to the range -1..1 on both axes, so x=0 gives u=-1 and x=255
                    // gives u=1.
                    float u = x / (float)(n - 1) * 2 - 1, v = y / (float)(n - 1) * 2 - 1;
                    // A power-5 superellipse distance: 0 at the centre, 1 along the square's edges
                    // and about 1.149 (2^(1/5)) at the corners, so the frost gathers at the
                    // borders.
                    float kose = Mathf.Pow(Mathf.Pow(Mathf.Abs(u), 5f) + Mathf.Pow(Mathf.Abs(v), 5f), 1f / 5f);
                    float f1 = Mathf.PerlinNoise(x * .045f + 3.1f, y * .045f + 7.7f);
                    float f2 = Mathf.PerlinNoise(x * .16f + 11f, y * .16f + 5f);
                    // Two Perlin octaves roughen the border by up to ±0.11 and ±0.04.
                    float z = kose + (f1 - .5f) * .22f + (f2 - .5f) * .08f;
                    // Alpha is 0 for z up to 0.78 and rises smoothly to 1 at z=1.05, so the middle
                    // stays fully transparent.
                    float a = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.78f, 1.05f, z));
                    // The product of two noise-warped sines, raised to the 6th power, keeps only
                    // narrow bright streaks that read as crystals.
                    float k = Mathf.Pow(Mathf.Abs(Mathf.Sin(u * 13f + f1 * 6f) * Mathf.Sin(v * 11f + f2 * 5f)), 6f);
                    // The trailing 0.75 caps the final opacity at 75%.
                    a = Mathf.Clamp01(a * (.78f + .22f * f2) + k * a * .25f) * .75f;
                    var buz = Color.Lerp(new Color(.7f, .88f, 1f), Color.white, Mathf.Clamp01(f2 * .8f + k));
                    // The row-major index y*n+x matches the pixel layout SetPixels32 expects.
                    piksel[y * n + x] = new Color32((byte)(buz.r * 255), (byte)(buz.g * 255), (byte)(buz.b * 255), (byte)(a * 255));
                }
            t.SetPixels32(piksel);
            // No mipmaps are generated, and makeNoLongerReadable drops the CPU copy, so the pixels
            // cannot be read back afterwards.
            t.Apply(false, true);
            return t;
        }
        // ==================== MENU ====================

        void MenuKur()
        {
            var kok = Tuval("Arayuz_Menu", 30);
            // Keeping the root object in menu lets the whole menu be shown or hidden with one
            // SetActive call.
            menu = kok.gameObject;

            var perde = Resim(kok.transform, "Perde", ORTA, ORTA, Vector2.zero, Vector2.zero, new Color(0, 0, 0, 0.74f));
            Doldur(perde.rectTransform, 0);
            // The full-screen curtain catches raycasts, so clicks cannot reach anything behind the
            // open menu.
            perde.raycastTarget = true;

            // Kart (dikey: baslik, sekmeler, kaydirilan ayarlar, altta sabit dugmeler)
            var kart = Panel(kok.transform, "Kart", ORTA, ORTA, Vector2.zero, new Vector2(KART_W, KART_H), Color.white, 30, false);
            var kg = kart.gameObject.AddComponent<Gradyan>();
            kg.ust = new Color(0.085f, 0.095f, 0.125f, 1); kg.alt = new Color(0.026f, 0.03f, 0.042f, 1);
            // The card itself also blocks raycasts, so clicks on its empty areas do not fall
            // through to the curtain.
            kart.raycastTarget = true;
            Cerceve(kart, new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.38f), 30);
            Resim(kart.transform, "UstIsik", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -3), new Vector2(860, 2), new Color(1, .92f, .65f, .28f));
            menuKart = kart.rectTransform;
            var t = kart.transform;
            var baslik = YaziF(sayiYazi, t, "Baslik", "PARA TOPLAMA", 74, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(46, -22), new Vector2(640, 86));
            var bg = baslik.gameObject.AddComponent<Gradyan>(); bg.ust = ALTIN_UST; bg.alt = ALTIN_ALT;
            Golge(baslik, 2.4f, 5);
            YaziF(sayiYazi, t, "Ayarlar", "AYARLAR", 34, TextAnchor.MiddleRight, Color.white, Vector2.one, Vector2.one, new Vector2(-46, -30), new Vector2(300, 40));
            Yazi(t, "Surum", "Sürüm " + Application.version, 19, TextAnchor.MiddleRight, SOLUK_YAZI, Vector2.one, Vector2.one, new Vector2(-46, -72), new Vector2(300, 26), false, FontStyle.Normal);
            // Starts empty and is filled from outside this method.
            menuDurum = Yazi(t, "Durum", "", 21, TextAnchor.MiddleLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(48, -110), new Vector2(IC_W, 28), false, FontStyle.Normal);

            // Sekme cubugu - renklendirilmis blok yerine altin cizgi + gri yazi,
            // aralara ince ayrac cizgileri (net, ferah ayrim)
            Resim(t, "Ayrac", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -150), new Vector2(940, 1), KENAR);
            // Tabs split the 940-px bar evenly; with 4 tabs each one is 235 px wide.
            sekmeGen = 940f / OyunAyar.SEKME.Length;
            for (int i = 0; i < OyunAyar.SEKME.Length; i++)
            {
                // id is declared inside the loop body, so each click lambda captures its own tab
                // id. A click on the tab that is already open does nothing, so it plays no sound
                // and does not rebuild.
                var (id, ad) = OyunAyar.SEKME[i];
                var dg = Dugme(t, "Sekme_" + id, ad, new Vector2(0, 1), new Vector2(0, 1), new Vector2(30 + i * sekmeGen, -156), new Vector2(sekmeGen, 70), new Color(1, 1, 1, 0.02f), GRI, 25,
                    () => { if (sekme != id) { Ses.Cal("tik", .35f, 0, .03f); SekmeAc(id); } }, out var sy, 12, sayiYazi);
                // Text and background are stored by tab id so SekmeAc can recolour the active tab.
                sekmeYazi[id] = sy;
                sekmeArka[id] = (Image)dg.targetGraphic;
            }
            // The gold underline starts centred under the first tab and is 40 px narrower than a
            // tab.
            sekmeCizgi = Panel(t, "SekmeCizgi", new Vector2(0, 1), ORTA, new Vector2(30 + sekmeGen / 2f, -228), new Vector2(sekmeGen - 40, 4), ALTIN, 2, false).rectTransform;
            Resim(t, "Ayrac2", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -231), new Vector2(940, 1), KENAR);

            // Kaydirilan ic alan
            float gor = 1320;
            // The 1320-px viewport sits directly below the fixed header of height UST_H.
            var gorunum = Dikdortgen(t, "Gorunum", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -UST_H), new Vector2(952, gor));
            gorunum.gameObject.AddComponent<Image>().color = Color.clear;
            gorunum.gameObject.GetComponent<Image>().raycastTarget = true; // bos alanda da surukleme calissin
            // The mask clips the rows with an 18-px soft fade at the top and bottom edges.
            gorunum.gameObject.AddComponent<RectMask2D>().softness = new Vector2Int(0, 18);
            // The height of 100 is only a starting value; SekmeAc sets the real height once the
            // tab's rows are laid out.
            icerik = Dikdortgen(gorunum, "Icerik", new Vector2(0.5f, 1), new Vector2(0.5f, 1), Vector2.zero, new Vector2(IC_W, 100));
            // The scrollbar is 20 px shorter than the viewport and sits on the card's right edge.
            kaydir = KaydirmaKur(gorunum, icerik, t, new Vector2(-12, -256), gor - 20);
            // Sabit alt bolge (sekmeden bagimsiz): ayirac + varsayilana don + son dugmeler
            Resim(t, "Ayrac3", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 206), new Vector2(940, 1), KENAR);
            // Dugme returns the Button; its targetGraphic is the Image that Panel created, so the
            // cast lets a frame be drawn around it.
            Cerceve((Image)Dugme(t, "Varsayilan", "VARSAYILANA DÖN", Vector2.zero, Vector2.zero, new Vector2(44, 70), new Vector2(262, 92),
                new Color(1, 1, 1, 0.05f), GRI, 25, VarsayilanSor, out _, 16, sayiYazi).targetGraphic, new Color(1, 1, 1, .16f), 16);
            Dugme(t, "Ana", "YAYINA HAZIRIM", Vector2.zero, Vector2.zero, new Vector2(330, 70), new Vector2(440, 92), YESIL, YESIL_KOYU, 40, AnaDugme, out anaDugmeYazi, 16, sayiYazi);
            // Quitting happens only after the confirmation dialog is accepted.
            Dugme(t, "Cikis", "ÇIKIŞ", Vector2.zero, Vector2.zero, new Vector2(786, 70), new Vector2(170, 92), new Color(1, 1, 1, 0.08f), GRI, 30,
                () => OnayAc("Oyun kapansın mı?", "KAPAT", () => Application.Quit()), out _, 16, sayiYazi);
            Yazi(t, "Alt", "Esc: menü      Tab: yetenekler      Değeri yazıp Enter'a basın", 19, TextAnchor.MiddleCenter, SOLUK_YAZI, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 22), new Vector2(KART_W, 26), false, FontStyle.Normal);
            // Kart-ici uyari plakasi
            menuUyari = Panel(t, "Uyari", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 228), new Vector2(600, 52), new Color(0.07f, 0.08f, 0.1f, .97f), 26, false);
            Cerceve(menuUyari, new Color(ALTIN.r, ALTIN.g, ALTIN.b, .6f), 26);
            menuUyariT = Yazi(menuUyari.transform, "Y", "", 22, TextAnchor.MiddleCenter, Color.white, ORTA, ORTA, Vector2.zero, new Vector2(900, 44), false, FontStyle.Bold);
            // The plate stays hidden until MenuUyari shows it.
            menuUyari.gameObject.SetActive(false);
            // These handlers are added on every MenuKur call.
            OyunAyar.Degisti += AyarDegistiMenu;
            HediyeEslem.Degisti += EslemDegisti;
            // The menu is fully built but starts hidden.
            menu.SetActive(false);
        }

        ScrollRect KaydirmaKur(RectTransform vp, RectTransform ic, Transform cubukEbeveyn, Vector2 cubukYer, float cubukBoy)
        {
            // The ScrollRect is vertical-only and Clamped, so content cannot be dragged past its
            // ends. A deceleration rate of 0.08 makes inertia die out quickly.
            var sr = vp.gameObject.AddComponent<ScrollRect>();
            sr.viewport = vp; sr.content = ic; sr.horizontal = false; sr.vertical = true;
            sr.movementType = ScrollRect.MovementType.Clamped; sr.scrollSensitivity = 26;
            sr.inertia = true; sr.decelerationRate = 0.08f;
            var cubuk = Panel(cubukEbeveyn, "Kaydirma", Vector2.one, Vector2.one, cubukYer, new Vector2(10, cubukBoy), new Color(1, 1, 1, 0.05f), 5, false);
            cubuk.raycastTarget = true;
            // Alan fills the bar and acts as the handle's slide area; the Scrollbar component
            // sizes the handle to the visible fraction.
            var alan = Dikdortgen(cubuk.transform, "Alan", ORTA, ORTA, Vector2.zero, Vector2.zero);
            Doldur(alan, 0);
            var el = Panel(alan, "Tutamak", ORTA, ORTA, Vector2.zero, Vector2.zero, new Color(1, 1, 1, 0.3f), 5, false);
            el.raycastTarget = true;
            var sb = cubuk.gameObject.AddComponent<Scrollbar>();
            // BottomToTop matches the ScrollRect's vertical position, where 1 is the top.
            sb.handleRect = el.rectTransform; sb.targetGraphic = el; sb.direction = Scrollbar.Direction.BottomToTop;
            sb.navigation = new Navigation { mode = Navigation.Mode.None };
            // AutoHide hides the bar when the content fits inside the viewport.
            sr.verticalScrollbar = sb; sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            return sr;
        }

        Button Dugme(Transform e, string ad, string metin, Vector2 capa, Vector2 pivot, Vector2 konum, Vector2 boyut,
            Color renk, Color yaziRenk, int boy, UnityEngine.Events.UnityAction tik, out Text yazi, float kose = 14, Font f = null)
        {
            // The corner radius is capped at half the height, so a 20-px-high button asking for 14
            // gets 10 and becomes a pill.
            var ar = Panel(e, ad, capa, pivot, konum, boyut, renk, Mathf.Min(kose, boyut.y / 2f), false);
            ar.raycastTarget = true;
            var b = ar.gameObject.AddComponent<Button>();
            b.targetGraphic = ar;
            var cb = b.colors;
            // Tint colours multiply the graphic's colour, so values above 1 brighten on hover. The
            // 1.6 alpha also makes faint backgrounds more visible; an alpha of 0.05 becomes 0.08.
            cb.highlightedColor = new Color(1.18f, 1.18f, 1.18f, 1.6f); // isik bindirme
            cb.pressedColor = new Color(0.82f, 0.82f, 0.82f); cb.selectedColor = Color.white; cb.fadeDuration = .06f;
            b.colors = cb;
            // Turning navigation off stops keyboard or gamepad input from moving focus between
            // buttons.
            b.navigation = new Navigation { mode = Navigation.Mode.None };
            if (tik != null) b.onClick.AddListener(tik);
            // With no font, the default bold Yazi label is used; either way the label is raised by
            // 1 px.
            yazi = f ? YaziF(f, ar.transform, "Y", metin, boy, TextAnchor.MiddleCenter, yaziRenk, ORTA, ORTA, new Vector2(0, 1), boyut)
                     : Yazi(ar.transform, "Y", metin, boy, TextAnchor.MiddleCenter, yaziRenk, ORTA, ORTA, new Vector2(0, 1), boyut, false, FontStyle.Bold);
            return b;
        }

        // ---------------- Arayuz: yardimcilar ----------------
        void GirisRenk(InputField a)
        {
            // Gives the input a 2-px gold caret and a translucent gold selection, and restricts
            // entry to a single line.
            a.customCaretColor = true; a.caretColor = ALTIN; a.caretWidth = 2;
            a.selectionColor = new Color(1f, .8f, .26f, .35f);
            a.lineType = InputField.LineType.SingleLine;
            a.navigation = new Navigation { mode = Navigation.Mode.None };
        }

        RectTransform SatirKok(float h)
        {
            // Places the row at the cursor and advances the cursor by the height plus a 10-px gap.
            // With imlec 10 and h 78, the row sits at -10 and the cursor moves to 98.
            var ar = Panel(icerik, "Satir", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -imlec), new Vector2(IC_W, h), MENU_SATIR, 16, false);
            imlec += h + 10;
            return ar.rectTransform;
        }
        /// <summary>
        /// Changes under half a pixel are ignored. Rows already placed below are not moved, so call
        /// this before adding later rows.
        /// </summary>
        void SatirBoyu(RectTransform s, float h) { var es = s.sizeDelta.y; if (Mathf.Abs(h - es) < .5f) return; s.sizeDelta = new Vector2(s.sizeDelta.x, h); imlec += h - es; }
        void MenuBolum(string ad)
        {
            imlec += 12;
            // The heading width is measured so the divider line can start 16 px after the text and
            // fill the rest of IC_W.
            float w = Mathf.Ceil(YaziF(sayiYazi, icerik, "Bolum_" + ad, ad, 26, TextAnchor.MiddleLeft, ALTIN, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -imlec), new Vector2(IC_W, 34)).preferredWidth);
            Resim(icerik, "Cizgi", new Vector2(0.5f, 1), new Vector2(0, 0.5f), new Vector2(-452 + w + 16, -imlec - 17), new Vector2(IC_W - w - 16, 1), new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.22f));
            imlec += 46;
        }

        /// <summary>Satirin sol ust icine ayar adi + (varsa) 2. satir acik aciklama.</summary>
        Text SolYazi(RectTransform s, string ad, string aciklama, float gen)
        {
            // With no description the name is centred vertically; otherwise the name sits at the
            // top and the description goes below it at y -57.
            bool tek = string.IsNullOrEmpty(aciklama);
            Yazi(s, "Ad", ad, 30, tek ? TextAnchor.MiddleLeft : TextAnchor.UpperLeft, Color.white, new Vector2(0, tek ? .5f : 1), new Vector2(0, tek ? .5f : 1), new Vector2(26, tek ? 0 : -17), new Vector2(gen, 36), false, FontStyle.Bold);
            var ac = Yazi(s, "Aciklama", aciklama ?? "", 21, TextAnchor.UpperLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(26, -57), new Vector2(gen, 26), false, FontStyle.Normal);
            ac.horizontalOverflow = HorizontalWrapMode.Wrap;
            ac.supportRichText = true;
            // Sinir + aciklama tek satira sigmiyorsa sinir ayri alt satira iner.
            if (ac.text.Contains("  <color=#6F7A86>(") && ac.preferredHeight > ac.fontSize * 1.6f)
                ac.text = ac.text.Replace("  <color=#6F7A86>(", "\n<color=#6F7A86>(");
            return ac;
        }
        /// <summary>
        /// A row with only a name is 78 high. With a description it is at least 102, so a 50-px
        /// description gives 57+50+20 = 127.
        /// </summary>
        static float SatirYuk(Text ac) { return string.IsNullOrEmpty(ac.text) ? 78 : Mathf.Max(102, 57 + ac.preferredHeight + 20); }

        static string AciklamaYazi(AyarTanim t)
        {
            string a = t.aciklama ?? "";
            // Secim/acik-kapali/ses ayarlarinin siniri yok: yazmaya gerek yok.
            if (t.tur != AyarTur.Secim && t.tur != AyarTur.AcikKapali && t.sekme != "ses")
                a += (a.Length > 0 ? "  " : "") + "<color=#6F7A86>(" + OyunAyar.SinirYazi(t) + ")</color>";
            return a;
        }
        static string DegerYazi(AyarTanim t, double v)
        {
            if (t.tur == AyarTur.Para) return OyunAyar.Kisa(v);
            // Decimal values keep up to two fractional digits, so 2 prints as "2". Whole numbers
            // get group separators; both are formatted with TR.
            string b = t.tur == AyarTur.Ondalik ? v.ToString("0.##", TR) : ((long)v).ToString("N0", TR);
            string u = t.birim ?? "";
            // A percent sign goes before the number, as in "%50"; a degree sign is attached after
            // it; any other unit follows a space.
            return u == "%" ? "%" + b : u == "°" ? b + "°" : u.Length > 0 ? b + " " + u : b;
        }
        static string OrnekYazi(AyarTanim t)
        {
            // Money samples are spelled out, decimals use a comma, and other types show their
            // default as a whole number.
            return t.tur == AyarTur.Para ? "25 milyon" : t.tur == AyarTur.Ondalik ? "1,5"
                : ((long)t.varsayilan).ToString(TR);
        }
        static double Adim(AyarTanim t)
        {
            // An explicit step other than 1 is used as it is. Otherwise percentages step by 5, and
            // seconds step by 5 when the maximum is over 120, else by 1.
            if (Math.Abs(t.adim - 1) > 1e-9) return t.adim;
            return t.tur == AyarTur.Yuzde ? 5 : t.tur == AyarTur.Saniye ? (t.max > 120 ? 5 : 1) : 1;
        }
        static double Merdiven(double v, int yon)
        {
            // 1 / 2 / 2,5 / 5 merdiveni: 10, 20, 25, 50, 100, 200, 250, 500...
            double[] oran = { 1, 2, 2.5, 5 };
            // taban is the largest power of ten not above v, and values below 1 are treated as 1.
            // The 12 candidates then run from taban/10 to 5×taban×10.
            double taban = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(1, v))));
            var adaylar = new List<double>();
            for (int k = -1; k <= 1; k++) foreach (var o in oran) adaylar.Add(o * taban * Math.Pow(10, k));
            adaylar.Sort();
            if (yon > 0)
            {
                // The 0.01% tolerance makes a value already on the ladder move on. For v=25 the
                // candidates are 1…500, so going up returns 50 and going down returns 20.
                foreach (var x in adaylar) if (x > v * 1.0001) return x;
                return adaylar[adaylar.Count - 1] * 2;
            }
            for (int k = adaylar.Count - 1; k >= 0; k--) if (adaylar[k] < v * .9999) return adaylar[k];
            return adaylar[0] / 2;
        }

        /// <summary>Kisa geri bildirim: sure dolunca ilk metne doner.</summary>
        void Not(Text ac, string yazi, Color renk, float sure = 3.5f)
        {
            // Unity's bool check also skips a Text that has already been destroyed.
            if (!ac) return;
            int v = notlar.FindIndex(n => n.Item1 == ac);
            // If a note is already pending on this Text, its saved original is kept. That way a
            // chain of notes still returns to the real first text and colour.
            string ilk = v >= 0 ? notlar[v].Item2 : ac.text; Color ilkR = v >= 0 ? notlar[v].Item3 : ac.color;
            if (v >= 0) notlar.RemoveAt(v);
            ac.text = yazi; ac.color = renk;
            // Unscaled time lets the note expire even while the game's time scale is 0.
            notlar.Add((ac, ilk, ilkR, Time.unscaledTime + sure));
        }
        /// <summary>Bilgilendirme: kart icinde ortalanmis kisa plaka, 3 sn gorunur.</summary>
        void MenuUyari(string s)
        {
            if (!menuUyari) return;
            menuUyariT.text = s;
            // The plate is the text width plus 60, kept between 300 and 920 px.
            menuUyari.rectTransform.sizeDelta = new Vector2(Mathf.Clamp(menuUyariT.preferredWidth + 60, 300, 920), 52);
            menuUyari.gameObject.SetActive(true);
            // menuUyariBitis holds the unscaled time at which the plate should be hidden.
            menuUyariBitis = Time.unscaledTime + 3f;
        }

        static string SekmeAdi(string id)
        {
            foreach (var (sid, ad) in OyunAyar.SEKME)
                if (sid == id) return ad;
            // An unknown id falls back to being shown as its own name.
            return id;
        }

        void SekmeAc(string id, bool konumKoru = false)
        {
            if (!icerik) return;
            // With konumKoru the scroll position survives the rebuild; otherwise the list returns
            // to the top.
            float eskiY = konumKoru ? icerik.anchoredPosition.y : 0f;
            sekme = id;
            KatmanKapat();
            satirlar.Clear();
            aciklamalar.Clear();
            notlar.Clear();
            // Children are destroyed in reverse. Destroy takes effect at the end of the frame, so
            // the old rows still exist during this frame.
            for (int i = icerik.childCount - 1; i >= 0; i--) Destroy(icerik.GetChild(i).gameObject);
            imlec = 10;
            if (id == "genel") GenelSekmesi();
            else if (id == "hediye") HediyeSekmesi();
            else AyarlariDiz(id);
            // 26 px of bottom padding is added before the cursor becomes the content height.
            imlec += 26;
            icerik.sizeDelta = new Vector2(IC_W, imlec);
            float gorH = ((RectTransform)kaydir.transform).rect.height;
            // The offset is clamped to the scrollable range. Content 2000 high in a 1320-px view
            // can scroll at most 680.
            icerik.anchoredPosition = new Vector2(0, Mathf.Clamp(eskiY, 0, Mathf.Max(0, imlec - gorH)));
            // Clearing the velocity stops leftover inertia from moving the new content.
            kaydir.velocity = Vector2.zero;
            foreach (var kv in sekmeYazi) kv.Value.color = kv.Key == id ? Color.white : GRI;
            foreach (var kv in sekmeArka) kv.Value.color = new Color(1, 1, 1, kv.Key == id ? .07f : .02f);
        }

        void AyarlariDiz(string sk, Action<AyarTanim> sonra = null)
        {
            string bolum = null;
            foreach (var t in OyunAyar.Liste)
            {
                if (t.sekme != sk) continue;
                // A heading is emitted only when the section changes between consecutive entries.
                // A section whose entries are not adjacent in OyunAyar.Liste therefore gets its
                // heading again.
                if (t.bolum != bolum)
                {
                    bolum = t.bolum;
                    if (!string.IsNullOrEmpty(bolum)) MenuBolum(bolum);
                }
                AyarSatiri(t);
                // Runs after each row, letting a caller insert extra content directly below a
                // specific setting.
                sonra?.Invoke(t);
            }
        }

        void AyarSatiri(AyarTanim t)
        {
            if (t == null) return;
            // Choice and on/off types are checked before the sound tab, so they keep their own
            // controls even on that tab; other sound settings get a slider.
            if (t.tur == AyarTur.Secim) { SecimSatiri(t); return; }
            if (t.tur == AyarTur.AcikKapali) { AnahtarSatiri(t); return; }
            if (t.sekme == "ses") { CubukSatiri(t); return; }
            SayiSatiri(t);
        }

        void GenelSekmesi()
        {
            MenuBolum("OYUN KODU");
            KodSatiri();
            // The table button is placed right after the setting whose key is "nasil".
            AyarlariDiz("genel", t => { if (t.anahtar == "nasil") TabloDugmesi(); });
        }

        void TabloDugmesi()
        {
            imlec += 4;
            // The lambda captures notYazi before it is assigned; it is only read on click, after
            // the text below has been created.
            Text notYazi = null;
            Dugme(icerik, "TabloGoster", "Nasıl oynanır tablosunu şimdi göster", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -imlec), new Vector2(IC_W, 64),
                new Color(1, 1, 1, 0.05f), GRI, 23, () =>
                {
                    // Once ready, the menu closes and the table is shown; before that, the click
                    // only explains what to do.
                    if (hazir) { MenuAc(false); TabloGoster(); return; }
                    if (notYazi) notYazi.text = "Önce YAYINA HAZIRIM'a basın: tablo yayına hazır olunca gösterilir.";
                }, out _);
            // Each 64-px button row adds 72 to the cursor, and the 26-px note row adds 30.
            imlec += 72;
            notYazi = Yazi(icerik, "TabloNot", "", 20, TextAnchor.MiddleCenter, ALTIN, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -imlec), new Vector2(IC_W, 26), false, FontStyle.Normal);
            imlec += 30;
        }
    }
}
