/*
 * Builds and runs the modal layer over the game menu: a dimmed backdrop with one window, used for
 * yes/no prompts, option lists and a gift-to-action picker. KatmanKur is the shared entry point:
 * it first closes any open layer, then builds a backdrop that closes the layer when clicked and a
 * window that absorbs clicks. The picker keeps its state in seciciEylem, seciciArama and
 * seciciListe. SeciciAc sets them, each search keystroke calls SeciciYenile to rebuild the grid,
 * and KatmanKapat clears them so a later rebuild returns at once. MenuGuncelle does the per-frame
 * work while the menu is open: ESC, card scaling, the tab underline and expiring notes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ObneRex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Ogutucu
{
    public partial class OyunArayuz : MonoBehaviour
    {
        /// <summary>
        /// Returns the same one of six colors for every name with the same normalized form. It
        /// hashes with a multiply-by-31 rolling sum. If the normalized string were the single
        /// character 'A' (65), h = 65 and 65 % 6 = 5, which picks the last (pink) entry.
        /// </summary>
        static Color HarfRengi(string ad)
        {
            Color[] renk = {
                new Color(1f, 0.8f, 0.26f), new Color(0.42f, 0.92f, 0.30f), new Color(1f, 0.55f, 0.20f),
                new Color(0.45f, 0.72f, 1.00f), new Color(0.82f, 0.56f, 1.00f), new Color(1f, 0.55f, 0.62f)
            };
            int h = 0;
            string k = HediyeEslem.Sade(ad);
            // In C#'s default unchecked context, long names overflow and wrap, so h can become
            // negative.
            for (int i = 0; i < k.Length; i++) h = h * 31 + k[i];
            // Masking with 0x7fffffff clears the sign bit, so the modulo result always stays in
            // 0..5 even after overflow.
            return renk[(h & 0x7fffffff) % renk.Length];
        }

        // ---------------- SEÇME KARTLARI ----------------

        RectTransform KatmanKur(string baslik, string alt, float w, float h)
        {
            // Only one layer exists at a time; closing the old one also resets picker state before
            // the new layer is built.
            KatmanKapat();
            // The backdrop is sized to the whole card and parented to menuKart, so it scales with
            // the card in MenuGuncelle.
            Image karartma = Panel(menuKart, "Katman", ORTA, ORTA, Vector2.zero, new Vector2(KART_W, KART_H), new Color(0, 0, 0, 0.62f), 30);
            karartma.raycastTarget = true;
            katman = karartma.rectTransform;
            // A click on the dimmed area outside the window closes the layer.
            Button perde = karartma.gameObject.AddComponent<Button>();
            perde.transition = Selectable.Transition.None;
            // Navigation is off, so keyboard or gamepad navigation never lands on this invisible
            // button.
            perde.navigation = new Navigation { mode = Navigation.Mode.None };
            perde.onClick.AddListener(KatmanKapat);

            Image kutu = Panel(karartma.transform, "Pencere", ORTA, ORTA, Vector2.zero, new Vector2(w, h), Color.white, 24);
            Gradyan gr = kutu.gameObject.AddComponent<Gradyan>();
            gr.ust = new Color(0.115f, 0.125f, 0.16f);
            gr.alt = new Color(0.045f, 0.05f, 0.065f);
            kutu.raycastTarget = true;
            // Pencerenin kendisi de düğme: içine tıklamak perdeye ulaşıp katmanı kapatmasın.
            Button pencere = kutu.gameObject.AddComponent<Button>();
            pencere.transition = Selectable.Transition.None;
            pencere.navigation = new Navigation { mode = Navigation.Mode.None };
            Cerceve(kutu, new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.45f), 24);

            // The title is 140 px narrower than the window, which leaves the top-right corner free
            // for the close button.
            YaziF(sayiYazi, kutu.transform, "Baslik", baslik, 40, TextAnchor.MiddleLeft, Color.white,
                new Vector2(0, 1), new Vector2(0, 1), new Vector2(34, -22), new Vector2(w - 140, 50));
            if (!string.IsNullOrEmpty(alt))
                Yazi(kutu.transform, "Alt", alt, 23, TextAnchor.UpperLeft, GRI, new Vector2(0, 1), new Vector2(0, 1), new Vector2(36, -78), new Vector2(w - 72, 30)).horizontalOverflow = HorizontalWrapMode.Wrap;

            Dugme(kutu.transform, "Kapat", "×", Vector2.one, Vector2.one, new Vector2(-18, -18), new Vector2(58, 58), new Color(1, 1, 1, 0.08f), Color.white, 42, KatmanKapat, out _, 29f);
            // Returns the window rather than the backdrop, so callers place their content inside
            // the window.
            return kutu.rectTransform;
        }

        void KatmanKapat()
        {
            // The Unity bool check also treats an already destroyed object as absent. Destroy
            // takes effect at the end of the frame.
            if (katman) Destroy(katman.gameObject);
            // Clearing seciciListe and seciciEylem makes any later SeciciYenile or SeciciSec call
            // return without effect.
            katman = null; seciciListe = null; seciciEylem = null;
        }

        void SeciciKapat() { KatmanKapat(); }
        void OnayKapat() { KatmanKapat(); }

        void OnayAc(string soru, string evetYazi, Action evet)
        {
            RectTransform k = KatmanKur("EMİN MİSİNİZ?", soru, 720, 340);
            // The layer is closed before the callback runs, so the callback sees no picker state
            // and can open a fresh layer.
            Dugme(k, "Evet", evetYazi, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(-150, 34), new Vector2(280, 84),
                new Color(0.86f, 0.33f, 0.27f), Color.white, 32, () => { KatmanKapat(); evet(); }, out _, 16f, sayiYazi);
            Dugme(k, "Hayir", "VAZGEÇ", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(150, 34), new Vector2(280, 84),
                new Color(1, 1, 1, 0.10f), Color.white, 32, KatmanKapat, out _, 16f, sayiYazi);
        }

        // ---------------- AYAR KOMUTLARI ----------------

        void VarsayilanSor()
        {
            // The tab key is copied into anahtar, so the lambda resets the tab that was shown when
            // the question was asked.
            string sekmeAd = SekmeAdi(sekme), anahtar = sekme;
            string soru = anahtar == "hediye"
                ? "Bütün hediye bağlantıları ilk hâline dönsün mü?"
                : sekmeAd + " sekmesindeki ayarlar varsayılan değerlere dönsün mü?";
            OnayAc(soru, "SIFIRLA", () =>
            {
                OyunAyar.SekmeyiSifirla(anahtar);
                // The tab is reopened so its rows show the values after the reset.
                SekmeAc(anahtar, true);
                MenuUyari(sekmeAd + ": varsayılan değerler yüklendi");
            });
        }

        void ListeAc(AyarTanim t)
        {
            int n = t.secenek.Length;
            // The height allows 120 px for the header, 66 px per option and 30 px of padding. For
            // example, 5 options give 480. It is capped at 1660, and beyond that the list scrolls
            // inside a view 124 px shorter than the window.
            float yukseklik = 120 + n * 66 + 30;
            RectTransform k = KatmanKur(t.ad, null, 640, Mathf.Min(yukseklik, 1660));

            RectTransform kap = Dikdortgen(k, "Gorunum", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -104), new Vector2(600, k.sizeDelta.y - 124));
            // The transparent image is a raycast target, so pointer events in the gaps between
            // rows still reach the viewport.
            Image sensor = kap.gameObject.AddComponent<Image>();
            sensor.color = Color.clear;
            sensor.raycastTarget = true;
            kap.gameObject.AddComponent<RectMask2D>();

            RectTransform ic = Dikdortgen(kap, "Icerik", new Vector2(0.5f, 1), new Vector2(0.5f, 1), Vector2.zero, new Vector2(560, n * 66));
            KaydirmaKur(kap, ic, k, new Vector2(-10, -104), k.sizeDelta.y - 124);

            // The option whose index equals the stored value is drawn gold with dark text.
            int su = OyunAyar.I(t.anahtar);
            for (int r = 0; r < n; r++)
            {
                // Copying r gives each click closure its own index; capturing r directly would
                // leave every button reading the final loop value.
                int no = r;
                bool secildi = (r == su);
                Dugme(ic, "S" + r, t.secenek[r], new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -r * 66), new Vector2(560, 58),
                    secildi ? ALTIN : new Color(1, 1, 1, 0.06f), secildi ? new Color(0.10f, 0.07f, 0.02f) : Color.white, 26,
                    () =>
                    {
                        OyunAyar.Ata(t.anahtar, no, true);
                        KatmanKapat();
                        Ses.Cal("tik", 0.30f);
                    }, out _, 14f, sayiYazi);
            }
        }

        // ---------------- HEDİYE → EYLEM EŞLEMESİ ----------------

        void SeciciAc(string e)
        {
            RectTransform k = KatmanKur("HEDİYE BAĞLA", "→  " + HediyeEslem.Ad(e), 900, 1500);
            seciciEylem = e;
            // The search text is reset each time the picker opens.
            seciciArama = "";

            Image ara = Panel(k, "Ara", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -124), new Vector2(832, 66), KUTU, 16);
            Cerceve(ara, new Color(1, 1, 1, 0.18f), 16);
            ara.raycastTarget = true;
            Text yazan = Yazi(ara.transform, "Metin", "", 28, TextAnchor.MiddleLeft, Color.white, ORTA, ORTA, Vector2.zero, new Vector2(792, 54), false, FontStyle.Bold);
            // Rich text is off, so a typed '<' or tag shows up literally instead of changing the
            // formatting.
            yazan.supportRichText = false;
            Text bos = Yazi(ara.transform, "Yer", "Ara ya da hediyenin TikTok'taki adını yaz (ör. Rose)", 25, TextAnchor.MiddleLeft, new Color(1, 1, 1, 0.28f), ORTA, ORTA, Vector2.zero, new Vector2(792, 54), false, FontStyle.Normal);
            InputField g = ara.gameObject.AddComponent<InputField>();
            g.textComponent = yazan; g.placeholder = bos; g.characterLimit = 40;
            g.targetGraphic = ara;
            GirisRenk(g);
            // Every edit rebuilds the whole grid; a null value is stored as an empty string.
            g.onValueChanged.AddListener((v) => { seciciArama = v ?? ""; SeciciYenile(); });

            float liste_h = 1260;
            RectTransform kap = Dikdortgen(k, "Gorunum", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -210), new Vector2(844, liste_h));
            Image sensor = kap.gameObject.AddComponent<Image>();
            sensor.color = Color.clear;
            sensor.raycastTarget = true;
            RectMask2D maske = kap.gameObject.AddComponent<RectMask2D>();
            // Softness fades the top and bottom 14 px of the list instead of cutting it off
            // sharply.
            maske.softness = new Vector2Int(0, 14);

            // The list starts at 100 px tall; SeciciYenile sets its real height.
            seciciListe = Dikdortgen(kap, "Liste", new Vector2(0.5f, 1), new Vector2(0.5f, 1), Vector2.zero, new Vector2(836, 100));
            KaydirmaKur(kap, seciciListe, k, new Vector2(-12, -210), liste_h);
            SeciciYenile();
        }

        /// <summary>
        /// Bilinen hediyeler, eylemlere bağlı hediyeler ve canlıda görülen adlar; her ad bir kez.
        /// </summary>
        List<string> SeciciAdlari()
        {
            List<string> liste = new List<string>();
            HashSet<string> gor = new HashSet<string>();
            // Names are deduplicated by their normalized key, so the first spelling seen wins. The
            // order is: known gifts, then gifts bound to actions, then names seen live.
            void Ekle(string a) { if (!string.IsNullOrEmpty(a) && gor.Add(Sade(a))) liste.Add(a); }

            foreach (string a in HediyeEslem.BILINEN) Ekle(a);
            foreach (string e in HediyeEslem.EYLEM)
                foreach (string a in HediyeEslem.Hediyeler(e)) Ekle(a);
            foreach (string a in hediyeAdlari) Ekle(a);
            return liste;
        }

        void SeciciYenile()
        {
            if (!seciciListe || seciciEylem == null) return;
            // The old grid is cleared first. Destroy is deferred, but the loop counts down from a
            // fixed start, so every child is queued.
            for (int i = seciciListe.childCount - 1; i >= 0; i--) Destroy(seciciListe.GetChild(i).gameObject);

            // Three columns with two 12 px gaps. At the initial width of 836, each cell is (836 -
            // 24) / 3 ≈ 270.7 px.
            float gen = seciciListe.sizeDelta.x, hucre = (gen - 24f) / 3f;
            string g = Sade(seciciArama);
            List<string> tum = SeciciAdlari();

            float y = 4;
            int kalan = 0, sutun = 0, gosterildi = 0;
            bool tamKarsilik = false;
            foreach (string ad in tum)
            {
                string s = Sade(ad);
                // An empty search matches everything; otherwise the match is a substring test on
                // normalized forms.
                if (g.Length > 0 && !s.Contains(g)) continue;
                // The exact-match check runs before the display limit, so a hidden exact match
                // still suppresses the manual-bind button.
                if (s == g) tamKarsilik = true;
                // Görünen sınırdan sonrası kurulmaz, yalnız sayılır.
                if (gosterildi >= SECICI_EN_COK) { kalan++; continue; }
                // Cells are 112 px tall and rows step by 124, which leaves a 12 px gap.
                SeciciOgesi(ad, sutun * (hucre + 12), -y, hucre, 112);
                gosterildi++;
                if (++sutun == 3) { sutun = 0; y += 124; }
            }
            // A partly filled last row still takes up a full row's height.
            if (sutun != 0) y += 124;

            if (kalan > 0)
            {
                Yazi(seciciListe, "Daha", "Listede " + kalan + " hediye daha var: adını yazarak arayın.", 21, TextAnchor.MiddleCenter, SOLUK_YAZI, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -y), new Vector2(gen, 30));
                y += 40;
            }

            // Listede olmayan bir hediye de yazılan adıyla elle bağlanabilsin.
            string yazilan = (seciciArama ?? "").Trim();
            // A manual binding is offered only for at least two trimmed characters that no listed
            // name matches exactly.
            if (yazilan.Length >= 2 && !tamKarsilik)
            {
                Button dugme = Dugme(seciciListe, "Elle", "+  “" + yazilan + "” adlı hediyeyi bağla", new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -y), new Vector2(gen, 72),
                    new Color(YESIL.r, YESIL.g, YESIL.b, 0.14f), YESIL, 26, () => SeciciSec(yazilan), out Text db, 18f);
                db.supportRichText = false;
                // The cast relies on Dugme giving the button an Image as its target graphic.
                Cerceve((Image)dugme.targetGraphic, new Color(YESIL.r, YESIL.g, YESIL.b, 0.5f), 18f);
                y += 82;

                Yazi(seciciListe, "Ipucu", "Adı TikTok'taki gibi yazın (ör. Rose, Galaxy). Büyük / küçük harf ve boşluk fark etmez.",
                    21, TextAnchor.UpperCenter, SOLUK_YAZI, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -y), new Vector2(gen, 30)).horizontalOverflow = HorizontalWrapMode.Wrap;
                y += 56;
            }
            else if (gosterildi == 0)
            {
                Yazi(seciciListe, "Yok", "Hediye bulunamadı", 24, TextAnchor.MiddleCenter, SOLUK_YAZI, new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0, -y - 20), new Vector2(gen, 34));
                y += 80;
            }

            // The list height follows its content so the scroll range fits. For example, 7 matches
            // make 3 rows: y = 4 + 3 × 124 = 376, and the height becomes 386.
            seciciListe.sizeDelta = new Vector2(gen, y + 10);
        }

        void SeciciOgesi(string ad, float x, float y, float w, float h)
        {
            string baglanan = HediyeEslem.Bagli(ad);
            // There are three looks: bound to this action (green border, "bu eylemde"), bound to
            // another action (gold, that action's name), or free.
            bool buSecili = (baglanan == seciciEylem);
            Button dugme = Dugme(seciciListe, "Oge", "", new Vector2(0, 1), new Vector2(0, 1), new Vector2(x, y), new Vector2(w, h),
                new Color(1, 1, 1, buSecili ? 0.10f : 0.045f), Color.white, 20, () => SeciciSec(ad), out _, 16f);
            Image kart = (Image)dugme.targetGraphic;
            Cerceve(kart, buSecili ? new Color(YESIL.r, YESIL.g, YESIL.b, 0.85f) : KENAR, 16f);

            HediyeResmi(kart.transform, ad, new Vector2(48, 0), 64);
            Text aY = Yazi(kart.transform, "Ad", ad, 24, TextAnchor.LowerLeft, Color.white,
                new Vector2(0, 0.5f), new Vector2(0, 0), new Vector2(92, -2), new Vector2(w - 102, 52), false, FontStyle.Bold);
            aY.horizontalOverflow = HorizontalWrapMode.Wrap;
            aY.resizeTextForBestFit = true; aY.resizeTextMinSize = 15; aY.resizeTextMaxSize = 24;
            aY.supportRichText = false;
            Yazi(kart.transform, "Durum", buSecili ? "bu eylemde" : (baglanan != null ? HediyeEslem.Ad(baglanan) : "boşta"),
                19, TextAnchor.UpperLeft, buSecili ? YESIL : (baglanan != null ? ALTIN : SOLUK_YAZI),
                new Vector2(0, 0.5f), new Vector2(0, 1), new Vector2(92, -6), new Vector2(w - 102, 26));
        }

        void SeciciSec(string ad)
        {
            // The action is copied before KatmanKapat clears seciciEylem.
            string eylem = seciciEylem; if (eylem == null || string.IsNullOrWhiteSpace(ad)) return;
            // The previous binding is read before Ata overwrites it, so the notice can say where
            // the gift moved from.
            string onceGiden = HediyeEslem.Bagli(ad);
            Ses.Cal("tik", 0.35f);
            KatmanKapat();
            HediyeEslem.Ata(ad, eylem);
            MenuUyari(onceGiden != null && onceGiden != eylem
                ? ad + " artık " + HediyeEslem.Ad(eylem) + " (önce " + HediyeEslem.Ad(onceGiden) + ")"
                : ad + " → " + HediyeEslem.Ad(eylem));
        }

        void AyarDegistiMenu(string a)
        {
            if (a == "baslangic")
            {
                OyunDurumu.Baslangic = OyunAyar.L("baslangic");
                // Before the game is ready, the new start value is applied now and the stack is
                // refreshed. Otherwise the start value's description shows a gold note for 4
                // seconds.
                if (!hazir)
                {
                    OyunDurumu.BaslangicUygula();
                    if (oyuncu && oyuncu.yigin) oyuncu.yigin.Yenile();
                }
                else if (aciklamalar.TryGetValue("baslangic", out Text bilgi))
                {
                    Not(bilgi, "Yeni başlangıç değeri sonraki yığında geçerli", ALTIN, 4f);
                }
            }
            // Row refresh callbacks run only while the menu is visible.
            if (!menu || !menu.activeSelf) return;
            foreach (Action d in satirlar) d();
        }

        void EslemDegisti()
        {
            // Only an open gift tab is rebuilt when bindings change.
            if (menu && menu.activeSelf && sekme == "hediye") SekmeAc("hediye", true);
        }

        // ---------------- TEST ----------------

        /// <summary>Otomatik deneme: sekme / kaydir / secici / liste / paneli ve deger ata.</summary>
        public string TestMenu(string komut)
        {
            // The command is split on single spaces: word 0 is the verb and the rest are its
            // arguments.
            string[] p = (komut ?? "").Split(' ');
            CultureInfo k = CultureInfo.InvariantCulture;
            switch (p[0])
            {
                case "sekme": if (!MenuAcik) MenuAc(true); SekmeAc(p[1], false); return "sekme " + p[1] + " boy " + Mathf.RoundToInt(imlec);
                case "kaydir": icerik.anchoredPosition = new Vector2(0, float.Parse(p[1], k)); kaydir.velocity = Vector2.zero; return "tamam";
                case "secici":
                    SeciciAc(p[1]);
                    // Words from the third on are joined back into the search text, so multi-word
                    // gift names work.
                    if (p.Length > 2) { seciciArama = string.Join(" ", p, 2, p.Length - 2); SeciciYenile(); }
                    return "tamam";
                case "liste": ListeAc(OyunAyar.Tanim(p[1])); return "tamam";
                case "varsayilan": VarsayilanSor(); return "tamam";
                case "kapat": KatmanKapat(); return "tamam";
                case "olcek": MenuOlcekZorla = float.Parse(p[1], k); return "tamam";
                case "yaz":
                {
                    AyarTanim t = OyunAyar.Tanim(p[1]);
                    if (t == null) return "ayar yok";
                    aciklamalar.TryGetValue(p[1], out Text nota);
                    // The value text is every word after the setting key.
                    DegerYazildi(t, string.Join(" ", p, 2, p.Length - 2), null, nota);
                    foreach (Action g in satirlar) g();
                    return p[1] + " = " + t.deger.ToString(k) + " (" + OyunAyar.Yazi(t) + ")";
                }
                case "adim": { AyarTanim t = OyunAyar.Tanim(p[1]); Adimla(t, int.Parse(p[2])); return p[1] + " = " + t.deger.ToString(k); }
                // Argument order is action, then gift; "-" in place of the action unbinds the
                // gift.
                case "bagla": HediyeEslem.Ata(p[2], p[1] == "-" ? null : p[1]); return p[2] + " → " + (HediyeEslem.Bagli(p[2]) ?? "yok");
                case "bul": return p[1] + " → " + (HediyeEslem.Bul(p[1]) ?? "yok");
                default: return "bilinmeyen: " + komut;
            }
        }

        // ---------------- ÇALIŞMA ----------------

        void MenuGuncelle()
        {
            if (!MenuAcik) return;

            // Liste/değer kutusuna bir şey yazarken ESC odaktan çıkarmalı, menüyü kapatmamalı.
            GameObject sel = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;

            InputField odak = sel ? sel.GetComponent<InputField>() : null;
            // This records the last frame an input field had focus, so ESC can be ignored while
            // typing.
            if (odak && odak.isFocused) girisKare = Time.frameCount;

            Keyboard klavye = Keyboard.current;
            // ESC is ignored on the frame the menu opened and until two frames after focus left a
            // field. For example, if a field was focused on frame 100, ESC on frame 101 gives 101
            // - 100 = 1 and is ignored.
            if (klavye != null && klavye.escapeKey.wasPressedThisFrame
                && menuAcilisKare != Time.frameCount
                && Time.frameCount - girisKare > 1)
            {
                // ESC closes an open layer first; it closes the menu itself only when hazir is
                // set.
                if (katman) KatmanKapat(); else if (hazir) MenuAc(false);
            }
            // The check is repeated because the ESC handling above may have just closed the menu.
            if (!MenuAcik) return;

            RectTransform kanvas = (RectTransform)menu.transform;
            // These ratios fit the card into the canvas with a 20 px margin on each side. For
            // example, a canvas 1000 px tall with a KART_H of 1920 would give (1000 - 40) / 1920 =
            // 0.5.
            float dikey = (kanvas.rect.height - 40f) / KART_H;
            float yatay = (kanvas.rect.width - 40f) / KART_W;
            // A forced scale above 0 overrides the fit; the fitted scale never goes above 1.
            float f = MenuOlcekZorla > 0f ? MenuOlcekZorla : Mathf.Min(1f, dikey, yatay);
            // The scale is written only when it differs by more than 0.001, which avoids rewriting
            // it every frame.
            if (f > 0f && Mathf.Abs(menuKart.localScale.x - f) > 0.001f)
                menuKart.localScale = Vector3.one * f;
            if (bag)
            {
                string durum = bag.Demo ? "DEMO · sahte izleyiciler"
                    : (bag.Lisans != null ? "Kod geçerli · " + KKJson.Str(bag.Lisans, "kullanici", "") : "Bağlanıyor…");
                if (!bag.Demo && bag.SonDurum != null && !string.IsNullOrEmpty(bag.SonDurum.Metin)) durum += "   ·   " + bag.SonDurum.Metin;
                Ata(menuDurum, durum);
            }

            int idx = 0;
            // Picks the last tab whose key matches the current one, or 0 when none matches.
            for (int g = 0; g < OyunAyar.SEKME.Length; g++) if (OyunAyar.SEKME[g].Item1 == sekme) idx = g;
            // The underline's target is the center of that tab, after a 30 px left offset.
            float hedef = 30f + idx * sekmeGen + sekmeGen / 2f;
            Vector2 ilk = sekmeCizgi.anchoredPosition;
            if (Mathf.Abs(ilk.x - hedef) > 0.5f)
                sekmeCizgi.anchoredPosition = new Vector2(Mathf.Lerp(ilk.x, hedef, Time.unscaledDeltaTime * 16f), ilk.y);

            // Each note holds a text, its original text and color, and an expiry time. The loop
            // runs backwards so RemoveAt does not skip entries.
            for (int g = notlar.Count - 1; g >= 0; g--)
            {
                var v = notlar[g];
                // Notes whose text object has been destroyed are dropped without being restored.
                if (!v.Item1) { notlar.RemoveAt(g); continue; }
                if (Time.unscaledTime > v.Item4) { v.Item1.text = v.Item2; v.Item1.color = v.Item3; notlar.RemoveAt(g); }
            }

            // The menu warning hides itself once its end time has passed.
            if (menuUyari.gameObject.activeSelf && Time.unscaledTime > menuUyariBitis) menuUyari.gameObject.SetActive(false);
        }
    }
}
