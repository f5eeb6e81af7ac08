/*
 * Checks two groups of rules in process. KKJson.Parse turns text into dictionaries, lists, long,
 * double, string, bool or null, and the Str, Bool, Num, Obj and Arr helpers each read one key with
 * a fallback and never throw. KKAyar.AksiyonBul maps an event's type or gift name to an action
 * string through a settings tree. KKAyar.Birlestir deep-merges server settings over defaults into
 * a new tree. A separate class starts the engine and the sound system to check that switched-off
 * sound groups stay silent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObneRex;
using UnityEngine;
using Xunit;

namespace Ogutucu.Tests
{
    /// <summary>The live-stream client's pure rules, in process: KKJson (the socket's messages) and KKAyar (the settings).</summary>
    public class KKTestleri
    {
        /// <summary>
        /// Casts the parse result to an object; a top-level array or scalar would throw
        /// InvalidCastException here.
        /// </summary>
        static Dictionary<string, object> N(string json) => (Dictionary<string, object>)KKJson.Parse(json);

        [Fact]
        public void Parse_nesne_dizi_sayi_kacisli_yazi_ve_sabitleri_okur()
        {
            // A leading BOM and whitespace, tabs and newlines between tokens are all accepted.
            var o = N("\uFEFF { \"a\" : [0, -2.5, 1E3, 6900000000000000012, 12345678901234567890],\n\t\"s\":\"x\\\"\\\\\\/\\b\\f\\n\\r\\t\\u00e7\\u0130\\ud83d\\ude00\","
                + "\"t\":true,\"f\":false,\"n\":null,\"o\":{\"i\":{}},\"bos\":[] } ");
            // Whole numbers become long, and numbers with a fraction or exponent become double, so
            // 1E3 is 1000.0. 12345678901234567890 exceeds long.MaxValue (9223372036854775807) and
            // falls back to double, while the 19-digit 6900000000000000012 still fits in a long.
            Assert.Equal(new List<object> { 0L, -2.5, 1000.0, 6900000000000000012L, 12345678901234567890.0 }, o["a"]);
            Assert.Equal("x\"\\/\b\f\n\r\tçİ😀", o["s"]);
            Assert.Equal((true, false), (o["t"], o["f"]));
            // A null value keeps its key, unlike a missing key.
            Assert.True(o.ContainsKey("n") && o["n"] == null);
            Assert.Empty((Dictionary<string, object>)((Dictionary<string, object>)o["o"])["i"]);
            Assert.Empty((List<object>)o["bos"]);
            // A 19-digit viewer id reads back exactly (joins are deduplicated on it).
            Assert.Equal("6900000000000000012", KKJson.Str(N("{\"id\":6900000000000000012}"), "id", ""));
            Assert.Equal("a", KKJson.Parse(" \"a\" "));
            Assert.Null(KKJson.Parse("null"));
        }

        [Fact]
        public void Parse_bozuk_girdide_ve_sondaki_fazlalikta_atar()
        {
            string[] bozuk = { "", " ", "{", "}", "[1,]", "{\"a\":1,}", "{a:1}", "{\"a\" 1}", "[1 2]", "\"abc", "\"a\\x\"",
                "\"\\u12G4\"", "\"\\u12\"", "\"a\nb\"", "01", "1.", "-", "1e", ".5", "+1", "tru", "nul", "True", "'a'",
                "{} x", "[1]]", "truee", "1 2", "{\"a\":1}}" };
            foreach (var s in bozuk)
            {
                var e = Record.Exception(() => KKJson.Parse(s));
                // The message names the input and the thrown type, or atmadı when nothing was
                // thrown, so a single failing case is easy to spot.
                Assert.True(e is FormatException, "'" + s + "': " + (e?.GetType().Name ?? "atmadı"));
            }
        }

        [Fact]
        public void Str_Bool_Num_varsayilan_Obj_Arr_null_verir_hic_atmaz()
        {
            var o = N("{\"s\":\"yazi\",\"bos\":\"\",\"n\":7,\"d\":2.5,\"b\":true,\"bs\":\"true\",\"z\":null,\"o\":{\"k\":1},\"a\":[1]}");
            Assert.Equal("yazi", KKJson.Str(o, "s", "v"));
            // Str turns numbers into text: 7 gives "7" and 2.5 gives "2.5". An empty string, null,
            // object, array, missing key or null key all give the fallback.
            Assert.Equal(("7", "2.5"), (KKJson.Str(o, "n", "v"), KKJson.Str(o, "d", "v")));
            foreach (var k in new[] { "bos", "z", "o", "a", "yok", null }) Assert.Equal("v", KKJson.Str(o, k, "v"));
            Assert.Equal("v", KKJson.Str(null, "s", "v"));

            Assert.True(KKJson.Bool(o, "b"));
            // Only a real JSON true counts; the string "true" and the number 7 both give false.
            foreach (var k in new[] { "bs", "n", "z", "yok", null }) Assert.False(KKJson.Bool(o, k));
            Assert.False(KKJson.Bool(null, "b"));

            Assert.Equal((7.0, 2.5), (KKJson.Num(o, "n", -1), KKJson.Num(o, "d", -1)));
            // Num reads only numbers, giving a long as 7.0. Strings, booleans, nulls and objects
            // give the fallback.
            foreach (var k in new[] { "s", "b", "z", "o", "yok", null }) Assert.Equal(-1.0, KKJson.Num(o, k, -1));
            Assert.Equal(-1.0, KKJson.Num(null, "n", -1));

            Assert.Equal(1L, KKJson.Obj(o, "o")["k"]);
            Assert.Equal(new List<object> { 1L }, KKJson.Arr(o, "a"));
            // Obj and Arr return null for any other type, since they take no fallback argument.
            foreach (var k in new[] { "a", "s", "z", "yok", null }) Assert.Null(KKJson.Obj(o, k));
            foreach (var k in new[] { "o", "s", "z", "yok", null }) Assert.Null(KKJson.Arr(o, k));
            Assert.Null(KKJson.Obj(null, "o"));
            Assert.Null(KKJson.Arr(null, "a"));
        }

        [Fact]
        public void AksiyonBul_tur_yazisi_ve_hediye_adi_eslemi_yoksa_bos()
        {
            var ayar = N("{\"chat\":\"Katil\",\"member\":\"\",\"like\":5,\"share\":{\"x\":\"Kosu\"},"
                + "\"gift\":{\"Rose\":\"Ekle1\",\"Heart Me\":\"Kosu\",\"GG\":7}}");
            // Builds an event with only a type and a gift name, which is all AksiyonBul is given
            // here.
            string Bul(string tur, string hediye = "") => KKAyar.AksiyonBul(ayar, new KKOlay { Tur = tur, HediyeAd = hediye });
            Assert.Equal("Katil", Bul("chat"));
            Assert.Equal("Ekle1", Bul("gift", "Rose"));
            Assert.Equal("Kosu", Bul("gift", "heart_me"));          // names match like HediyeEslem.Sade
            Assert.Equal("Kosu", Bul("gift", "HEART-ME"));
            // The result is empty in each of these cases: a gift that isn't listed, or one mapped
            // to a non-string (GG to 7). It is also empty when the type maps to a number (like),
            // to an object with no entry for the empty name (share), or to an empty string
            // (member). A type with no entry at all (follow) or a null type gives empty too.
            foreach (var (tur, hediye) in new[] { ("gift", "Lion"), ("gift", "GG"), ("gift", ""), ("gift", null), ("like", ""),
                         ("share", ""), ("member", ""), ("follow", ""), (null, "") })
                Assert.Equal("", Bul(tur, hediye));
            // A string for gifts is the action of every gift.
            Assert.Equal("Ekle2", KKAyar.AksiyonBul(N("{\"gift\":\"Ekle2\"}"), new KKOlay { Tur = "gift", HediyeAd = "Lion" }));
            Assert.Equal("", KKAyar.AksiyonBul(null, new KKOlay { Tur = "chat" }));
            Assert.Equal("", KKAyar.AksiyonBul(ayar, null));
        }

        [Fact]
        public void Birlestir_sunucuyu_ic_ice_ustune_yazar_argumanlari_degistirmez()
        {
            // V stands for the defaults and S for the server's settings. Both nest objects at
            // several depths, so the merge is checked below the top level.
            const string V = "{\"chat\":\"Katil\",\"gift\":{\"Rose\":\"Ekle1\",\"GG\":\"DronSil\"},\"like\":{\"adet\":{\"10\":\"Kosu\"}},\"x\":1,\"o\":{\"p\":{\"q\":1}}}";
            const string S = "{\"gift\":{\"GG\":\"Buz\",\"Cap\":\"Kosu\"},\"like\":{\"adet\":{\"50\":\"Canta\"}},\"x\":{\"y\":2,\"w\":{\"z\":1}},\"yeni\":\"a\"}";
            var v = N(V); var s = N(S);
            var r = KKAyar.Birlestir(v, s);
            Assert.Equal("Katil", r["chat"]);                                   // a key the server omits keeps its default
            var g = (Dictionary<string, object>)r["gift"];
            // Three gifts result: Rose kept from the defaults, GG overwritten by the server, and
            // Cap added.
            Assert.Equal(("Ekle1", "Buz", "Kosu", 3), (g["Rose"], g["GG"], g["Cap"], g.Count));
            var adet = (Dictionary<string, object>)((Dictionary<string, object>)r["like"])["adet"];
            // Nested objects also merge key by key, so adet keeps 10 and gains 50.
            Assert.Equal(("Kosu", "Canta"), (adet["10"], adet["50"]));
            Assert.Equal(2L, ((Dictionary<string, object>)r["x"])["y"]);        // the server's value wins over a non-object
            Assert.Equal("a", r["yeni"]);

            // The result shares no object with either argument, and both stay as they were.
            Dictionary<string, object> D(object o, string k) => (Dictionary<string, object>)((Dictionary<string, object>)o)[k];
            // Changes are made at every nested level of the result. Afterwards v and s must still
            // equal fresh parses of their text, which shows that the merge copied rather than
            // shared objects.
            g["Rose"] = "X"; adet["10"] = "X"; D(r, "x")["y"] = 0L; D(D(r, "x"), "w")["z"] = 0L; D(D(r, "o"), "p")["q"] = 0L;
            Assert.Equal(Duz(N(V)), Duz(v));
            Assert.Equal(Duz(N(S)), Duz(s));

            // A null side counts as empty, so the other side is copied as it is, and two nulls
            // give an empty tree.
            Assert.Equal(Duz(N(V)), Duz(KKAyar.Birlestir(v, null)));
            Assert.Equal(Duz(N(S)), Duz(KKAyar.Birlestir(null, s)));
            Assert.Empty(KKAyar.Birlestir(null, null));
        }

        /// <summary>A dictionary tree as sorted text, to compare two trees.</summary>
        static string Duz(object o) => o is Dictionary<string, object> d
            ? "{" + string.Join(",", d.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + ":" + Duz(kv.Value))) + "}"
            : o is List<object> l ? "[" + string.Join(",", l.Select(Duz)) + "]" : o?.ToString() ?? "null";
    }

    /// <summary>Sound groups switched off (the SES tab's settings) silence their clips in Ses.Cal, in process.</summary>
    [Collection("Durum")]
    public class SesGrubuTestleri
    {
        [Fact]
        public void Kapatilan_ses_grubunun_klipleri_calmaz()
        {
            // The engine, the sound instance and the saved sound settings are set up in this order
            // before any clip plays. This class is in the Durum xUnit collection, so it never runs
            // in parallel with other tests in that collection.
            Oyun.MotorBaslat();
            Ses.Kur();
            SesAyar.Yukle();
            var kaynaklar = Ses.Ornek.GetComponentsInChildren<AudioSource>();
            // Stopping every source first means Calan reports only the clips started within this
            // test.
            foreach (var k in kaynaklar) k.Stop();
            // Names are sorted so the expected arrays don't depend on which source a clip landed
            // on.
            string[] Calan() => kaynaklar.Where(k => k.isPlaying).Select(k => k.clip.name).OrderBy(x => x).ToArray();
            try
            {
                OyunAyar.Ata("sesHediye", 0, false);                  // "Hediye etkileri": yagmur, hortum, hediye, kilit, afis
                Ses.Cal("hediye"); Ses.Cal("yagmur");
                Assert.Empty(Calan());
                Ses.Cal("alet");                                       // another group still plays
                // Turning off one group leaves the others alone, so alet still plays.
                Assert.Equal(new[] { "alet" }, Calan());
                OyunAyar.Ata("sesHediye", 1, false);
                Ses.Cal("hediye");
                // With the group back on, hediye plays beside alet, which was never stopped.
                Assert.Equal(new[] { "alet", "hediye" }, Calan());
            }
            finally
            {
                // Restores the group and removes the sound instance even when an assertion fails,
                // so later tests start from the default state. One 1/60 s frame is stepped after
                // Destroy, which in Unity takes effect at the end of a frame.
                OyunAyar.Ata("sesHediye", 1, false);
                UnityEngine.Object.Destroy(Ses.Ornek.gameObject);
                Motor.Kare(1f / 60f);
            }
        }
    }
}
