/*
 * Builds and animates two parts of the in-game HUD at runtime. The first is a "remaining" plate
 * whose frame, glow, number gradient and direction arrow flash green or red when the count
 * changes. The second is a round countdown dial with 15 notches and a radial fill ring that turns
 * red in the last five seconds. SayacPlakaKur and SayacKur create the UI objects and keep them in
 * fields, and PlakaGuncelle and SayacGuncelle ease their colours, scales and positions each frame.
 * All sprites are generated into small textures and cached. Kur must run before the builders
 * because it loads the fonts and makes the rounded-corner and ring sprites that Panel and Cerceve
 * use.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Ogutucu
{
    /// <summary>
    /// Oyun içi arayüz (HUD + bildirimler) — çalışma anında kurulur.
    /// </summary>
    public partial class OyunArayuz : MonoBehaviour
    {
        /// <summary>Kalan kutusu: altın gradyan yazı + yumuşak parlayan ışık + kenar flaşı + kayan parıltı.</summary>
        void SayacPlakaKur(Transform k)
        {
            // The root is created with zero size and then stretched by Doldur over the whole
            // parent k, so the GUV_UST anchors below are measured against the full parent area.
            sayacUst = Dikdortgen(k, "Sayac", ORTA, ORTA, Vector2.zero, Vector2.zero);
            Doldur(sayacUst);

            // Each sprite is generated only while its field is still unset, so rebuilding the
            // plate reuses the existing textures instead of creating new ones.
            if (!isikSprite)
            {
                isikSprite = IsikSpriteYap();
            }
            if (!ucgenSprite)
            {
                ucgenSprite = UcgenSpriteYap();
            }
            if (!seritSprite)
            {
                seritSprite = SeritSpriteYap();
            }

            // Arka ışık: yumuşak parlayan disk
            plakaIsik = Resim(sayacUst, "Isik", new Vector2(0.5f, GUV_UST), ORTA, new Vector2(0, -84f),
                new Vector2(1180f, 386f), PLAKA_ISIK);
            plakaIsik.sprite = isikSprite;

            // Plaka — üstten alta derinlik gradyanı + yuvarlak maske
            var pl = Panel(sayacUst, "Plaka", new Vector2(0.5f, GUV_UST), new Vector2(0.5f, 1f),
                new Vector2(0, PLAKA_UST), new Vector2(PLAKA_W, PLAKA_H), Color.white, 36f);
            // The Gradyan component colours the white panel from the lighter top colour to the
            // near-black bottom colour set here.
            var stil = pl.gameObject.AddComponent<Gradyan>();
            stil.ust = new Color(0.130f, 0.140f, 0.175f, 0.93f);
            stil.alt = new Color(0.016f, 0.020f, 0.028f, 0.95f);
            // The Mask clips every child to the plate's rounded shape and still draws the plate
            // itself, so the oversized, rotated shine strip never shows outside the plate.
            pl.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            plaka = pl.rectTransform;

            // Üst kenarın hemen altında ince ışık şeridi
            Resim(pl.transform, "UstIsik", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -3f),
                new Vector2(740f, 2f), new Color(1f, 0.92f, 0.65f, 0.36f)).sprite = seritSprite;

            // Plakanın ince iç derinlik çerçevesi
            var ic = Resim(pl.transform, "IcKenar", ORTA, ORTA, Vector2.zero, Vector2.zero,
                new Color(1f, 0.86f, 0.5f, 0.15f));
            // The inset is 7 units on each side. Panel's convention is that 24 / kose gives a
            // corner of radius kose, and 36 − 7 = 29, so 24f / 29f keeps this inner border
            // concentric with the plate's 36-unit outline.
            Doldur(ic.rectTransform, 7f);
            ic.sprite = halka;
            ic.type = Image.Type.Sliced;
            ic.pixelsPerUnitMultiplier = 24f / 29f;

            // Parıltı — soldan sağa geçen çapraz şerit
            var pa = Resim(pl.transform, "Parilti", ORTA, ORTA, new Vector2(-PLAKA_W, 0f),
                new Vector2(170f, PLAKA_H * 2.4f), new Color(1f, 0.95f, 0.82f, 0.11f));
            pa.sprite = seritSprite;
            pa.rectTransform.localRotation = Quaternion.Euler(0, 0, -24f);
            plakaParilti = pa.rectTransform;

            // Etiket + süs çizgileri (süs merkezden yazı yarı-genişliği+margin uzaklıkta)
            float yariGen = YaziF(sayiYazi, pl.transform, "Etiket", "Y I Ğ I N D A    K A L A N", 23,
                TextAnchor.MiddleCenter,
                new Color(0.88f, 0.80f, 0.60f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, -12f), new Vector2(PLAKA_W, 30f)).preferredWidth / 2f + 20f;
            // i takes only −1 and +1, mirroring each decoration. A pivot x of 1 on the left and 0
            // on the right makes both lines extend away from the label.
            for (int i = -1; i <= 1; i += 2)
            {
                var cz = Resim(pl.transform, "EtiketCizgi", new Vector2(0.5f, 1f),
                    new Vector2(i < 0 ? 1f : 0f, 0.5f), new Vector2(i * (yariGen + 10f), -27f),
                    new Vector2(120f, 2f), new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.6f));
                cz.sprite = seritSprite;
                var el = Resim(pl.transform, "Elmas", new Vector2(0.5f, 1f), ORTA,
                    new Vector2(i * yariGen, -27f), new Vector2(7f, 7f), ALTIN);
                el.rectTransform.localRotation = Quaternion.Euler(0, 0, 45f);
            }

            // Sayı — altın gradyan + gölge
            kalanT = YaziF(sayiYazi, pl.transform, "Kalan", "", 100, TextAnchor.MiddleCenter,
                Color.white, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, -38f), new Vector2(820f, 112f));
            kalanT.gameObject.AddComponent<SabitAralik>(); // rakamlar genişliğe göre aralık açmasın
            kalanGrad = kalanT.gameObject.AddComponent<Gradyan>();
            kalanGrad.ust = ALTIN_UST;
            kalanGrad.alt = ALTIN_ALT;
            Golge(kalanT, 2.6f, 5f);
            kalanKutu = kalanT.rectTransform;

            // Yön oku — sayının sağında; konumu PlakaGuncelle'de ayarlanır
            plakaOk = Resim(pl.transform, "Ok", new Vector2(0.5f, 1f), ORTA,
                new Vector2(0, -94f), new Vector2(30, 26), new Color(1, 1, 1, 0));
            plakaOk.sprite = ucgenSprite;

            // Çerçeve — rengi flaşla değişir
            plakaKenar = Cerceve(pl, PLAKA_KENAR, 36f);

            // Sürekli parıltı: ilk tur birkaç sn sonra, sonra 7 sn'de bir
            plakaParlama = Time.time + 2.5f;

            // İmza — gölgeli, plakanın sağ altında
            var imza = YaziF(sayiYazi, sayacUst, "Imza", "studio.example", 26, TextAnchor.MiddleRight,
                new Color(1f, 0.86f, 0.55f, 0.66f), new Vector2(0.5f, GUV_UST), new Vector2(1f, 0.5f),
                new Vector2(404f, -173f), new Vector2(320f, 34f));
            Golge(imza, 1.2f, 2.5f);
        }

        // Kalan değişince artı/eksi yönlü flaş başlatır
        void SayacDegisim(long miktar)
        {
            // Zero changes are ignored, and so is any call made before the plate exists, because
            // plakaOk and the flash fields have not been created yet.
            if (miktar == 0 || !plaka)
            {
                return;
            }
            // The sign picks both the flash colour and the arrow direction. The arrow sprite
            // points up, so a loss rotates it 180°.
            plakaArti = miktar > 0;

            // Flaş rengi artı/eksiye göre (yeşil/kırmızı)
            plakaFlasRenk = plakaArti ? ARTI_RENK : EKSI_RENK;
            // Every change restarts the flash at full strength whatever the amount. PlakaGuncelle
            // fades it at 0.85 per second, so a flash lasts about 1.18 s.
            plakaFlas = 1f;
            Zipla(plaka, 1.045f);
            plakaOk.rectTransform.localRotation = Quaternion.Euler(0, 0, plakaArti ? 0f : 180f);
        }

        /// <summary>
        /// Yaşayan plaka — flaş rengi çerçeve, ışık, yazı ve oka verilip söner;
        /// parıltı 7 sn'de bir soldan sağa kayar.
        /// </summary>
        void PlakaGuncelle()
        {
            if (!plaka)
            {
                return;
            }
            // Unscaled delta time keeps the flash fading even when the time scale is 0. The shine
            // below uses Time.time, so it pauses with the time scale.
            float dt = Time.unscaledDeltaTime;
            plakaFlas = Mathf.MoveTowards(plakaFlas, 0f, dt * 0.85f);
            // SmoothStep holds the flash colour early and eases it out at the end. For example,
            // plakaFlas 0.5 gives t 0.5, while 0.25 gives t of about 0.156.
            float t = Mathf.SmoothStep(0f, 1f, plakaFlas);
            Color s = plakaFlasRenk;

            plakaKenar.color = Color.Lerp(PLAKA_KENAR, new Color(s.r, s.g, s.b, 1f), t);
            plakaIsik.color = Color.Lerp(PLAKA_ISIK, new Color(s.r, s.g, s.b, 0.40f), t);
            // Yazı: altın gradyandan flaş rengine doğru karışır
            Color ust = Color.Lerp(ALTIN_UST, Color.Lerp(s, Color.white, 0.55f), t * 0.9f);
            Color alt = Color.Lerp(ALTIN_ALT, new Color(s.r * 0.8f, s.g * 0.8f, s.b * 0.8f), t * 0.9f);
            // Vertices are marked dirty only when a colour actually changes. Once the flash has
            // faded, both colours equal the gold constants and the text mesh is no longer rebuilt.
            if (kalanGrad.ust != ust || kalanGrad.alt != alt)
            {
                (kalanGrad.ust, kalanGrad.alt) = (ust, alt);
                kalanT.SetVerticesDirty();
            }

            // Yön oku: yazının sağında, flaş rengiyle söner
            float ak = Mathf.Clamp01(plakaFlas * 1.6f);
            plakaOk.color = new Color(s.r, s.g, s.b, ak);
            if (ak > 0.001f) // gizli oku hareket ettirme
            {
                // x sits 36 units past half the number's preferred width, so the arrow follows the
                // text as digits are added. y drifts up to 7 units up for gains, or down for
                // losses, as plakaFlas falls to 0.
                plakaOk.rectTransform.anchoredPosition = new Vector2(
                    kalanT.preferredWidth * 0.5f + 36f,
                    -94f + (plakaArti ? 1f : -1f) * 7f * (1f - plakaFlas));
            }
            Sondur(plaka);

            // Sürekli parıltı: 7 sn'de bir 1.2 sn süren geçiş
            float gecis = (Time.time - plakaParlama) / 1.2f;
            if (Time.time - plakaParlama > 7f)
            {
                plakaParlama = Time.time;
                gecis = 0f;
            }
            // Both end positions lie 180 units past the plate's edges. For example, 0.6 s into a
            // sweep gecis is 0.5, which SmoothStep keeps at 0.5, placing the strip at the centre.
            plakaParilti.anchoredPosition = new Vector2(
                Mathf.Lerp(-(PLAKA_W * 0.5f + 180f), PLAKA_W * 0.5f + 180f, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(gecis))), 0f);
        }

        /// <summary>Yumuşak ışık diski sprite'ı (merkezden kenara sönen).</summary>
        static Sprite IsikSpriteYap()
        {
            const int s = 64;
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Isik"
            };
            var p = new Color32[s * s];
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    // Texel centres are mapped to −1..1, so the disk's radius reaches the texture
                    // edge and the corners, at distance above 1, get alpha 0.
                    float dx = (x + 0.5f) / s * 2f - 1f, dy = (y + 0.5f) / s * 2f - 1f;
                    float r = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    // Smoothstep followed by squaring concentrates the alpha toward the centre. At
                    // half radius r is 0.5, smoothstep keeps 0.5, squaring gives 0.25, and the
                    // alpha is 63.
                    r = r * r * (3f - 2f * r); // smoothstep
                    r *= r;
                    p[y * s + x] = new Color32(255, 255, 255, (byte)(r * 255f));
                }
            }
            t.SetPixels32(p);
            // Apply(false, true) uploads the pixels without mipmaps and marks the texture
            // non-readable, so its pixels cannot be read back from script afterwards.
            t.Apply(false, true);
            return Sprite.Create(t, new Rect(0, 0, s, s), ORTA, 100f);
        }

        /// <summary>Sivri yukarı ok sprite'ı (yaşayan plaka yön göstergesi; eksi için Z'de 180° döndürülür).</summary>
        static Sprite UcgenSpriteYap()
        {
            const int s = 48;
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Ucgen"
            };
            var p = new Color32[s * s];
            // The vertices are in 0..1 texture space: an apex near the top middle and two base
            // corners low on the left and right, which makes an upward-pointing arrow.
            Vector2 sv = new Vector2(0.5f, 0.90f), a1 = new Vector2(0.06f, 0.10f), a2 = new Vector2(0.94f, 0.10f);
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    Vector2 p2 = new Vector2((x + 0.5f) / s, (y + 0.5f) / s);
                    // With this vertex order Kenar is positive inside each edge. The minimum over
                    // the three edges is the distance to the nearest edge, and it is negative
                    // outside the triangle.
                    float e = Mathf.Min(Kenar(p2, sv, a1), Mathf.Min(Kenar(p2, a1, a2), Kenar(p2, a2, sv)));
                    // Multiplying by s converts the distance to texels, and adding 0.5 before
                    // clamping gives a one-texel soft edge. A texel centre exactly on an edge gets
                    // alpha 127.
                    p[y * s + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(e * s + 0.5f) * 255f));
                }
            }
            t.SetPixels32(p);
            t.Apply(false, true);
            return Sprite.Create(t, new Rect(0, 0, s, s), ORTA, 100f);

            // The perpendicular (−d.y, d.x) is normalized, so the dot product is a true signed
            // distance in texture units.
            float Kenar(Vector2 q, Vector2 o, Vector2 u)
            {
                Vector2 d = u - o;
                return Vector2.Dot(q - o, new Vector2(-d.y, d.x).normalized);
            }
        }

        /// <summary>Yatayda sin² profilli ince şerit sprite'ı (4px).</summary>
        static Sprite SeritSpriteYap()
        {
            const int w = 64, h = 4;
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = "KK_Serit"
            };
            var p = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // sin over the width is near 0 at both ends and 1 in the middle. Squaring
                    // gives alpha 255 at the centre fading to almost 0 at the ends, identical on
                    // all 4 rows.
                    float a = Mathf.Sin((x + 0.5f) / w * Mathf.PI);
                    p[y * w + x] = new Color32(255, 255, 255, (byte)(a * a * 255f));
                }
            }
            t.SetPixels32(p);
            t.Apply(false, true);
            return Sprite.Create(t, new Rect(0, 0, w, h), ORTA, 100f);
        }

        /// <summary>Dairesel (disk / halka) sprite'ı — anti-aliased kenar.</summary>
        static Sprite Daire(int n, float icOran, string ad)
        {
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = ad };
            var p = new Color32[n * n];
            // m is the centre in texel coordinates, and r leaves one texel of margin. For n = 512,
            // m is 255.5 and r is 255.
            float m = (n - 1) / 2f, r = n / 2f - 1f; // texel merkezleri üzerinden yarıçap
            float icR = r * icOran;
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float dist = Mathf.Sqrt((x - m) * (x - m) + (y - m) * (y - m));
                    // r − dist + 0.5, clamped, gives a one-texel anti-aliased outer edge.
                    float a = Mathf.Clamp01(r - dist + 0.5f);
                    if (icOran > 0f)
                    {
                        // A positive icOran cuts out the middle to make a ring. With 0.80 and n =
                        // 512, icR is 204, so texels nearer than about 204 to the centre are
                        // transparent.
                        a *= Mathf.Clamp01(dist - icR + 0.5f);
                    }
                    p[y * n + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }
            t.SetPixels32(p);
            // The default Apply leaves this texture readable, unlike the procedural sprites above.
            t.Apply();
            return Sprite.Create(t, new Rect(0, 0, n, n), ORTA, 100f);
        }

        // GERİ SAYIM — koyu disk + altın bezel (üstten alta gradyan) + dolum halkası
        // + 15 çentik. Sayı her saniye büyüyüp yerine oturur; son 5 sn'de kırmızıya döner.
        void SayacKur(Transform k)
        {
            // All three 512-texel sprites are built together, and only sayacDisk is checked before
            // building them.
            if (!sayacDisk)
            {
                sayacDisk = Daire(512, 0f, "KK_SayacDisk");
                sayacHalkaSp = Daire(512, 0.80f, "KK_SayacHalka");
                sayacBezelSp = Daire(512, 0.93f, "KK_SayacBezel");
            }
            sayacKok = Dikdortgen(k, "GeriSayim", new Vector2(0.5f, 0.5975f), ORTA, new Vector2(0, 10f), new Vector2(360f, 360f));
            // The dial starts invisible and ignores raycasts. SayacGuncelle fades it in while
            // OyunDurumu.GeriSayimda is true.
            sayacGrup = sayacKok.gameObject.AddComponent<CanvasGroup>();
            sayacGrup.alpha = 0f;
            sayacGrup.blocksRaycasts = false;
            sayacGrup.interactable = false;

            // Disk — koyu zemin
            Resim(sayacKok, "Disk", ORTA, ORTA, Vector2.zero, new Vector2(352f, 352f),
                new Color(0.03f, 0.035f, 0.05f, 0.975f)).sprite = sayacDisk;

            // Dış altın bezel — üstten alta gradyan
            sayacBezel = Resim(sayacKok, "Bezel", ORTA, ORTA, Vector2.zero, new Vector2(360f, 360f), Color.white);
            sayacBezel.sprite = sayacBezelSp;
            var stil = sayacBezel.gameObject.AddComponent<Gradyan>();
            stil.ust = new Color(1f, 0.93f, 0.62f);
            stil.alt = new Color(0.72f, 0.46f, 0.10f);

            // Çentikler — 24° aralıkla disk içinde
            for (int i = 0; i < 15; i++)
            {
                float a = i / 15f * Mathf.PI * 2f;
                float r = 154f;
                var c = Panel(sayacKok, "Centik" + i, ORTA, ORTA,
                    new Vector2(Mathf.Sin(a), Mathf.Cos(a)) * r, new Vector2(7f, 20f), ALTIN, 3f);
                c.rectTransform.localRotation = Quaternion.Euler(0, 0, -i * 24f);
                sayacCentik[i] = c;
            }

            // Soluk iz + üstten saat yönünde dolan halka
            Resim(sayacKok, "Iz", ORTA, ORTA, Vector2.zero, new Vector2(276f, 276f),
                new Color(1f, 1f, 1f, 0.10f)).sprite = sayacHalkaSp;
            // This is a radial fill from the top, clockwise, over the faint ring track.
            // SayacGuncelle sets fillAmount to the remaining fraction.
            sayacHalka = Resim(sayacKok, "Halka", ORTA, ORTA, Vector2.zero, new Vector2(276f, 276f), Color.white);
            sayacHalka.sprite = sayacHalkaSp;
            sayacHalka.type = Image.Type.Filled;
            sayacHalka.fillMethod = Image.FillMethod.Radial360;
            sayacHalka.fillOrigin = (int)Image.Origin360.Top;
            sayacHalka.fillClockwise = true;

            // Sayı — daire merkezinde, gradyan + gölge (renkleri SayacRenk verir)
            sayacSayi = YaziF(sayiYazi, sayacKok, "Sayi", "15", 148, TextAnchor.MiddleCenter,
                Color.white, ORTA, ORTA, new Vector2(0f, 6f), new Vector2(240f, 170f));
            sayacSayiRt = sayacSayi.rectTransform;
            sayacSayiGrad = sayacSayi.gameObject.AddComponent<Gradyan>();
            Golge(sayacSayi, 3f, 6f);

            // Alt etiket — koyu panel + ince altın kenarlık
            var et = Panel(sayacKok, "Etiket", new Vector2(0.5f, 0f), new Vector2(0.5f, 1f),
                new Vector2(0, -14f), new Vector2(250f, 46f), new Color(0.035f, 0.045f, 0.06f, 0.85f), 23f);
            Cerceve(et, new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.45f), 23f);
            YaziF(sayiYazi, et.transform, "Y", "TUR BİTİYOR", 30, TextAnchor.MiddleCenter,
                ALTIN, ORTA, ORTA, new Vector2(0, 1f), new Vector2(240f, 40f));

            // The dial starts with the normal gold colours.
            SayacRenk(false);
        }

        /// <summary>
        /// son true switches the number gradient and the ring to red. SayacGuncelle calls this only
        /// when the critical state flips, because each call rebuilds the text mesh.
        /// </summary>
        void SayacRenk(bool son)
        {
            (sayacSayiGrad.ust, sayacSayiGrad.alt) = son
                ? (new Color(1f, 0.62f, 0.55f), new Color(0.86f, 0.12f, 0.10f))
                : (ALTIN_UST, ALTIN_ALT);
            sayacSayi.SetVerticesDirty();
            sayacHalka.color = son ? SAYAC_KIRMIZI : ALTIN;
        }

        // Görünürlük alfa + ölçekle geçer; sayı değişince pop, son 5 sn'de bezel nabzı.
        void SayacGuncelle()
        {
            if (!sayacKok)
            {
                return;
            }

            bool goster = OyunDurumu.GeriSayimda;
            float dt = Time.unscaledDeltaTime;
            // The dial fades in at 5 per second, which takes 0.2 s, and out at 3 per second, about
            // 0.33 s.
            sayacGrup.alpha = Mathf.MoveTowards(sayacGrup.alpha, goster ? 1f : 0f, dt * (goster ? 5f : 3f));
            if (!goster)
            {
                // sayacSon ≥ 0 means the dial was showing. The first hidden frame sets it to −1
                // and kicks the scale to 1.08 so the dial shrinks away from slightly enlarged. The
                // −1 also makes the next countdown count as a fresh open.
                if (sayacSon >= 0)
                {
                    sayacSon = -1;
                    sayacKok.localScale = Vector3.one * 1.08f; // kapanış pop'u
                }
                // Küçülerek kaybol
                sayacKok.localScale = Vector3.Lerp(sayacKok.localScale, Vector3.one * 0.85f, dt * 6f);
                return;
            }

            float kalan = OyunDurumu.GeriSayimKalan, toplam = OyunDurumu.BitisSure;
            // tam is the whole seconds shown, rounded up so that 4.2 s shows 5, and clamped to
            // 0–99.
            int tam = Mathf.Clamp(Mathf.CeilToInt(kalan), 0, 99);
            // gorunen is the number of lit notches. With toplam 15 and kalan 7.5 it is 8. The
            // −0.001 stops float error just above a whole number, such as 6.0000001, from lighting
            // 7 notches instead of 6.
            int gorunen = Mathf.Clamp(Mathf.CeilToInt(kalan / toplam * 15f - 0.001f), 0, 15);

            // On the first visible frame the dial starts at scale 0.7, and the lerp below grows it
            // to 1.
            if (sayacSon < 0)
            {
                sayacKok.localScale = Vector3.one * 0.7f; // panel açılış pop'u
            }
            if (tam != sayacSon)
            {
                bool kritik = tam <= 5;
                // The dial is recoloured on first show or when crossing the 5-second line. For
                // example, going from 6 to 5 makes (true == true) and turns it red, while 8 to 7
                // gives (true == false) and is skipped.
                if (sayacSon < 0 || (sayacSon > 5) == kritik)
                {
                    SayacRenk(kritik);
                }
                Ata(sayacSayi, tam.ToString());
                // Each new second pops the number to 1.2, or 1.32 when critical, and the lerp at
                // the end eases it back to 1.
                sayacSayiRt.localScale = Vector3.one * (kritik ? 1.32f : 1.2f);
                sayacSon = tam;
            }
            for (int i = 0; i < 15; i++)
            {
                // Colours are assigned only when they differ, so unchanged notches are not
                // redrawn.
                Color hedef = i < gorunen ? (tam <= 5 ? SAYAC_KIRMIZI : ALTIN) : new Color(1f, 1f, 1f, 0.13f);
                if (sayacCentik[i].color != hedef)
                {
                    sayacCentik[i].color = hedef;
                }
            }
            sayacHalka.fillAmount = kalan / toplam;
            sayacSayiRt.localScale = Vector3.Lerp(sayacSayiRt.localScale, Vector3.one, dt * 9f);
            sayacKok.localScale = Vector3.Lerp(sayacKok.localScale, Vector3.one, dt * 8f);

            // In the last 5 seconds t is 0.5 + 0.5·cos(2π·fraction of kalan). It is 1 at each
            // whole second and 0 at the half, so the bezel pulses toward red once per second, up
            // to a 60% blend.
            float t = tam <= 5 ? 0.5f + 0.5f * Mathf.Cos((kalan - Mathf.Floor(kalan)) * Mathf.PI * 2f) : 0f;
            sayacBezel.color = Color.Lerp(Color.white, new Color(1f, 0.55f, 0.50f), t * 0.6f);
        }

        /// <summary>
        /// The message goes to the live instance when one is registered. Otherwise it is only
        /// written to the Unity log with a prefix.
        /// </summary>
        public static void Bildir(string metin)
        {
            if (Ornek)
            {
                Ornek.BildirimEkle(metin);
                return;
            }
            Debug.Log("KK: " + metin);
        }

        public void Kur(OyuncuKontrol o)
        {
            // Ornek is set first, so Bildir reaches this instance even during the setup calls
            // below.
            Ornek = this;
            oyuncu = o;
            yazi = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            sayiYazi = Resources.Load<Font>("Fonts/BarlowCondensedSB");
            if (!yuvarlak)
            {
                // Both sprites have a 24-texel corner radius: the first is filled, and the second
                // is a 2.5-texel outline of the same shape that Cerceve uses.
                yuvarlak = SpriteYap(24, 0f);
            }
            if (!halka)
            {
                halka = SpriteYap(24, 2.5f);
            }
            // An EventSystem with the Input System UI module and its default actions is created
            // only if the scene has none, so the UI receives pointer and navigation input.
            if (!FindFirstObjectByType<EventSystem>())
            {
                new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule))
                    .GetComponent<InputSystemUIInputModule>().AssignDefaultActions();
            }
            // These setup calls come after the fonts and sprites above are ready, because the
            // builders use them.
            EkranKur();
            PencereKur();
            PanolariKur();
            OyunDurumu.Degisti += Isaretle;
            OyuncuKontrol.Aldi += AlimGeldi;
            yardimBitis = Time.time + 25f;
            CanliKur();
            sonOgutulen = OyunDurumu.Ogutulen;
            sonKirpinti = OyunDurumu.Kirpinti;
        }

        /// <summary>
        /// OnDestroy removes both handlers from the static events, which would otherwise keep
        /// calling into this destroyed object. Ornek is cleared only if it still points here, so a
        /// newer instance stays registered.
        /// </summary>
        void OnDestroy()
        {
            OyunDurumu.Degisti -= Isaretle;
            OyuncuKontrol.Aldi -= AlimGeldi;
            CanliKapat();
            if (Ornek == this)
            {
                Ornek = null;
            }
        }

        /// <summary>
        /// The event only sets yenile, so a state change is marked here rather than handled inside
        /// the event call.
        /// </summary>
        void Isaretle()
        {
            yenile = true;
        }

        /// <summary>
        /// b = 2r + 4, so r = 24 gives a 52-texel texture. The border c = 26 on each side covers
        /// the whole texture, leaving a zero-width centre that stretches when sliced.
        /// </summary>
        static Sprite SpriteYap(int r, float kalinlik)
        {
            int b = r * 2 + 4;
            var t = new Texture2D(b, b, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, name = "KK_Kose" };
            var p = new Color32[b * b];
            float m = (b - 1) / 2f, k = m - 1;
            for (int y = 0; y < b; y++)
            {
                for (int x = 0; x < b; x++)
                {
                    // dx and dy measure how far a texel lies beyond the inner square of half-size
                    // k − r. d is then its distance outside the rounded corner's radius, and alpha
                    // fades over one texel around d = 0.
                    float dx = Mathf.Max(Mathf.Abs(x - m) - (k - r), 0), dy = Mathf.Max(Mathf.Abs(y - m) - (k - r), 0);
                    float d = Mathf.Sqrt(dx * dx + dy * dy) - r;
                    float a = Mathf.Clamp01(0.5f - d);
                    if (kalinlik > 0f)
                    {
                        // With a thickness, texels more than kalinlik inside the edge are cleared,
                        // leaving an outline.
                        a *= Mathf.Clamp01(d + kalinlik + 0.5f);
                    }
                    p[y * b + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }
            t.SetPixels32(p);
            t.Apply();
            float c = r + 2;
            return Sprite.Create(t, new Rect(0, 0, b, b), ORTA, 100f, 0, SpriteMeshType.FullRect, new Vector4(c, c, c, c));
        }

        static RectTransform Dikdortgen(Transform ebeveyn, string ad, Vector2 capa, Vector2 pivot, Vector2 konum, Vector2 boyut)
        {
            // Layer 5 is Unity's built-in UI layer.
            var rt = (RectTransform)new GameObject(ad, typeof(RectTransform)) { layer = 5 }.transform;
            // Passing false to SetParent keeps the local values set below exactly as given.
            rt.SetParent(ebeveyn, false);
            // Equal anchors make a point anchor, so sizeDelta is the actual size and
            // anchoredPosition is the offset from that point.
            rt.anchorMin = rt.anchorMax = capa;
            rt.pivot = pivot;
            rt.anchoredPosition = konum;
            rt.sizeDelta = boyut;
            return rt;
        }

        /// <summary>
        /// Stretches the rect over its parent, inset by pay on every side.
        /// </summary>
        static void Doldur(RectTransform rt, float pay = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = ORTA;
            rt.offsetMin = new Vector2(pay, pay);
            rt.offsetMax = new Vector2(-pay, -pay);
        }

        static Image Resim(Transform e, string ad, Vector2 capa, Vector2 pivot, Vector2 konum, Vector2 boyut, Color renk)
        {
            var img = Dikdortgen(e, ad, capa, pivot, konum, boyut).gameObject.AddComponent<Image>();
            img.color = renk;
            // Raycast targeting is turned off so decorative images never block clicks.
            img.raycastTarget = false;
            return img;
        }

        static Image Panel(Transform e, string ad, Vector2 capa, Vector2 pivot, Vector2 konum, Vector2 boyut, Color renk, float kose = 12f, bool cerceve = false)
        {
            var p = Resim(e, ad, capa, pivot, konum, boyut, renk);
            p.sprite = yuvarlak;
            p.type = Image.Type.Sliced;
            // The corner radius follows kose: 12 gives a multiplier of 2, and 36 gives 0.667,
            // drawing corners 1.5 times larger than the default. Max(kose, 1) keeps the divisor at
            // least 1.
            p.pixelsPerUnitMultiplier = 24f / Mathf.Max(kose, 1f);
            if (cerceve)
            {
                Cerceve(p, KENAR, kose);
            }
            return p;
        }

        /// <summary>
        /// Stretches the ring sprite over the image's whole rect, using the same corner rule as
        /// Panel so the outline follows the rounded edge. It returns the outline Image so callers
        /// such as the plate can recolour it later.
        /// </summary>
        static Image Cerceve(Image ust, Color renk, float kose)
        {
            var c = Resim(ust.transform, "Cerceve", ORTA, ORTA, Vector2.zero, Vector2.zero, renk);
            Doldur(c.rectTransform);
            c.sprite = halka;
            c.type = Image.Type.Sliced;
            c.pixelsPerUnitMultiplier = 24f / Mathf.Max(kose, 1f);
            return c;
        }
    }
}
