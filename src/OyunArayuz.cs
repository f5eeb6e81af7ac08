/*
 * Builds and animates a large centered announcement banner on the UI canvas, and connects the live
 * game's interface to its connection component. AfisKur creates the banner objects once, using
 * generated ray and sparkle sprites. Afis and AfisHediye choose a color tone and pass to
 * AfisGoster, which sets the text, duration, sizes and random sparkle paths. AfisGuncelle then
 * drives the fade, the spring-in scale, the color blend and the sparkles from the elapsed time.
 * CanliKur loads settings, builds the live screen and menu, attaches KKBaglanti handlers and opens
 * the menu, and CanliKapat detaches them. Gift names and image URLs from the connection are cached
 * under a normalized key so that test events can borrow images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ObneRex;
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    public partial class OyunArayuz : MonoBehaviour
    {
        /// <summary>
        /// Vertical offset of the banner root from the canvas center; AfisGuncelle adds up to 18
        /// more units while the banner fades out.
        /// </summary>
        const float AFIS_Y = 130f;

        RectTransform afisKok, afisIc;
        CanvasGroup afisGrup;
        Text afisBaslik, afisAlt;
        Gradyan afisGrad;
        Kontur afisKontur;
        Image afisIsik, afisIsin, afisCizgiSol, afisCizgiSag;
        /// <summary>
        /// Peak ray alpha for the current banner, chosen by scale in AfisGoster.
        /// </summary>
        float afisIsinA;
        /// <summary>
        /// Number of sparkle slots the current banner animates; the remaining slots stay clear.
        /// </summary>
        int afisPirSayi;
        /// <summary>
        /// The title gradient's two ends and the tint shared by glow, rays and sparkles, set per
        /// tone.
        /// </summary>
        Color afisUstRenk, afisAltRenk, afisIsikRenk;

        /// <summary>
        /// Built on the first AfisKur call and shared by every instance of this class.
        /// </summary>
        static Sprite isinSprite, pirSprite;

        const string OYUN_ID = "YOUR_GAME_ID";
        KKBaglanti bag;
        bool hazir;
        Text wSayi;
        RectTransform wKutu;
        GameObject demoRozet;
        public static bool Reklam;
        public static bool UstGizli;
        Image serit;
        Text seritT;
        /// <summary>
        /// Time at which the status strip expires; float.MaxValue marks a status that should stay.
        /// </summary>
        float seritBitis;
        CanvasGroup tabloGrup;
        RectTransform tabloKok;
        float tabloBitis;
        /// <summary>
        /// Static lookup from action keys to short Turkish phrases, shared by every instance.
        /// </summary>
        static readonly Dictionary<string, string> REHBER = new Dictionary<string, string> { { "Ekle1", "yığına para yağar" }, { "Ekle2", "deste seli gelir" }, { "Ekle3", "dev yığın iner" }, { "Sil1", "rüzgâr para siler" }, { "Sil2", "fırtına para siler" }, { "Sil3", "kasırga para siler" }, { "SuperVakum", "süper vakum" }, { "Kosu", "koşu hızlanır" }, { "Canta", "çanta büyür" }, { "Buz", "toplama donar" }, { "DronEkle", "dron gelir" }, { "DronSil", "dron gider" }, { "AletYukselt", "alet büyür" }, { "AletKucult", "alet küçülür" }, { "Kilitle", "öğütücü kilitlenir" }, { "Bitir", "tur biter" } };
        RectTransform etkiKok;
        RawImage buzPerde;
        float buzGor;
        const float HAP_H = 50f;

        GameObject menu;
        RectTransform menuKart;
        Text menuDurum;
        Text notT;
        Text anaDugmeYazi;
        Text menuUyariT;
        Image menuUyari;
        float menuUyariBitis;
        InputField kodAlan;
        const float KART_W = 1000f;
        const float KART_H = 1780f;
        const float IC_W = 904f;
        const float UST_H = 246f;
        const float ALT_H = 214f;
        RectTransform sekmeCizgi;
        float sekmeGen;
        ScrollRect kaydir;
        RectTransform icerik;
        float imlec;
        RectTransform katman;
        string seciciEylem;
        RectTransform seciciListe;
        public static float MenuOlcekZorla;
        static readonly Color MENU_SATIR = new Color(1f, 1f, 1f, 0.035f);
        static readonly Color KUTU = new Color(0.015f, 0.018f, 0.026f, 0.9f);
        static readonly Color SOLUK_YAZI = new Color(0.435f, 0.478f, 0.525f);
        const int SECICI_EN_COK = 60;

        RectTransform sayacUst;
        RectTransform plaka;
        RectTransform plakaParilti;
        Image plakaKenar;
        Image plakaIsik;
        Image plakaOk;
        Gradyan kalanGrad;
        float plakaFlas;
        bool plakaArti;
        const float PLAKA_W = 860f;
        const float PLAKA_H = 156f;
        const float PLAKA_UST = -6f;
        static readonly Color ALTIN_UST = new Color(1f, 0.95f, 0.7f);
        static readonly Color ALTIN_ALT = new Color(0.96f, 0.64f, 0.16f);
        static readonly Color PLAKA_ISIK = new Color(1f, 0.78f, 0.3f, 0.14f);
        static readonly Color PLAKA_KENAR = new Color(1f, 0.8f, 0.26f, 0.35f);
        static readonly Color ARTI_RENK = new Color(0.42f, 1f, 0.38f);
        static readonly Color EKSI_RENK = new Color(1f, 0.36f, 0.3f);
        static Sprite isikSprite;
        static Sprite ucgenSprite;
        static Sprite seritSprite;

        RectTransform sayacKok;
        RectTransform sayacSayiRt;
        CanvasGroup sayacGrup;
        Image sayacHalka;
        Image sayacBezel;
        Text sayacSayi;
        Gradyan sayacSayiGrad;
        static Sprite sayacDisk;
        static Sprite sayacHalkaSp;
        static Sprite sayacBezelSp;
        static readonly Color SAYAC_KIRMIZI = new Color(1f, 0.3f, 0.25f);

        public static OyunArayuz Ornek;
        public static int KapanisKare;
        public static bool PanoHedefte;
        static readonly Color CAM = new Color(0.035f, 0.045f, 0.06f, 0.82f);
        static readonly Color CAM_KOYU = new Color(0.02f, 0.025f, 0.035f, 0.92f);
        static readonly Color KENAR = new Color(1f, 1f, 1f, 0.12f);
        static readonly Color KART = new Color(1f, 1f, 1f, 0.04f);
        static readonly Color KART_SECILI = new Color(1f, 0.8f, 0.26f, 0.2f);
        static readonly Color YESIL = new Color(0.42f, 0.92f, 0.3f);
        static readonly Color YESIL_KOYU = new Color(0.04f, 0.12f, 0.03f);
        static readonly Color ALTIN = new Color(1f, 0.8f, 0.26f);
        static readonly Color TURUNCU = new Color(1f, 0.55f, 0.2f);
        static readonly Color KIRMIZIMSI = new Color(0.92f, 0.45f, 0.38f);
        static readonly Color GRI = new Color(0.553f, 0.6f, 0.651f);
        static readonly Color SOLUK = new Color(1f, 1f, 1f, 0.12f);
        static readonly Vector2 ORTA = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Turkish culture, looked up once and shared.
        /// </summary>
        static readonly CultureInfo TR = CultureInfo.GetCultureInfo("tr-TR");
        static Sprite yuvarlak;
        static Sprite halka;
        Font yazi;
        OyuncuKontrol oyuncu;
        Text kalanT;
        Text oranT;
        Text ogutulenT;
        Text kirpintiT;
        Text yukSayiT;
        Text yukDurumT;
        Text ipucuT;
        Text yukAletT;
        Image yukParilti;
        Gradyan yukAletGrad;
        RectTransform ogutulenKutu;
        RectTransform kirpintiKutu;
        RectTransform yukKutu;
        Image yukDolgu;
        Image ipucuArka;
        CanvasGroup yardim;
        RectTransform bildirimKok;
        float yardimBitis;
        long sonOgutulen;
        long sonKirpinti;
        int sonYuk;
        GameObject pencere;
        CanvasGroup ekranGrup;
        Text pencereKirpinti;
        Text pKalan;
        Text pOgutulen;
        Transform panoYuk;
        Plane panoDuzlem;
        Text panoKirpinti;
        Text panoKalan;
        Text panoOgutulen;
        const float GUV_UST = 0.845f;
        const float GUV_ALT = 0.35f;
        const float YUK_PW = 760f;
        const float YUK_W = 548f;
        const float YUK_ALT = 0.028f;
        static readonly Color YESIL_ACIK = new Color(0.549f, 1f, 0.431f);
        static readonly Color YESIL_DERIN = new Color(0.16f, 0.62f, 0.2f);
        Font sayiYazi;
        RectTransform kalanKutu;
        Gradyan yukGrad;
        Text alimT;
        long alimBirikim;
        const float ALIM_BEKLE = 0.8f;
        const float ALIM_SON = 0.5f;
        bool yukDoluGorunen;
        float yukSars;
        float yukParla;
        Vector2 yukKutuYer;
        bool yukYerVar;

        void AfisKur(Transform k)
        {
            // Unity's null check also treats a destroyed sprite as missing, so a sprite that was
            // destroyed is rebuilt here.
            if (!isikSprite) isikSprite = IsikSpriteYap();
            if (!seritSprite) seritSprite = SeritSpriteYap();
            if (!isinSprite) isinSprite = IsinSpriteYap();
            if (!pirSprite) pirSprite = PirSpriteYap();

            afisKok = Dikdortgen(k, "Afis", ORTA, ORTA, new Vector2(0f, AFIS_Y), new Vector2(10f, 10f));
            // The root starts invisible, with raycasts and interaction off, so the banner never
            // catches taps meant for the controls beneath it.
            afisGrup = afisKok.gameObject.AddComponent<CanvasGroup>();
            afisGrup.alpha = 0f;
            afisGrup.blocksRaycasts = false;
            afisGrup.interactable = false;

            // Rays and glow are children of the root rather than of afisIc, so AfisGuncelle can
            // scale them separately from the text's spring-in scale.
            afisIsin = Resim(afisKok, "Isinlar", ORTA, ORTA, new Vector2(0f, 14f), new Vector2(720f, 720f), Color.clear);
            afisIsin.sprite = isinSprite;
            afisIsik = Resim(afisKok, "Isik", ORTA, ORTA, new Vector2(0f, 8f), new Vector2(880f, 330f), Color.clear);
            afisIsik.sprite = isikSprite;

            afisIc = Dikdortgen(afisKok, "Ic", ORTA, ORTA, Vector2.zero, new Vector2(10f, 10f));

            afisBaslik = YaziF(sayiYazi, afisIc, "Baslik", "", 108, TextAnchor.MiddleCenter,
                Color.white, ORTA, ORTA, new Vector2(0f, 24f), new Vector2(1000f, 136f));
            afisGrad = afisBaslik.gameObject.AddComponent<Gradyan>();
            // The outline thickness of 7 also enters the width estimate in AfisGoster, so changing
            // it changes when titles get shrunk.
            afisKontur = afisBaslik.gameObject.AddComponent<Kontur>();
            afisKontur.kalinlik = 7f;
            {
                var gv = afisBaslik.gameObject.AddComponent<Shadow>();
                gv.effectColor = new Color(0f, 0f, 0f, 0.45f);
                gv.effectDistance = new Vector2(0f, -8f);
            }

            afisAlt = YaziF(sayiYazi, afisIc, "Alt", "", 46, TextAnchor.MiddleCenter,
                Color.white, ORTA, ORTA, new Vector2(0f, -60f), new Vector2(1000f, 60f));
            // Rich text must be on because AfisMiktarYaz appends a color tag around the amount.
            afisAlt.supportRichText = true;
            {
                var ka = afisAlt.gameObject.AddComponent<Kontur>();
                ka.kalinlik = 3.4f;
                ka.renk = new Color(0.04f, 0.03f, 0.02f, 0.92f);
                var gv = afisAlt.gameObject.AddComponent<Shadow>();
                gv.effectColor = new Color(0f, 0f, 0f, 0.45f);
                gv.effectDistance = new Vector2(0f, -4f);
            }

            // Alt yazının iki yanındaki çizgiler.
            afisCizgiSol = Resim(afisIc, "CizgiSol", ORTA, new Vector2(1f, 0.5f), new Vector2(-150f, -60f), new Vector2(170f, 5f), Color.white);
            // The pivots face away from the text: the left line's pivot is its right edge and the
            // right line's pivot is its left edge. AfisCizgileri therefore only has to place each
            // line at plus or minus half the subtitle width.
            afisCizgiSag = Resim(afisIc, "CizgiSag", ORTA, new Vector2(0f, 0.5f), new Vector2(150f, -60f), new Vector2(170f, 5f), Color.white);
            afisCizgiSol.sprite = afisCizgiSag.sprite = seritSprite;

            // Each sparkle slot gets its own image, and all start clear.
            for (int i = 0; i < afisPir.Length; i++)
            {
                afisPir[i] = Resim(afisKok, "Pir" + i, ORTA, ORTA, Vector2.zero, new Vector2(40f, 40f), Color.clear);
                afisPir[i].sprite = pirSprite;
            }

            // The root stays inactive until AfisGoster runs, and AfisGuncelle does nothing while
            // it is inactive.
            afisKok.gameObject.SetActive(false);
        }

        /// <summary>
        /// A true altin selects the Altin tone, which has no case of its own and takes the switch's
        /// default branch; otherwise the tone is Beyaz. This is not a gift banner, so below scale
        /// 1.4 it lasts 2.8 s.
        /// </summary>
        public void Afis(string baslik, string alt, bool altin, float olcek = 1f)
        {
            AfisGoster(baslik, alt, altin ? AfisTon.Altin : AfisTon.Beyaz, olcek, false);
        }

        /// <summary>
        /// An explicit ton wins; without one, ekle picks green and a false ekle picks red. The gift
        /// flag shortens small banners and stores the current frame number in afisKare.
        /// </summary>
        public void AfisHediye(string baslik, string kisi, bool ekle, float olcek, AfisTon? ton = null)
        {
            AfisGoster(baslik, kisi,
                ton ?? (ekle ? AfisTon.Yesil : AfisTon.Kirmizi), olcek, true);
        }

        void AfisGoster(string baslik, string alt, AfisTon ton, float olcek, bool hediye)
        {
            // Calls made before AfisKur has built the root are dropped, not queued.
            if (!afisKok) return;

            Color kenar;
            // Each tone sets the gradient's top and bottom colors, the outline color, and the tint
            // for glow, rays and sparkles.
            switch (ton)
            {
                case AfisTon.Yesil:
                    afisUstRenk = new Color(0.94f, 1.00f, 0.82f);
                    afisAltRenk = new Color(0.40f, 0.93f, 0.30f);
                    kenar = new Color(0.01f, 0.15f, 0.04f);
                    afisIsikRenk = new Color(0.42f, 1.00f, 0.38f);
                    break;
                case AfisTon.Kirmizi:
                    afisUstRenk = new Color(1.00f, 0.94f, 0.80f);
                    afisAltRenk = new Color(1.00f, 0.40f, 0.24f);
                    kenar = new Color(0.17f, 0.02f, 0.02f);
                    afisIsikRenk = new Color(1.00f, 0.36f, 0.24f);
                    break;
                case AfisTon.Mavi:
                    afisUstRenk = new Color(0.90f, 1.00f, 1.00f);
                    afisAltRenk = new Color(0.32f, 0.82f, 1.00f);
                    kenar = new Color(0.02f, 0.14f, 0.30f);
                    afisIsikRenk = new Color(0.36f, 0.85f, 1.00f);
                    break;
                case AfisTon.Beyaz:
                    afisUstRenk = Color.white;
                    afisAltRenk = new Color(0.78f, 0.85f, 0.95f);
                    kenar = new Color(0.07f, 0.09f, 0.15f);
                    afisIsikRenk = new Color(0.70f, 0.80f, 1.00f);
                    break;
                default:
                    afisUstRenk = new Color(1.00f, 0.97f, 0.80f);
                    afisAltRenk = new Color(0.98f, 0.62f, 0.12f);
                    kenar = new Color(0.30f, 0.14f, 0.02f);
                    afisIsikRenk = new Color(1.00f, 0.74f, 0.24f);
                    break;
            }

            afisKontur.renk = kenar;
            afisKontur.SetVerticesDirtyGuvenli();
            afisBaslik.text = baslik;
            // A null subtitle becomes empty, so AfisCizgileri hides the side lines.
            afisAlt.text = alt ?? "";
            afisOlcek = olcek;
            // At scale 1.4 or more the banner always lasts 3.6 s. Below that, a gift lasts 2.8 s
            // at scale 1 or more and 2.3 s under 1, while a plain banner lasts 2.8 s. Example:
            // AfisHediye at scale 0.8 shows for 2.3 s.
            afisSure = olcek >= 1.4f ? 3.6f : hediye
                ? (olcek >= 1f ? 2.8f : 2.3f)
                : 2.8f;
            // Bigger banners get brighter rays and more sparkles: 0.24 and 14 at scale 1.4 or
            // more, 0.15 and 11 from scale 1, and 0.09 and 8 below that.
            afisIsinA = olcek >= 1.4f ? 0.24f : (olcek >= 1f ? 0.15f : 0.09f);
            afisPirSayi = olcek >= 1.4f ? 14 : (olcek >= 1f ? 11 : 8);
            afisKare = hediye ? Time.frameCount : -1;
            // afisBas uses scaled Time.time, so the banner's clock stops while the time scale is
            // zero.
            afisBas = Time.time;

            // Başlık ekrana sığmıyorsa küçült.
            float en = afisBaslik.preferredWidth + afisKontur.kalinlik * 2f + 20f;
            afisSigdir = Mathf.Min(1f, 960f / Mathf.Max(1f, en * afisOlcek));

            // This must run after the text is set, because the line positions depend on the
            // subtitle's preferred width.
            AfisCizgileri();

            // The active sparkles are spread evenly around a circle, each with up to 0.35 of a
            // step of random jitter. x and y hold the unit direction, with y squashed to 0.55 to
            // form an ellipse; z holds a travel distance of 170 to 330, and w a spin of -220 to
            // 220 degrees per second.
            for (int i = 0; i < afisPir.Length; i++)
            {
                float aci = (i + UnityEngine.Random.Range(-0.35f, 0.35f)) / afisPirSayi * Mathf.PI * 2f;
                afisPirVeri[i] = new Vector4(Mathf.Cos(aci), Mathf.Sin(aci) * 0.55f,
                    UnityEngine.Random.Range(170f, 330f), UnityEngine.Random.Range(-220f, 220f));
                afisPir[i].color = Color.clear;
            }

            afisKok.gameObject.SetActive(true);
            // One update runs right away so the first visible frame already shows this banner's
            // colors, scale and sparkles.
            AfisGuncelle();
        }

        /// <summary>
        /// The amount is appended three spaces after any existing subtitle, colored red when
        /// negative and green when zero or positive. The side lines are then moved because the
        /// subtitle grew wider.
        /// </summary>
        void AfisMiktarYaz(long miktar)
        {
            string renk = miktar < 0 ? "#FF6B5A" : "#8CFF6E";
            string onceki = afisAlt.text;
            afisAlt.text = (onceki.Length > 0 ? onceki + "   " : "") + "<color=" + renk + ">" + MiktarYazi(miktar) + "</color>";
            AfisCizgileri();
        }

        void AfisCizgileri()
        {
            bool var = afisAlt.text.Length > 0;
            afisCizgiSol.gameObject.SetActive(var);
            afisCizgiSag.gameObject.SetActive(var);
            if (!var) return;

            // Each line sits 22 units past half the subtitle width; a subtitle 300 units wide puts
            // the inner ends at x = ±172.
            float x = afisAlt.preferredWidth / 2f + 22f;
            afisCizgiSol.rectTransform.anchoredPosition = new Vector2(-x, -60f);
            afisCizgiSag.rectTransform.anchoredPosition = new Vector2(x, -60f);
        }

        /// <summary>
        /// Back ease-out curve that returns 0 at p = 0 and exactly 1 at p = 1, because the cubic
        /// coefficient is the quadratic one plus 1. In between it rises above 1; for example, p =
        /// 0.5 gives 1 − 0.3377 + 0.4254 ≈ 1.088.
        /// </summary>
        static float GeriYay(float p)
        {
            p -= 1f;
            return 1f + 2.70158f * p * p * p + 1.70158f * p * p;
        }

        void AfisGuncelle()
        {
            if (!afisKok || !afisKok.gameObject.activeSelf) return;

            float t = Time.time - afisBas;
            float dt = Time.unscaledDeltaTime;
            // afisHalka moves toward 0 while OyunDurumu.GeriSayimda is true and back toward 1
            // afterwards, at 8 per second on unscaled time, so a full swing takes 0.125 s. It
            // multiplies the banner alpha and the sparkle alpha.
            afisHalka = Mathf.MoveTowards(afisHalka, OyunDurumu.GeriSayimda ? 0f : 1f, dt * 8f);
            // Once its duration has passed, the banner hides itself; nothing else needs to end it.
            if (t >= afisSure)
            {
                afisGrup.alpha = 0f;
                afisKok.gameObject.SetActive(false);
                return;
            }

            // The banner fades in over the first 0.12 s and out over the last 0.4 s, and the
            // smaller factor wins. For example, 0.2 s before the end the alpha is 0.5 times
            // afisHalka.
            float giris = Mathf.Clamp01(t / 0.12f);
            float cikis = Mathf.Clamp01((afisSure - t) / 0.4f);
            afisGrup.alpha = Mathf.Min(giris, cikis) * afisHalka;

            float yay = Mathf.Clamp01(t / 0.34f);
            // The scale starts at 1.55 and settles at 1 over 0.34 s, dipping below 1 where GeriYay
            // overshoots: at yay = 0.5 it is 1.55 − 0.55 × 1.088 ≈ 0.95. LerpUnclamped is required
            // because Lerp would clamp that dip away. A 1.2% sine then keeps the text gently
            // pulsing.
            float s = Mathf.LerpUnclamped(1.55f, 1f, GeriYay(yay)) * (1f + 0.012f * Mathf.Sin(t * 5f));
            // bitis rises from 0 to 1 during the fade-out, shrinking the text to 94% and lifting
            // the root by 18 units.
            float bitis = 1f - cikis;
            s *= Mathf.Lerp(1f, 0.94f, bitis);
            float olcek = afisOlcek * afisSigdir;
            afisIc.localScale = new Vector3(s * olcek, s * olcek, 1f);
            afisKok.anchoredPosition = new Vector2(0f, AFIS_Y + 18f * bitis);

            // Between 0.06 s and 0.40 s the title blends from white to the tone colors. After 0.5
            // s the final colors are written once, and the vertices are marked dirty again only if
            // the colors differ, which avoids rebuilding the mesh every frame.
            if (t < 0.5f)
            {
                float l = Mathf.Clamp01((t - 0.06f) / 0.34f);
                afisGrad.ust = Color.Lerp(Color.white, afisUstRenk, l);
                afisGrad.alt = Color.Lerp(Color.white, afisAltRenk, l);
                afisBaslik.SetVerticesDirty();
            }
            else if (afisGrad.alt != afisAltRenk)
            {
                afisGrad.ust = afisUstRenk;
                afisGrad.alt = afisAltRenk;
                afisBaslik.SetVerticesDirty();
            }

            Color isik = afisIsikRenk;
            // The glow pulses about 12% around alpha 0.3 and grows from 70% to full size in 0.3 s.
            // The rays fade in to afisIsinA over 0.3 s, grow from 60% over 0.45 s and turn
            // clockwise at 16 degrees per second.
            afisIsik.color = new Color(isik.r, isik.g, isik.b, 0.3f * (1f + 0.12f * Mathf.Sin(t * 4f)));
            afisIsik.rectTransform.localScale = Vector3.one * olcek * Mathf.Lerp(0.7f, 1f, Mathf.Clamp01(t / 0.3f));
            afisIsin.color = new Color(isik.r, isik.g, isik.b, afisIsinA * Mathf.Clamp01(t / 0.3f));
            afisIsin.rectTransform.localScale = Vector3.one * olcek * Mathf.Lerp(0.6f, 1f, Mathf.Clamp01(t / 0.45f));
            afisIsin.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -16f * t);

            // The side lines take the midpoint of the two gradient colors, at alpha 0.85.
            Color orta = Color.Lerp(afisUstRenk, afisAltRenk, 0.5f);
            Color cizgi = new Color(orta.r, orta.g, orta.b, 0.85f);
            afisCizgiSol.color = cizgi;
            afisCizgiSag.color = cizgi;

            for (int i = 0; i < afisPir.Length; i++)
            {
                Image pir = afisPir[i];
                // Each sparkle starts 0.018 s after the one before and lives for 1.1 s. Slots
                // beyond afisPirSayi, or outside their time window, are cleared, and the color is
                // written only if it is not already clear.
                float pt = t - i * 0.018f;
                if (i >= afisPirSayi || pt < 0f || pt > 1.1f)
                {
                    if (pir.color.a != 0f) pir.color = Color.clear;
                    continue;
                }

                Vector4 v = afisPirVeri[i];
                float q = pt / 1.1f;
                // r is a cubic ease-out of q, so a sparkle moves fast at first and then slows. At
                // q = 0.5, r = 0.875, so with z = 200 the radius is 80 + 175 = 255 before scaling,
                // plus 20 units of lift.
                float r = 1f - (1f - q) * (1f - q) * (1f - q);
                pir.rectTransform.anchoredPosition = new Vector2(v.x, v.y + 0.05f) * (80f + v.z * r) * olcek + new Vector2(0f, 20f * olcek);
                // The size shrinks from 48 to 22 over the sparkle's life and is multiplied by 0.8
                // to 1.02 depending on |v.y|, which is at most 0.55.
                float boy = Mathf.Lerp(48f, 22f, q) * olcek * (0.8f + 0.4f * Mathf.Abs(v.y));
                pir.rectTransform.sizeDelta = new Vector2(boy, boy);
                pir.rectTransform.localRotation = Quaternion.Euler(0f, 0f, v.w * pt);
                Color renk = Color.Lerp(Color.white, afisIsikRenk, 0.35f);
                // Alpha follows sin(πq): zero at the start and end, full at mid-life, times
                // afisHalka.
                pir.color = new Color(renk.r, renk.g, renk.b, Mathf.Sin(Mathf.PI * q) * afisHalka);
            }
        }

        /// <summary>
        /// Builds a 256 pixel white texture whose alpha forms 14 soft rays in a ring, using pixel
        /// centers mapped to −1..1. dilim is the position inside one of 14 angular slices, tepe
        /// peaks at each slice's middle, and smoothstepping tepe between 0.42 and 0.78 softens the
        /// ray edges. kusak fades the rays in from radius 0.08 to 0.3 and out from 0.3 to 1,
        /// leaving the center and corners transparent.
        /// </summary>
        static Sprite IsinSpriteYap()
        {
            const int N = 256;
            var tex = new Texture2D(N, N, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Isinlar"
            };
            var px = new Color32[N * N];
            for (int y = 0; y < N; y++)
            {
                for (int x = 0; x < N; x++)
                {
                    float u = (x + 0.5f) / N * 2f - 1f;
                    float w = (y + 0.5f) / N * 2f - 1f;
                    float uzak = Mathf.Sqrt(u * u + w * w);
                    float dilim = Mathf.Repeat(Mathf.Atan2(w, u) / (Mathf.PI * 2f) * 14f, 1f);
                    float tepe = 1f - Mathf.Abs(dilim - 0.5f) * 2f;
                    float isin = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.42f, 0.78f, tepe));
                    float kusak = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.08f, 0.3f, uzak))
                        * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.3f, 1f, uzak)));
                    px[y * N + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(isin * kusak) * 255f));
                }
            }
            tex.SetPixels32(px);
            // No mipmaps are built, and the texture becomes non-readable after upload, so reading
            // its pixels back would fail.
            tex.Apply(false, true);
            return Sprite.Create(tex, new Rect(0f, 0f, N, N), ORTA, 100f);
        }

        /// <summary>
        /// Builds a 64 pixel four-pointed sparkle from two thin Gaussian bars, one horizontal and
        /// one vertical, each tapering toward its ends by (1 − distance)^1.6. The bars are combined
        /// with max so the crossing is not doubled, a round center glow is added at weight 0.8, and
        /// the result is clamped to give the alpha.
        /// </summary>
        static Sprite PirSpriteYap()
        {
            const int N = 64;
            var tex = new Texture2D(N, N, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Pirilti"
            };
            var px = new Color32[N * N];
            for (int y = 0; y < N; y++)
            {
                for (int x = 0; x < N; x++)
                {
                    float u = (x + 0.5f) / N * 2f - 1f;
                    float w = (y + 0.5f) / N * 2f - 1f;
                    float au = Mathf.Abs(u);
                    float aw = Mathf.Abs(w);
                    float yatay = Mathf.Exp(-aw * aw * 160f) * Mathf.Pow(Mathf.Clamp01(1f - au), 1.6f);
                    float dikey = Mathf.Exp(-au * au * 160f) * Mathf.Pow(Mathf.Clamp01(1f - aw), 1.6f);
                    float ic = Mathf.Exp(-(u * u + w * w) * 16f);
                    px[y * N + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(Mathf.Max(yatay, dikey) + ic * 0.8f) * 255f));
                }
            }
            tex.SetPixels32(px);
            tex.Apply(false, true);
            return Sprite.Create(tex, new Rect(0f, 0f, N, N), ORTA, 100f);
        }

        /// <summary>
        /// True only when the menu object exists and is itself active; the parents' active state is
        /// not checked.
        /// </summary>
        public bool MenuAcik => menu && menu.activeSelf;

        /// <summary>
        /// Normalizes a gift name into the key used for both the image cache and the duplicate
        /// check.
        /// </summary>
        static string Sade(string s) => HediyeEslem.Sade(s);

        void CanliKur()
        {
            OyunAyar.Yukle(false);
            SesAyar.Yukle();
            Transform k = Tuval("Arayuz_Canli", 15).transform;
            CanliEkranKur(k);
            MenuKur();
            BaglantiKur();
            MenuAc(true);
        }

        void CanliKapat()
        {
            // The static settings and mapping events are detached even when no connection exists.
            OyunAyar.Degisti -= AyarDegistiMenu;
            HediyeEslem.Degisti -= EslemDegisti;
            if (!bag) return;

            bag.Olay -= OlayGeldi;
            bag.DurumDegisti -= DurumGeldi;
            bag.KodGerekli -= KodGerekli;
            if (bag.Istemci != null)
                bag.Istemci.HediyeListesi -= HediyeListesiGeldi;
        }

        void BaglantiKur()
        {
            // An existing shared connection is reused as is, so the settings below apply only when
            // this code creates the connection.
            bag = KKBaglanti.Ornek;
            if (!bag)
            {
                // The object is created inactive so the component's Awake and OnEnable run only at
                // SetActive(true), after the game id, the settings asset and the local flag are
                // assigned.
                var go = new GameObject("KK_Baglanti");
                go.SetActive(false);
                bag = go.AddComponent<KKBaglanti>();
                bag.oyunId = OYUN_ID;
                bag.ayarlarJson = Resources.Load<TextAsset>("Ayarlar");
                // Local test mode is on in the editor or when the process was started with the
                // -kk_yerel argument.
                bag.yerelDeneme = Application.isEditor
                    || Array.IndexOf(Environment.GetCommandLineArgs(), "-kk_yerel") >= 0;
                go.SetActive(true);
            }

            bag.Olay += OlayGeldi;
            bag.DurumDegisti += DurumGeldi;
            bag.KodGerekli += KodGerekli;
            // The gift list handler is attached only if a client exists at this moment.
            if (bag.Istemci != null)
                bag.Istemci.HediyeListesi += HediyeListesiGeldi;
        }

        void KodGerekli(string yazi)
        {
            // A null message is shown as empty text in the reddish note color.
            KodNot(yazi ?? "", KIRMIZIMSI);
        }

        void KodNot(string s, Color c)
        {
            // The text and color are stored even when the note label does not exist.
            kodNot = s;
            kodNotRenk = c;
            if (notT)
            {
                notT.text = s;
                notT.color = c;
            }
        }

        void DurumGeldi(KKDurum d)
        {
            // A status without text is ignored, and the current strip stays as it is.
            if (d == null || string.IsNullOrEmpty(d.Metin)) return;

            seritT.text = d.Metin;
            // The strip width is the text width plus 40, clamped to 120–760; a text 300 units wide
            // gives 340, and one 20 units wide gives 120.
            serit.rectTransform.sizeDelta = new Vector2(Mathf.Clamp(seritT.preferredWidth + 40f, 120f, 760f), 40f);
            // A successful status expires 3 s later; any other status stays until a later one
            // replaces it.
            seritBitis = d.Ok ? Time.time + 3f : float.MaxValue;
        }

        void HediyeListesiGeldi(List<object> liste)
        {
            if (liste == null) return;

            foreach (object o in liste)
            {
                // Entries that are not string-keyed dictionaries are skipped. A missing giftName
                // or giftImage defaults to empty, and HediyeGordu then drops the empty names.
                var d = o as Dictionary<string, object>;
                if (d != null)
                    HediyeGordu(KKJson.Str(d, "giftName", ""), KKJson.Str(d, "giftImage", ""));
            }
            // The picker is refreshed once after the whole list, not once per gift.
            SeciciYenile();
        }

        void HediyeGordu(string ad, string url)
        {
            if (string.IsNullOrEmpty(ad)) return;

            // A non-empty URL overwrites any earlier URL for the same normalized name. The display
            // name is added only if no stored name normalizes to the same key, so the first
            // spelling seen is kept.
            string anahtar = Sade(ad);
            if (!string.IsNullOrEmpty(url))
                hediyeResim[anahtar] = url;
            if (!hediyeAdlari.Exists(x => Sade(x) == anahtar))
                hediyeAdlari.Add(ad);
        }

        public void TestOlay(KKOlay o)
        {
            // A gift event without an image borrows the cached URL for its normalized name, then
            // follows the same OlayIsle path as a live event with the flag set to true.
            if (o != null && o.Tur == "gift" && string.IsNullOrEmpty(o.HediyeResim)
                && hediyeResim.TryGetValue(Sade(o.HediyeAd), out string resim))
                o.HediyeResim = resim;
            OlayIsle(o, true);
        }

        void OlayGeldi(KKOlay o)
        {
            // Live events use the same OlayIsle path with the flag set to false.
            OlayIsle(o, false);
        }
    }
}
