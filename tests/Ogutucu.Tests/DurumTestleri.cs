/*
 * These tests check the static game state OyunDurumu in process. They cover loading from the pit
 * into a capped bag, emptying the bag into the hopper and grinding it into scrap, buying skills,
 * the countdown that ends a round, and the grinder model's moving parts. Time moves only through
 * Motor.Kare, so results depend on the frames stepped and not on wall-clock time. The shared
 * "Durum" collection keeps xUnit from running these tests alongside YiginTestleri, which resets
 * the same static state.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Ogutucu.Tests
{
    /// <summary>OyunDurumu's rules (load, grinder, upgrades, the round's end), in process.</summary>
    [Collection("Durum")]
    public class DurumTestleri
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with the engine running
        /// and the state reset by Sifirla.
        /// </summary>
        public DurumTestleri()
        {
            Oyun.MotorBaslat();
            OyunDurumu.Sifirla();
        }

        /// <summary>
        /// The frame count is rounded up, so at least sn seconds pass even when sn is not a
        /// multiple of dt.
        /// </summary>
        static void Kare(float sn, float dt = 0.1f) { for (int i = 0; i < Mathf.CeilToInt(sn / dt); i++) Motor.Kare(dt); }

        [Fact]
        public void ToplaBosYerVeKalanlaSinirliKalandanYukeAlir()
        {
            long kalan = OyunDurumu.Kalan;
            Assert.Equal(1000, OyunDurumu.Topla(1000, 2));
            // A single Topla moves the same amount into the load, its value, layer 2's share and
            // out of Kalan.
            Assert.Equal((1000, 1000L, 1000L, kalan - 1000), (OyunDurumu.Yuk, OyunDurumu.YukDeger, OyunDurumu.YukKatman[2], OyunDurumu.Kalan));
            OyunDurumu.Topla(500, 9);                                     // the layer is clamped
            Assert.Equal(500L, OyunDurumu.YukKatman[4]);
            // bos is the free room in the bag, so a request of bos + 12345 must return exactly
            // bos.
            int bos = OyunDurumu.Kapasite - OyunDurumu.Yuk;
            Assert.Equal(bos, OyunDurumu.Topla(bos + 12345, 0));          // capped by the free capacity
            Assert.Equal(0, OyunDurumu.Topla(1, 0));                      // full
            // After the bag is filled, Kalan has fallen by exactly Kapasite, so every unit taken
            // came out of the pit.
            Assert.Equal(kalan - OyunDurumu.Kapasite, OyunDurumu.Kalan);

            // Bosalt makes room in the bag first, so the next cap comes only from the 300 left in
            // the pit.
            OyunDurumu.Bosalt();
            OyunDurumu.YigindanSil(OyunDurumu.Kalan - 300);
            Assert.Equal(300, OyunDurumu.Topla(1000, 0));                 // capped by what is left
            Assert.Equal(0L, OyunDurumu.Kalan);
            Assert.Equal(0, OyunDurumu.Topla(1000, 0));
        }

        [Fact]
        public void BosaltHazneyeIsleKirpintiyaCevirir()
        {
            OyunDurumu.Topla(3000, 1);
            OyunDurumu.Topla(1000, 3);
            Assert.Equal(4000, OyunDurumu.Bosalt());
            Assert.Equal((0, 0L, 0L, 4000f), (OyunDurumu.Yuk, OyunDurumu.YukDeger, OyunDurumu.YukKatman[1], OyunDurumu.HazneDeste));
            Assert.Equal(0, OyunDurumu.Bosalt());                         // nothing to empty

            // Locked, the grinder waits; then it grinds all of it, layer by layer, Verim of it as scrap.
            OyunDurumu.KilitBitis = Time.time + 1f;
            // Time.time has not reached KilitBitis yet, so this step must grind nothing.
            OyunDurumu.Isle(0.1f);
            Assert.Equal(0L, OyunDurumu.Ogutulen);
            Kare(1.1f);
            // The 2000-step limit makes a grinder that never stops fail the next assertion instead
            // of hanging the test.
            for (int i = 0; i < 2000 && OyunDurumu.Isliyor; i++) OyunDurumu.Isle(0.05f);
            Assert.False(OyunDurumu.Isliyor);
            Assert.Equal(4000L, OyunDurumu.Ogutulen);
            Assert.Equal((3000L, 1000L), (OyunDurumu.KatmanOgutulen[1], OyunDurumu.KatmanOgutulen[3]));
            // A lower bound of one below 4000 × Verim leaves room for scrap rounded down across
            // many small steps.
            Assert.InRange(OyunDurumu.Kirpinti, (long)(4000 * OyunDurumu.Verim) - 1, (long)(4000 * OyunDurumu.Verim));
        }

        [Fact]
        public void AlKilitliTamamVeYetmeyenKirpintidaReddeder()
        {
            Yetenek kurek = OyunDurumu.Y("kurek"), kova = OyunDurumu.Y("kova");
            // The scrap is one short of both prices together, so buying the shovel leaves one
            // short of the bucket.
            OyunDurumu.Kirpinti = kurek.Bedel + kova.Bedel - 1;
            Assert.False(OyunDurumu.Al(kova));                            // needs the shovel first
            // A refused purchase must leave the scrap untouched.
            Assert.Equal(kurek.Bedel + kova.Bedel - 1, OyunDurumu.Kirpinti);
            Assert.False(OyunDurumu.AletAcik(1));
            Assert.True(OyunDurumu.Al(kurek));
            Assert.Equal((1, kova.Bedel - 1), (kurek.seviye, OyunDurumu.Kirpinti));
            Assert.True(OyunDurumu.AletAcik(1));
            Assert.False(OyunDurumu.Al(kurek));                           // done (1/1)
            Assert.False(OyunDurumu.Al(kova));                            // one short
            Assert.Equal(0, kova.seviye);
            OyunDurumu.Kirpinti++;
            Assert.True(OyunDurumu.Al(kova));
            Assert.Equal((1, 0L), (kova.seviye, OyunDurumu.Kirpinti));

            // A level raises the next price.
            var avuc = OyunDurumu.Y("avuc");
            long bedel = avuc.Bedel;
            OyunDurumu.Kirpinti = bedel;
            Assert.True(OyunDurumu.Al(avuc));
            Assert.True(avuc.Bedel > bedel);
        }

        [Fact]
        public void KalanBitinceGeriSayimSonundaTurBiter()
        {
            int bitti = 0; bool? tamam = null;
            Action<bool> dinle = t => { bitti++; tamam = t; };
            OyunDurumu.TurBitti += dinle;
            try
            {
                // W is read first, so the test can check that only an ended round that was won
                // adds one to it.
                int w = OyunDurumu.W;
                // Emptying the pit starts the countdown.
                OyunDurumu.YigindanSil(OyunDurumu.Kalan);
                Assert.True(OyunDurumu.GeriSayimda);
                // A pit refilled by the settings (no YiginaEkle) is noticed by the next step: the countdown stops.
                OyunDurumu.BaslangicUygula();
                // The refill comes from BaslangicUygula, not YiginaEkle, so only this step notices
                // it and stops the countdown.
                OyunDurumu.GeriSayimAdim();
                Assert.False(OyunDurumu.GeriSayimda);
                // A gift's YiginaEkle stops it at once.
                OyunDurumu.YigindanSil(OyunDurumu.Kalan);
                OyunDurumu.YiginaEkle(1000);
                Assert.False(OyunDurumu.GeriSayimda);

                OyunDurumu.Topla((int)OyunDurumu.Kalan, 0);               // the last of it, as the player takes it
                // One second short of BitisSure, the round must not have ended yet.
                Kare(OyunDurumu.BitisSure - 1f); OyunDurumu.GeriSayimAdim();
                Assert.Equal(0, bitti);
                // The second GeriSayimAdim checks that TurBitti fires only once after the round
                // has ended.
                Kare(1.5f); OyunDurumu.GeriSayimAdim(); OyunDurumu.GeriSayimAdim();
                Assert.Equal((1, true, w + 1), (bitti, tamam, OyunDurumu.W));
                OyunDurumu.YiginaEkle(1000);                              // an ended round takes no gifts
                Assert.Equal(0L, OyunDurumu.Kalan);

                // A new round (kept scrap and skills); TuruBitir ends it lost: nothing more is taken.
                OyunDurumu.Kirpinti = 77;
                OyunDurumu.YeniTur(false);
                // YeniTur(false) refills Kalan to Baslangic and clears Ogutulen, but keeps the 77
                // scrap.
                Assert.Equal((OyunDurumu.Baslangic, 0L, 77L), (OyunDurumu.Kalan, OyunDurumu.Ogutulen, OyunDurumu.Kirpinti));
                OyunDurumu.TuruBitir();
                Assert.Equal((2, false, w + 1), (bitti, tamam, OyunDurumu.W));
                Assert.Equal(0, OyunDurumu.Topla(1000, 0));
                OyunDurumu.YeniTur(true);                                 // a loss's new round resets scrap
                Assert.Equal((0L, 1000), (OyunDurumu.Kirpinti, OyunDurumu.Topla(1000, 0)));
            }
            finally { OyunDurumu.TurBitti -= dinle; }
        }

        [Fact]
        public void OgutucuMakinesiDondurulunceMerdaneVeFenerKendiEksenindeDonerKirpintiDisaBakar()
        {
            // Set up as OyunBaslat does (turned 90°), grinding, so the rollers and the lamps turn.
            var eski = new GameObject("Ogutucu");
            try
            {
                Assert.True(OgutucuMakine.Kur(eski, 90f));
                Transform m = OgutucuMakine.Ornek.transform;
                Transform T(string ad) => m.GetComponentsInChildren<Transform>().First(t => t.name == ad);
                // The reference children give the machine's own right and up axes in world space
                // after the turn.
                Vector3 sag = (T("OY_Ref_Sag").position - m.position).normalized, ust = (T("OY_Ref_Ust").position - m.position).normalized;
                OyunDurumu.Topla(3000, 1);
                OyunDurumu.Bosalt();
                var parca = new[] { ("OY_Merdane_A", sag), ("OY_Merdane_B", sag), ("OY_Volan", sag), ("OY_Fener_0", ust), ("OY_Fener_1", ust) };
                var once = parca.Select(p => T(p.Item1).rotation).ToArray();
                Kare(0.5f, 1f / 60f);
                for (int i = 0; i < parca.Length; i++)
                {
                    // don is the turn made during the frames. A dot product with identity below
                    // 0.99 means it turned, and a fixed axis vector means it turned about that
                    // axis.
                    Quaternion don = T(parca[i].Item1).rotation * Quaternion.Inverse(once[i]);
                    Assert.True(Mathf.Abs(Quaternion.Dot(don, Quaternion.identity)) < 0.99f, parca[i].Item1 + " dönmedi");
                    Assert.True(Vector3.Distance(don * parca[i].Item2, parca[i].Item2) < 1e-3f, parca[i].Item1 + " başka eksende döndü");
                }

                // Each face of a chip is wound (clockwise, seen from outside) the way its normal points.
                var kir = (Mesh)typeof(OgutucuMakine).GetField("kirMesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(OgutucuMakine.Ornek);
                Vector3[] v = kir.vertices, n = kir.normals;
                int[] tr = kir.triangles;
                // 36 indices make 12 triangles.
                Assert.Equal(36, tr.Length);
                for (int i = 0; i < tr.Length; i += 3)
                    Assert.True(Vector3.Dot(Vector3.Cross(v[tr[i + 1]] - v[tr[i]], v[tr[i + 2]] - v[tr[i]]), n[tr[i]]) > 0f, "yüz " + i / 3);
            }
            finally { UnityEngine.Object.Destroy(eski); Motor.Kare(0.1f); }
        }
    }
}
