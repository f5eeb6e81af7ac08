/*
 * Builds and animates the live-stream overlay. It turns incoming live events into gift actions,
 * notification rows and floating amount texts, and registers first-time joins. It also lays out
 * the WIN counter, demo badge, tappable status strip, how-to table and timed effect pills.
 * CanliEkranKur must run before CanliGuncelle, because the per-frame update reads the objects it
 * creates. The lists ucanMiktar, bildirim, adetler and etkiler are filled when events arrive and
 * are trimmed or animated later against Time.time deadlines. The main button and MenuAc keep the
 * menu open until the ready step has been done.
 */
using System;
using System.Collections.Generic;
using ObneRex;
using UnityEngine;
using UnityEngine.UI;

namespace Ogutucu
{
    public partial class OyunArayuz : MonoBehaviour
    {
        private void OlayIsle(KKOlay o, bool test)
        {
            // Null events are ignored.
            if (o == null) return;
            // Without a person the name is empty, so later labels omit the "@name" part.
            var ad = o.Kisi != null ? o.Kisi.Ad : "";
            if (o.Tur == "gift")
            {
                // The gift is reported before the settings check, so it is recorded even when gift
                // actions are turned off.
                HediyeGordu(o.HediyeAd, o.HediyeResim);
                if (OyunAyar.B("hediyeAcik") && HediyeEylem.Ornek)
                {
                    // In test mode an event that carries its own action overrides the action
                    // mapped from the gift name.
                    string eylem = test && !string.IsNullOrEmpty(o.Aksiyon) ? o.Aksiyon : HediyeEslem.Bul(o.HediyeAd);
                    // Zero or negative counts are raised to 1, so every gift counts at least once:
                    // Adet 0 with Jeton 5 is handled as 1 × 5.
                    int adet = Mathf.Max(1, o.Adet), jeton = Mathf.Max(1, o.Jeton);
                    // The product is taken as long so large counts cannot overflow int. A null
                    // action name stops here, so nothing is applied or shown.
                    var eylemAdi = HediyeEylem.EylemAdi(eylem, (long)jeton * adet); if (eylemAdi == null) return;
                    HediyeEylem.Ornek.Uygula(eylem, adet, ad, o.Kisi != null ? o.Kisi.Avatar : null, jeton);
                    // The amount is computed from the same token total that was used for the
                    // action name.
                    long miktar = HediyeEylem.Miktar(eylem, (long)jeton * adet);
                    // In Reklam mode 0 is passed, which hides the amount label in HediyeBildir.
                    HediyeBildir(ad, o.HediyeResim, adet, eylemAdi, Reklam ? 0L : miktar);
                    if (miktar != 0 && !Reklam) MiktarUcur(ad, miktar);
                }
            }
            else if (o.Tur == "chat" && o.Aksiyon == "Katil" && o.Kisi != null)
            {
                // A join is announced only when Add reports a new entry. Users without an Id are
                // tracked by their name instead.
                if (katilan.Add(o.Kisi.Id ?? ad)) Bildir("@" + ad + " katıldı");
            }
        }
        /// <summary>
        /// Creates the live-screen widgets once under k and stores the references that
        /// CanliGuncelle later drives.
        /// </summary>
        private void CanliEkranKur(Transform k)
        {
            // WIN
            var w = Panel(k, "Win", new Vector2(0.5f, GUV_UST), new Vector2(0.5f, 1f), new Vector2(0, -150), new Vector2(150, 46), new Color(0.035f, 0.045f, 0.06f, 0.8f), 23);
            Cerceve(w, new Color(ALTIN.r, ALTIN.g, ALTIN.b, 0.45f), 23);
            // Kept so CanliGuncelle can resize the box to fit the number.
            wKutu = w.rectTransform;
            YaziF(sayiYazi, w.transform, "Ad", "WIN", 30, TextAnchor.MiddleLeft, ALTIN, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(20, 1), new Vector2(60, 40));
            // Starts empty, which forces CanliGuncelle to fill it on its first pass.
            wSayi = YaziF(sayiYazi, w.transform, "Sayi", "", 31, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(72, 1), new Vector2(160, 40));
            // Needed for the grey "/target" colour tag written by CanliGuncelle.
            wSayi.supportRichText = true;
            EtkiKur(k);
            AfisKur(k);
            // DEMO
            var dem = Panel(k, "Demo", new Vector2(0.5f, YUK_ALT), Vector2.zero, new Vector2(-374, 130), new Vector2(110, 40), new Color(0.85f, 0.25f, 0.2f, 0.9f), 20);
            YaziF(sayiYazi, dem.transform, "Y", "DEMO", 28, TextAnchor.MiddleCenter, Color.white, ORTA, ORTA, new Vector2(0, 1), new Vector2(110, 36));
            // Hidden here; CanliGuncelle toggles it from the demo state every frame.
            demoRozet = dem.gameObject; demoRozet.SetActive(false);
            // ŞERİT — dokunulabilir durum şeridi.
            serit = Panel(k, "Serit", new Vector2(0.5f, GUV_ALT), new Vector2(0.5f, 0f), new Vector2(0, 146), new Vector2(300, 40), CAM, 20, true);
            // The image must catch raycasts, otherwise the Button added next would never get
            // clicks.
            serit.raycastTarget = true;
            serit.gameObject.AddComponent<Button>().onClick.AddListener(() => { if (bag) bag.DurumSeridineDokunuldu(); });
            seritT = Yazi(serit.transform, "Y", "", 19, TextAnchor.MiddleCenter, Color.white, ORTA, ORTA, Vector2.zero, new Vector2(740, 36));
            // Stays hidden until CanliGuncelle finds text and a future seritBitis.
            serit.gameObject.SetActive(false);
            // Tablo kökü (içi TabloGoster ile doldurulur)
            tabloKok = Dikdortgen(k, "Tablo", new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(16, 70), new Vector2(10, 10));
            // Alpha 0 keeps the table invisible until TabloGoster sets tabloBitis.
            tabloGrup = tabloKok.gameObject.AddComponent<CanvasGroup>(); tabloGrup.alpha = 0;
            SayacKur(k);
        }

        public void AltinAlindi(long deger, long kirpinti)
        {
            // Banner text uses the scrap amount, while the gold value itself flies as a loss.
            Afis("ALTIN DESTE!", "+" + OyunDurumu.Sayi(kirpinti) + " kırpıntı", true);
            MiktarUcur("", -deger);
        }

        // ---- Toplanan / kaybedilen miktar ----
        private static string MiktarYazi(long m) => (m < 0 ? "-" : "+") + Kisa(Math.Abs(m));

        /// <summary>Kazanılan ya da kaybedilen miktarı sayaç üstünde uçan yazı olarak gösterir.</summary>
        private void MiktarUcur(string ad, long miktar)
        {
            // Nothing is shown without the counter text or in Reklam mode.
            if (!kalanT || Reklam) return;
            // If afisKare matches the current frame, the amount goes into the banner instead of a
            // floating text. Resetting it to -1 means only one amount is merged per marked frame.
            if (afisKare == Time.frameCount) { afisKare = -1; AfisMiktarYaz(miktar); SayacDegisim(miktar); return; }
            var renk = miktar < 0 ? EKSI_RENK : YESIL_ACIK;
            // The name prefix is cut to 16 characters, and the text is parented under the counter
            // top.
            var t = YaziF(sayiYazi, sayacUst, "Miktar", (string.IsNullOrEmpty(ad) ? "" : "@" + Kisalt(ad, 16) + "  ") + MiktarYazi(miktar), 58,
                TextAnchor.MiddleCenter, renk, new Vector2(0.5f, GUV_UST), new Vector2(0.5f, 0.5f), new Vector2(0, -405), new Vector2(1040, 70));
            Golge(t, 2.6f, 5f);
            // Starts fully transparent; MiktarGuncelle fades it in.
            t.color = new Color(renk.r, renk.g, renk.b, 0);
            ucanMiktar.Add((t, Time.time));
            // At most two floating amounts exist. A third destroys the oldest.
            if (ucanMiktar.Count > 2) { Destroy(ucanMiktar[0].t.gameObject); ucanMiktar.RemoveAt(0); }
            SayacDegisim(miktar);
        }

        /// <summary>Uçan miktarları yukarı kaydırır, süreleri dolunca siler.</summary>
        private void MiktarGuncelle()
        {
            // The shared fade factor drops to 0 during the countdown at 8 per second, which is a
            // full fade in 0.125 s of unscaled time.
            ucanHalka = Mathf.MoveTowards(ucanHalka, OyunDurumu.GeriSayimda ? 0f : 1f, Time.unscaledDeltaTime * 8f);
            // Walks backwards so RemoveAt does not skip entries.
            for (int i = ucanMiktar.Count - 1; i >= 0; i--)
            {
                var (t, bas) = ucanMiktar[i];
                float yas = Time.time - bas;
                // Lifetime is 2.8 s. Texts already destroyed elsewhere are also dropped from the
                // list.
                if (!t || yas > 2.8f) { if (t) Destroy(t.gameObject); ucanMiktar.RemoveAt(i); continue; }
                // Eskiler üstte dizilir; hepsi zamanla yavaşça yukarı kayar.
                int derin = ucanMiktar.Count - 1 - i;
                // Fades in over 0.18 s and out over the last 0.6 s. At age 2.5 s, sol = 0.3 / 0.6
                // = 0.5, so it is half visible.
                float gor = Mathf.Clamp01(yas / 0.18f), sol = Mathf.Clamp01((2.8f - yas) / 0.6f);
                var c = t.color; c.a = Mathf.Min(gor, sol) * ucanHalka; t.color = c;
                // The newest entry has depth 0. For example, the older of two texts at age 1 s
                // targets -405 + 66 + 14 = -325.
                float hedefY = -405f + 66f * derin + 14f * yas;
                float mevY = t.rectTransform.anchoredPosition.y;
                // It snaps on its first frames so it does not slide in from an unset position,
                // then eases toward the target.
                t.rectTransform.anchoredPosition = new Vector2(0, yas < 0.02f ? hedefY : Mathf.Lerp(mevY, hedefY, Time.unscaledDeltaTime * 12f));
                // Scale pops from 1.25 down to 1 over 0.25 s; at 0.1 s it is 1 + 0.25 × 0.6 =
                // 1.15.
                float olcek = 1f + 0.25f * (1f - Mathf.Clamp01(yas / 0.25f)); t.rectTransform.localScale = new Vector3(olcek, olcek, 1);
            }
        }

        /// <summary>
        /// Hediye bildirimi — sağ altta: ad, hediye resmi, adet, eylem ve varsa miktar yan yana.
        /// </summary>
        private void HediyeBildir(string ad, string resimUrl, int adet, string eylem, long miktar = 0)
        {
            float h = 52f;
            // The width set here is provisional; the real width comes from the layout cursor at
            // the end.
            var k = Panel(bildirimKok, "Bildirim", new Vector2(1, 0), new Vector2(1, 0), new Vector2(60, 0), new Vector2(300, h), CAM, 26, true);

            // x is a running cursor: each label is placed at x, then x advances by its measured
            // width plus a gap.
            float x = 16f;
            var txtAd = Yazi(k.transform, "Ad", "@" + Kisalt(ad, 16), 22, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(x, 0), new Vector2(260, 40), false, FontStyle.Bold);
            x += txtAd.preferredWidth + 10f;

            var img = Dikdortgen(Panel(k.transform, "Resim", new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(x, 0), new Vector2(40, 40), new Color(1, 1, 1, 0.10f), 20).transform,
                "Foto", ORTA, ORTA, Vector2.zero, new Vector2(40, 40)).gameObject.AddComponent<RawImage>();
            // Transparent until ResimYukle delivers a texture and turns it white.
            img.raycastTarget = false; img.color = new Color(1, 1, 1, 0);
            ResimYukle(resimUrl, img);
            // The 40 px image plus a 6 px gap.
            x += 46;

            var txtAdet = Yazi(k.transform, "Adet", "×" + Mathf.Max(1, adet), 22, TextAnchor.MiddleLeft, ALTIN, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(x, 0), new Vector2(80, 40), false, FontStyle.Bold);
            x += txtAdet.preferredWidth + 8f;

            var txtAksiyon = Yazi(k.transform, "Eylem", "→ " + eylem, 22, TextAnchor.MiddleLeft, YESIL, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(x, 0), new Vector2(300, 40), false, FontStyle.Bold);
            x += txtAksiyon.preferredWidth + 18f;

            if (miktar != 0)
            {
                // Placed 8 px back to tighten the gap left after the action label.
                var m = Yazi(k.transform, "Miktar", MiktarYazi(miktar), 22, TextAnchor.MiddleLeft,
                    miktar < 0 ? new Color(1f, 0.42f, 0.36f) : YESIL_ACIK,
                    new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(x - 8f, 0), new Vector2(200, 40), false, FontStyle.Bold);
                x += m.preferredWidth + 10f;
            }
            // The panel width becomes the final cursor position, so the row fits its content.
            k.rectTransform.sizeDelta = new Vector2(x, h);
            // Starts invisible.
            var cg = k.gameObject.AddComponent<CanvasGroup>(); cg.alpha = 0;
            // Stores the end time, 4.5 s from now, together with that duration.
            bildirim.Add((k.rectTransform, cg, Time.time + 4.5f, 4.5f));
            // CanliGuncelle clears this count text after 2.5 s, before the row itself expires.
            adetler.Add((txtAdet, Time.time + 2.5f));
            // At most five notifications are kept; the oldest is destroyed.
            if (bildirim.Count > 5) { Destroy(bildirim[0].rt.gameObject); bildirim.RemoveAt(0); }
        }
        /// <summary>
        /// Texts longer than n are cut to n characters plus an ellipsis. Null or empty gives "".
        /// </summary>
        private static string Kisalt(string s, int n) => string.IsNullOrEmpty(s) ? "" : (s.Length <= n ? s : s.Substring(0, n) + "…");
        private void ResimYukle(string url, RawImage hedef)
        {
            // Without a connection or URL the image stays transparent.
            if (!bag || string.IsNullOrEmpty(url)) return;
            // The URL is wrapped in a KKKisi so the avatar loader can fetch it. The callback
            // rechecks the target because it may have been destroyed while the load ran.
            bag.Avatar(new KKKisi { Avatar = url }, (tex) => { if (hedef && tex) { hedef.texture = tex; hedef.color = Color.white; } });
        }

        /// <summary>Tablo: ekranın sol ortasından açılır; hediye resimleri ve nasıl eşleştiği bir sayfada.</summary>
        public void TabloGoster()
        {
            // Clears earlier content so repeated calls do not stack tables.
            foreach (Transform c in tabloKok.transform) Destroy(c.gameObject);
            // Her eylem için eşleşen hediyelerden resmi bilinen ilkinin resmi kullanılır.
            var liste = new List<(string resim, string yorum)>();
            // Actions with no mapped gifts get no row.
            foreach (var yl in HediyeEslem.EYLEM)
            { var adlar = HediyeEslem.Hediyeler(yl); if (adlar.Count == 0) continue;
              // TryGetValue resets res on a miss, so res stays null when no gift image is known,
              // and ResimYukle then skips loading.
              string res = null; foreach (var hh in adlar) { if (hediyeResim.TryGetValue(Sade(hh), out res)) break; }
              // Uses the guide text when there is one, otherwise the action name lower-cased with
              // the TR culture.
              liste.Add((res, (REHBER.TryGetValue(yl, out var r) ? r : HediyeEslem.Ad(yl).ToLower(TR)))); }

            // Eight rows per column, with the column count rounded up: 11 entries give 2 columns.
            // An empty list still gives 1 column.
            int satir = 8, sutun = Mathf.Max(1, (liste.Count + satir - 1) / satir);
            // With 11 entries: w = 270 × 2 + 28 = 568 and h = 96 + 8 × 46 + 18 = 482.
            float w = 270 * sutun + 28, ySut = 46; float h = 96 + Mathf.Min(liste.Count, satir) * ySut + 18;
            var arka = Panel(tabloKok, "Arka", new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(w, h), CAM_KOYU, 18, true).transform;
            Yazi(arka, "Baslik", "NASIL OYNANIR", 24, TextAnchor.MiddleLeft, ALTIN, new Vector2(0, 1), new Vector2(0, 1), new Vector2(20, -14), new Vector2(400, 30), true, FontStyle.Bold);
            Yazi(arka, "Yorum", "Yorum: katıl", 20, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(20, -52), new Vector2(400, 28), false, FontStyle.Normal);
            for (int i = 0; i < liste.Count; i++)
            {
                // Column-major fill. Entry 9 lands in column 1, row 1, at x = 286 and y = -142.
                float x = 16 + (i / satir) * 270, y = -96 - (i % satir) * ySut;
                var img = Dikdortgen(Panel(arka, "R" + i, new Vector2(0, 1), new Vector2(0, 1), new Vector2(x, y), new Vector2(38, 38), new Color(1, 1, 1, 0.1f), 19).transform,
                    "Foto", ORTA, ORTA, Vector2.zero, new Vector2(38, 38)).gameObject.AddComponent<RawImage>();
                img.raycastTarget = false; img.color = new Color(1, 1, 1, 0);
                ResimYukle(liste[i].resim, img);
                Yazi(arka, "Y" + i, liste[i].yorum, 21, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 1), new Vector2(0, 1), new Vector2(x + 48, y - 4), new Vector2(270 - 56, 30), false, FontStyle.Bold);
            }
            // Shown for 8 s; CanliGuncelle fades tabloGrup in and out around this deadline.
            tabloKok.sizeDelta = new Vector2(w, h); tabloBitis = Time.time + 8.0f;
        }

        /// <summary>
        /// Values of a billion or more and a million or more are shortened. For example,
        /// 1,500,000,000 becomes 1.5 formatted with "0.##" plus " milyar". Smaller values go to
        /// OyunDurumu.Sayi.
        /// </summary>
        private static string Kisa(long n) => n >= 1000000000 ? (n / 1000000000.0).ToString("0.##", TR) + " milyar" :
                                              n >= 1000000 ? (n / 1000000.0).ToString("0.##", TR) + " milyon" : OyunDurumu.Sayi(n);

        // ---- Kod girişi ----
        private async void KodKaydet()
        {
            // Blank input or a missing connection does nothing.
            string kod = (kodYazi ?? "").Trim(); if (!bag || kod.Length == 0) return;
            // The interim note stays until the awaited check returns.
            KodNot("Denetleniyor…", GRI);
            var s = await bag.KodGir(kod);
            // A rejected code shows its reason, or nothing if the reason is null.
            KodNot(s.Gecerli ? "Kod kaydedildi" : (s.Neden ?? ""), s.Gecerli ? YESIL : KIRMIZIMSI);
        }

        // ---- Ana düğme / devam ----
        private void AnaDugme()
        {
            // hazir is set before MenuAc(false), because MenuAc refuses to close the menu while
            // not ready and a connection exists. The how-to table opens only when the "nasil"
            // setting is 1.
            if (!hazir && bag) { bag.YayinaHazirim(); hazir = true; anaDugmeYazi.text = "DEVAM"; MenuAc(false); if (OyunAyar.I("nasil") == 1) TabloGoster(); return; }
            MenuAc(false);
        }
        /// <summary>Test için: henüz hazır değilse ana düğmeye basar, değilse menüyü kapatır.</summary>
        public void TestHazir()
        {
            if (!hazir) AnaDugme(); else MenuAc(false);
        }
        public void MenuAc(bool ac)
        {
            if (!ac && !hazir && bag) return; // önce hazır düğmesine basılmalı
            // Opening the menu closes any open window first.
            if (ac && pencere.activeSelf) PencereAc(false);
            if (!ac) { SeciciKapat(); OnayKapat(); }
            // Opening records the frame and reopens the current tab; closing saves the settings.
            menu.SetActive(ac); if (ac) { menuAcilisKare = Time.frameCount; SekmeAc(sekme, false); } else OyunAyar.Kaydet();
            // KapanisKare records the frame in which the menu closed.
            oyuncu.PencereAcik = ac; oyuncu.Imlec(!ac); if (!ac) KapanisKare = Time.frameCount;
        }

        // ---- Canlı ekran güncellemesi ----
        private void CanliGuncelle()
        {
            MiktarGuncelle();
            MenuGuncelle();
            demoRozet.SetActive(!Reklam && bag && bag.Demo);
            // The counter top and WIN box are toggled only when their state differs from UstGizli.
            if (sayacUst.gameObject.activeSelf == UstGizli) { sayacUst.gameObject.SetActive(!UstGizli); wKutu.gameObject.SetActive(!UstGizli); }
            // The strip shows only outside Reklam mode, before seritBitis, and when it has text.
            serit.gameObject.SetActive(!Reklam && Time.time < seritBitis && seritT.text.Length > 0);
            // WIN: sayı seyrek değişir; kutuyu ancak değişince yeniden ölç (kare başına preferredWidth hesabı yok).
            int winSay = OyunDurumu.W, winHedef = OyunDurumu.WHedef;
            // Text and width are rebuilt only when the count or target changes, or the text is
            // still empty.
            if (winSay != sonW || winHedef != sonWH || wSayi.text.Length == 0)
            {
                // W 3 with target 5 gives "3" followed by a grey "/5". A target of 0 or less shows
                // the bare count.
                Ata(wSayi, winHedef > 0 ? winSay + "<color=#8D99A6>/" + winHedef + "</color>" : winSay.ToString());
                // Turns gold once the target is reached.
                wSayi.color = winHedef > 0 && winSay >= winHedef ? ALTIN : Color.white;
                // Width is 72 px for the label area, plus the text, plus 22 px of padding.
                wKutu.sizeDelta = new Vector2(72 + wSayi.preferredWidth + 22, 46);
                // No bounce while sonW is negative, and none when only the target changed.
                if (sonW >= 0 && winSay != sonW) Zipla(wKutu, 1.18f);
                sonW = winSay; sonWH = winHedef;
            }
            Sondur(wKutu);
            SayacGuncelle();
            EtkiGuncelle();
            AfisGuncelle();
            // Fades at 3 per second, so a full fade takes about 0.33 s.
            tabloGrup.alpha = Mathf.MoveTowards(tabloGrup.alpha, Time.time < tabloBitis ? 1f : 0f, Time.unscaledDeltaTime * 3f);
            for (int i = adetler.Count - 1; i >= 0; i--)
            {
                var (t, zaman) = adetler[i];
                if (!t) { adetler.RemoveAt(i); continue; }
                // Once the deadline passes, the count text is blanked but the notification row is
                // kept.
                if (Time.time >= zaman) { t.text = ""; adetler.RemoveAt(i); }
            }
        }

        // ---- Aktif etki hapları ----
        private void EtkiKur(Transform k)
        {
            // Container for the effect pills; EtkiGuncelle centers them inside it.
            etkiKok = Dikdortgen(k, "Etkiler", new Vector2(0.5f, GUV_UST), new Vector2(0.5f, 1f), new Vector2(0, -212), new Vector2(1000, HAP_H));
            // Each pill gets a delegate that reads its end time fresh on every update.
            Hap("ÖĞÜTÜCÜ KİLİTLİ", new Color(1f, 0.38f, 0.32f), () => OyunDurumu.KilitBitis);
            Hap("SÜPER VAKUM", TURUNCU, () => OyunDurumu.SuperBitis);
            Hap("KOŞU HIZI", new Color(0.36f, 0.86f, 1f), () => OyunDurumu.KosuBitis);
            Hap("DEV ÇANTA", new Color(0.8f, 0.58f, 1f), () => OyunDurumu.CantaBitis);
            Hap("BUZ", new Color(0.66f, 0.92f, 1f), () => OyunDurumu.BuzBitis);
            // Buz buğusu perdesi — tam ekran, ilk sırada.
            var kok = ekranGrup ? ekranGrup.transform : k;
            buzPerde = Dikdortgen(kok, "BuzBugusu", ORTA, ORTA, Vector2.zero, Vector2.zero).gameObject.AddComponent<RawImage>();
            // Stretched over its parent and moved to the first sibling so it draws behind the
            // other UI.
            Doldur(buzPerde.rectTransform); buzPerde.transform.SetAsFirstSibling();
            buzPerde.texture = BuzDokusu(); buzPerde.raycastTarget = false; buzPerde.color = new Color(1, 1, 1, 0);
            // Inactive until EtkiGuncelle sees the freeze effect.
            buzPerde.gameObject.SetActive(false);
        }
        private void Hap(string ad, Color renk, Func<float> bitis)
        {
            float h = HAP_H;
            var k = Panel(etkiKok, "Hap_" + ad, new Vector2(0.5f, 1), new Vector2(0.5f, 1), Vector2.zero, new Vector2(200, h), new Color(0.03f, 0.04f, 0.055f, 0.88f), 25);
            var etki = new EtkiHap { rt = k.rectTransform, bitis = bitis, renk = renk };
            etki.kenar = Cerceve(k, new Color(renk.r, renk.g, renk.b, 0.85f), 25);
            Resim(k.transform, "Elmas", new Vector2(0, 0.5f), ORTA, new Vector2(26, 2), new Vector2(11, 11), renk).rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
            var ym = YaziF(sayiYazi, k.transform, "Ad", ad, 30, TextAnchor.MiddleLeft, Color.white, new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(42, 3), new Vector2(400, 40));
            // Pill width is the rounded text width plus 66 px, which leaves room for the 42 px
            // text offset and a right margin.
            float w = Mathf.Ceil(ym.preferredWidth) + 66;
            k.rectTransform.sizeDelta = new Vector2(w, h);
            // Kalan süreyi gösteren ince çubuk.
            etki.cubukYol = Dikdortgen(k.transform, "CubukYol", new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0, 6), new Vector2(w - 40, 4));
            Panel(etki.cubukYol, "Yol", ORTA, ORTA, Vector2.zero, Vector2.zero, new Color(1, 1, 1, 0.12f), 2).rectTransform.sizeDelta = new Vector2(w - 40, 4);
            etki.cubuk = Panel(etki.cubukYol, "Cubuk", new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero, new Vector2(w - 40, 4), renk, 2);
            etki.cg = k.gameObject.AddComponent<CanvasGroup>(); etki.cg.alpha = 0;
            // Hidden and inactive until its end time lies in the future.
            k.gameObject.SetActive(false);
            etkiler.Add(etki);
        }
        private void EtkiGuncelle()
        {
            float zaman = Time.time, dt = Time.unscaledDeltaTime;
            float toplam = 0;
            foreach (var e in etkiler)
            {
                float bitis = e.bitis();
                // A pill counts as active only while its end time is ahead and the top area is not
                // hidden.
                bool etkin = bitis > zaman && !UstGizli;
                // A later end time is treated as a new run, with its full length measured from now
                // and at least 0.5 s. A pill that is already visible bounces.
                if (bitis > e.sonBitis + 0.01f) { e.toplam = Mathf.Max(0.5f, bitis - zaman); if (e.gor > 0.5f) Zipla(e.rt, 1.12f); }
                e.sonBitis = bitis;
                // Fades in at 6 per second and out at 3 per second.
                e.gor = Mathf.MoveTowards(e.gor, etkin ? 1f : 0f, dt * (etkin ? 6f : 3f));
                bool goster = e.gor > 0.001f;
                // Clearing yerlesti on reactivation places the pill directly instead of sliding it
                // in from an old spot.
                if (e.rt.gameObject.activeSelf != goster) { e.rt.gameObject.SetActive(goster); if (goster) e.yerlesti = false; }
                if (!goster) continue;
                e.cg.alpha = e.gor;
                float kalan = Mathf.Max(0, bitis - zaman);
                // With 4 s left of a 10 s run, the bar is at 40% of the track.
                float oran = Mathf.Clamp01(kalan / Mathf.Max(0.1f, e.toplam));
                float tam = e.cubukYol.sizeDelta.x;
                // The bar never gets shorter than 4 px.
                e.cubuk.rectTransform.sizeDelta = new Vector2(Mathf.Max(4f, tam * oran), 4f);
                // Son 3 saniye yanıp sönerek uyarır.
                float parlak = (kalan < 3f && etkin) ? (0.45f + 0.55f * Mathf.Abs(Mathf.Sin(zaman * 7f))) : 0.85f;
                e.kenar.color = new Color(e.renk.r, e.renk.g, e.renk.b, parlak);
                Sondur(e.rt);
                // Each pill adds its width, scaled by its smoothed visibility, plus a 14 px gap.
                toplam += e.rt.sizeDelta.x * Mathf.SmoothStep(0, 1, e.gor) + 14f;
            }
            // Haplar ortalı dizilir; yeni açılan hap yerine doğrudan konur.
            float sol = -(toplam - 14f) / 2f;
            foreach (var e in etkiler)
            {
                if (!e.rt.gameObject.activeSelf) continue;
                float wanim = e.rt.sizeDelta.x * Mathf.SmoothStep(0, 1, e.gor);
                float hedefX = sol + wanim / 2f;
                // Settled pills ease toward their slot; a fresh one is placed exactly on it.
                e.x = e.yerlesti ? Mathf.Lerp(e.x, hedefX, dt * 12) : hedefX; e.yerlesti = true;
                // A fading pill also drops by up to 8 px.
                e.rt.anchoredPosition = new Vector2(e.x, -8 * (1 - e.gor));
                sol += wanim + 14f;
            }
            // Buz buğusu: buz etkisi sürerken belirir, hafifçe nabız atar, bitince solar.
            bool buzEtkin = OyunDurumu.BuzAktif;
            // The overlay appears at 2.5 per second and fades slowly at 0.7 per second.
            buzGor = Mathf.MoveTowards(buzGor, buzEtkin ? 1f : 0f, dt * (buzEtkin ? 2.5f : 0.7f));
            if (buzPerde.gameObject.activeSelf != buzGor > 0.001f) buzPerde.gameObject.SetActive(buzGor > 0.001f);
            // Alpha pulses between 0.84 and 1.0 of the current visibility.
            if (buzGor > 0.001f) buzPerde.color = new Color(1, 1, 1, buzGor * (0.92f + 0.08f * Mathf.Sin(zaman * 1.3f)));
        }
    }
}
