/*
 * Runs once per frame for the game HUD. It reads keys to toggle the window or menu, advances
 * OyunDurumu with scaled time, and eases the remaining counter toward its real value. It also
 * drives the load bar (width, sweeping highlight, full warning, shake), tints the crosshair, sizes
 * the hint and animates notifications. Text and progress bars that change only with game state are
 * rebuilt only while yenile is set. The fields below keep the animation state that carries from
 * one frame to the next.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Ogutucu
{
    public partial class OyunArayuz : MonoBehaviour
    {
        void Update()
        {
            var klavye = Keyboard.current;
            // The else-if chain gives one key press one effect: Tab toggles the window, and Escape
            // closes an open window, otherwise it opens the menu.
            if (klavye != null && oyuncu && !MenuAcik)
            {
                if (klavye.tabKey.wasPressedThisFrame) PencereAc(!pencere.activeSelf);
                else if (pencere.activeSelf && klavye.escapeKey.wasPressedThisFrame) PencereAc(false);
                else if (klavye.escapeKey.wasPressedThisFrame) MenuAc(true);
            }

            OyunDurumu.Isle(Time.deltaTime);

            CanliGuncelle();
            AlimGuncelle();
            PanoNisan();

            long kalanGercek = OyunDurumu.Kalan;
            // kalanGoster starts at -1, so the first frame snaps it to the real value instead of
            // counting up to it.
            if (kalanGoster < 0) kalanGoster = kalanGercek;
            double kalanFark = kalanGercek - kalanGoster;
            // Jump threshold is max(1, 0.4% of the shown value): at 10,000 shown the threshold is
            // 40, so a drop to 9,950 (gap 50) triggers Zipla.
            if (System.Math.Abs(kalanFark) > System.Math.Max(1.0, kalanGoster * 0.004)) Zipla(kalanKutu, 1.06f);
            // Closes the fraction 1 − e^(−5.5·dt) of the gap each frame, about 8.8% at 60 fps,
            // which leaves e^−5.5 ≈ 0.4% after one second at any frame rate; gaps under 1 snap
            // directly.
            kalanGoster = System.Math.Abs(kalanFark) < 1 ? kalanGercek
                        : kalanGoster + kalanFark * (1 - System.Math.Exp(-Time.unscaledDeltaTime * 5.5));
            // Snapping after the step stops the rounded display from hovering one unit off the
            // real value.
            if (System.Math.Abs(kalanGercek - kalanGoster) < 1) kalanGoster = kalanGercek;
            Ata(kalanT, OyunDurumu.Sayi((long)System.Math.Round(kalanGoster)));
            Sondur(kalanKutu);
            PlakaGuncelle();

            // Alt ortadaki yuk barı: mevcut yük + kapasite + dolu uyarısı.
            int yukSimdi = OyunDurumu.Yuk, kap = OyunDurumu.Kapasite;
            // A zero kapasite gives 0 instead of dividing; the clamp makes overfull read as full,
            // so doluSimdi means yuk ≥ kapasite.
            float oran = kap > 0 ? Mathf.Clamp01((float)yukSimdi / kap) : 0;
            bool doluSimdi = oran >= 1f;
            var dolgu = yukDolgu.rectTransform;
            // Width eases toward YUK_W·oran at rate 12·dt, and the height stays fixed at 30.
            dolgu.sizeDelta = new Vector2(Mathf.Lerp(dolgu.sizeDelta.x, YUK_W * oran, Time.unscaledDeltaTime * 12f), 30f);
            float gen = dolgu.sizeDelta.x;
            if (gen > 34) // dolan kısmın üstünde tek bir ışık şeridi soldan sağa geziyor
            {
                // kayma runs 0→1 every 1/0.6 ≈ 1.67 s and moves the strip from 18 to gen−18.
                // sin(kayma·π) fades it in and out at both ends, and yukParla raises its peak from
                // 0.30 to 0.85.
                float kayma = Time.unscaledTime * 0.6f % 1f;
                yukParilti.rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(18f, gen - 18f, kayma), 0f);
                yukParilti.color = new Color(1, 1, 1, (0.30f + 0.55f * yukParla) * Mathf.Sin(kayma * Mathf.PI));
            }
            else yukParilti.color = new Color(1, 1, 1, 0f);
            bool superSimdi = OyunDurumu.SuperVakum && OyunDurumu.AktifAlet == 3;
            // The index is clamped to 0–3 before reading ALET.
            Ata(yukAletT, superSimdi ? "SÜPER" : OyunDurumu.ALET[Mathf.Clamp(OyunDurumu.AktifAlet, 0, 3)]);
            var istenen = superSimdi ? TURUNCU : new Color(0.95f, 0.66f, 0.18f);
            // The gradient is assigned and the mesh dirtied only on a real colour change, not
            // every frame.
            if (yukAletGrad.alt != istenen) { yukAletGrad.alt = istenen; yukAletT.SetVerticesDirty(); }
            // Runs only on transitions: the sound and shake fire on becoming full, and the colours
            // switch in both directions.
            if (doluSimdi != yukDoluGorunen)
            {
                if (doluSimdi) { yukSars = 0.5f; Ses.Cal("dolu", 0.7f); }
                yukDoluGorunen = doluSimdi;
                yukGrad.ust = doluSimdi ? new Color(1f, 0.88f, 0.42f) : YESIL_ACIK;
                yukGrad.alt = doluSimdi ? new Color(0.95f, 0.42f, 0.12f) : YESIL_DERIN;
                yukDolgu.SetVerticesDirty();
            }
            // While full, alpha pulses between 0.72 and 1 with |sin(4t)|, repeating every π/4 ≈
            // 0.79 s.
            yukDolgu.color = new Color(1f, 1f, 1f, doluSimdi ? 0.72f + 0.28f * Mathf.Abs(Mathf.Sin(Time.time * 4f)) : 1f);
            Ata(yukSayiT, OyunDurumu.Sayi(yukSimdi) + "<color=#8E98A3>  /  " + OyunDurumu.Sayi(kap) + "</color>");
            Ata(yukDurumT, doluSimdi ? "DOLU · ÖĞÜTÜCÜYE BOŞALT" : "");

            // A rise in load resets yukParla to 1; it decays at 2.5 per second, so the highlight
            // boost lasts 0.4 s.
            if (yukSimdi > sonYuk) { Zipla(yukKutu, 1.06f); yukParla = 1; }
            sonYuk = yukSimdi; Sondur(yukKutu);
            yukParla = Mathf.MoveTowards(yukParla, 0, Time.unscaledDeltaTime * 2.5f);

            var fare = Mouse.current;
            // Holding the left button while full keeps the shake at 0.22 or more, unless super
            // mode is on or the window or menu is open.
            if (doluSimdi && !superSimdi && fare != null && fare.leftButton.isPressed && !pencere.activeSelf && !MenuAcik)
                yukSars = Mathf.Max(yukSars, 0.22f);
            if (yukKutu)
            {
                // The base position is captured the first frame yukKutu exists, so the shake
                // offsets around the anchor instead of accumulating.
                if (!yukYerVar) { yukKutuYer = yukKutu.anchoredPosition; yukYerVar = true; }
                yukSars = Mathf.MoveTowards(yukSars, 0, Time.unscaledDeltaTime);
                // The shake oscillates at 58 rad/s (about 9.2 Hz) with amplitude 16·min(1,
                // 2.2·yukSars): 0.5 gives the full 16 px, and 0.22 about 7.7 px.
                yukKutu.anchoredPosition = yukKutuYer + new Vector2(Mathf.Sin(Time.unscaledTime * 58f) * 16f * Mathf.Min(1f, yukSars * 2.2f), 0);
            }

            bool nisanDolu = false;
            if (oyuncu && oyuncu.yigin && oyuncu.yigin.zemin && oyuncu.kamera)
                nisanDolu = oyuncu.yigin.zemin.Raycast(new Ray(oyuncu.kamera.transform.position, oyuncu.kamera.transform.forward), out _, oyuncu.Erisim);
            // PanoHedefte outranks a hit: gold beats green, and white means the camera ray met
            // nothing within Erisim.
            var nRenk = PanoHedefte ? ALTIN : nisanDolu ? YESIL : Color.white;
            foreach (var p in nisan) p.color = new Color(nRenk.r, nRenk.g, nRenk.b, 0.9f);

            string ipucu = oyuncu ? oyuncu.Ipucu : "";
            // A selected panel row replaces the player's hint.
            if (panoSecili >= 0) { var yTip = panoSatir[panoSecili].y; ipucu = yTip.Tamam ? yTip.ad + ": tamam" : "Sol tık: " + yTip.ad + " yükselt"; }
            Ata(ipucuT, ipucu);
            ipucuArka.gameObject.SetActive(!string.IsNullOrEmpty(ipucu) && !pencere.activeSelf);
            // The background is at least 220 wide, otherwise the text width plus 48.
            if (ipucuArka.gameObject.activeSelf) ipucuArka.rectTransform.sizeDelta = new Vector2(Mathf.Max(220, ipucuT.preferredWidth + 48), 44);

            // Bildirimler aşağıdan yukarı kayar, süzülerek silinir.
            for (int i = bildirim.Count - 1; i >= 0; i--)
            {
                var (rt, cg, bitis, toplam) = bildirim[i];
                float kalan = bitis - Time.time;
                if (kalan <= 0)
                {
                    Destroy(rt.gameObject);
                    bildirim.RemoveAt(i);
                    continue;
                }
                // Fades in over the first 0.15 s and out over the last 0.4 s: with toplam 3, alpha
                // is 0.5 at 0.075 s elapsed and again at 0.2 s left.
                cg.alpha = Mathf.Min(Mathf.Clamp01((toplam - kalan) / 0.15f), Mathf.Clamp01(kalan / 0.4f));
                // The last entry gets sira 0 at the bottom, and each earlier one sits 60 units
                // higher; later entries are already removed, so Count is current.
                int sira = bildirim.Count - 1 - i;
                rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, new Vector2(0, sira * 60), Time.unscaledDeltaTime * 12f);
            }

            // yenile starts true, so the first frame fills every text; it is cleared before the
            // refresh.
            if (!yenile) return;
            yenile = false;
            Ata(pencereKirpinti, OyunDurumu.Sayi(OyunDurumu.Kirpinti));
            Ata(pKalan, OyunDurumu.Sayi(OyunDurumu.Kalan));
            Ata(pOgutulen, OyunDurumu.Sayi(OyunDurumu.Ogutulen));
            foreach (var sat in kartlar) KartGuncelle(sat);
            if (panoKirpinti) Ata(panoKirpinti, OyunDurumu.Sayi(OyunDurumu.Kirpinti) + " kırpıntı");
            for (int i = 0; i < panoSatir.Count; i++) SatirGuncelle(panoSatir[i], i == panoSecili);
            for (int d = 0; d < 5; d++)
            {
                float k = Mathf.Clamp01((float)((double)OyunDurumu.KatmanOgutulen[d] / OyunDurumu.KatmanToplam[d]));
                // Two decimals below 10%, one above: k = 0.0123 gives "%1.23" and k = 0.456 gives
                // "%45.6", formatted with TR.
                var yuzde = "%" + (k * 100f).ToString(k < 0.1f ? "0.00" : "0.0", TR);
                pKatmanDolgu[d].rectTransform.sizeDelta = new Vector2(336 * k, 14);
                Ata(pKatmanYuzde[d], yuzde);
                if (katmanDolgu[d])
                {
                    // The panel bar scales with its parent's size, while the window bar uses a
                    // fixed 336 width.
                    var ana = (RectTransform)katmanDolgu[d].transform.parent;
                    katmanDolgu[d].rectTransform.sizeDelta = new Vector2(ana.sizeDelta.x * k, ana.sizeDelta.y);
                    Ata(katmanYuzde[d], yuzde);
                }
            }
            if (panoKalan) Ata(panoKalan, OyunDurumu.Sayi(OyunDurumu.Kalan));
            if (panoOgutulen) Ata(panoOgutulen, OyunDurumu.Sayi(OyunDurumu.Ogutulen));
        }

        public enum AfisTon { Altin, Yesil, Kirmizi, Mavi, Beyaz }

        private readonly UnityEngine.UI.Image[] afisPir = new UnityEngine.UI.Image[14];
        private readonly Vector4[] afisPirVeri = new Vector4[14];
        private float afisBas = -99, afisSure = 1, afisOlcek = 1, afisSigdir = 1, afisHalka = 1;
        private int afisKare = -1;

        private int sonW = -1, sonWH = -1;
        private readonly List<(Text t, float bitis)> adetler = new List<(Text, float)>();

        private readonly Dictionary<string, string> hediyeResim = new Dictionary<string, string>();
        private readonly List<string> hediyeAdlari = new List<string>();
        private readonly HashSet<string> katilan = new HashSet<string>();
        private readonly List<(Text t, float bas)> ucanMiktar = new List<(Text, float)>();
        private float ucanHalka = 1;
        private int menuAcilisKare = -1;
        private readonly List<EtkiHap> etkiler = new List<EtkiHap>();
        private string kodYazi = "", kodNot = "";
        private Color kodNotRenk = KIRMIZIMSI;
        private string sekme = "genel";
        private readonly Dictionary<string, Text> sekmeYazi = new Dictionary<string, Text>();
        private readonly Dictionary<string, UnityEngine.UI.Image> sekmeArka = new Dictionary<string, UnityEngine.UI.Image>();
        private readonly List<System.Action> satirlar = new List<System.Action>();
        private readonly Dictionary<string, Text> aciklamalar = new Dictionary<string, Text>();
        private readonly List<(Text t, string yazi, Color renk, float bitis)> notlar = new List<(Text, string, Color, float)>();
        private string seciciArama = "";
        private int girisKare = -10;
        private float plakaParlama = -99;
        private Color plakaFlasRenk = Color.white;
        private readonly UnityEngine.UI.Image[] sayacCentik = new UnityEngine.UI.Image[15];
        private int sayacSon = -1;

        private readonly UnityEngine.UI.Image[] nisan = new UnityEngine.UI.Image[5];
        private readonly UnityEngine.UI.Image[] aletArka = new UnityEngine.UI.Image[4], aletCerceve = new UnityEngine.UI.Image[4];
        private readonly Text[] aletYazi = new Text[4], aletDurum = new Text[4];
        private readonly RectTransform[] aletKutu = new RectTransform[4];
        /// <summary>
        /// Each notification's rect, fade group, end time in Time.time and total lifespan, removed
        /// once the end time passes.
        /// </summary>
        private readonly List<(RectTransform rt, CanvasGroup cg, float bitis, float toplam)> bildirim
            = new List<(RectTransform, CanvasGroup, float, float)>();
        private readonly UnityEngine.UI.Image[] pKatmanDolgu = new UnityEngine.UI.Image[5];
        private readonly Text[] pKatmanYuzde = new Text[5];
        private readonly List<Satir> kartlar = new List<Satir>();
        private readonly List<Satir> panoSatir = new List<Satir>();
        /// <summary>
        /// -1 means no panel row is selected; otherwise an index into panoSatir.
        /// </summary>
        private int panoSecili = -1;
        private readonly UnityEngine.UI.Image[] katmanDolgu = new UnityEngine.UI.Image[5];
        private readonly Text[] katmanYuzde = new Text[5];
        private bool yenile = true;
        /// <summary>
        /// Eased value shown for OyunDurumu.Kalan; -1 marks it as not yet initialised.
        /// </summary>
        private double kalanGoster = -1;
        private float alimSon = -9;

        private class EtkiHap
        {
            public System.Func<float> bitis;
            public Color renk;
            public RectTransform rt, cubukYol;
            public UnityEngine.UI.Image kenar, cubuk;
            public CanvasGroup cg;
            public float toplam, sonBitis, gor, x;
            public bool yerlesti;
        }

        /// <summary>
        /// Binds one Yetenek to its UI row; Update reads y.ad and y.Tamam for the hint, and rows
        /// are redrawn by KartGuncelle or SatirGuncelle when yenile is set.
        /// </summary>
        private class Satir
        {
            public Yetenek y;
            public RectTransform rt;
            public UnityEngine.UI.Image arka;
            public Text seviye, bedel, dugmeYazi, etki;
            public UnityEngine.UI.Image[] pip;
            public Button dugme;
            public UnityEngine.UI.Image dugmeResim;
        }
    }
}
