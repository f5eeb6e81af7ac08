using System.Collections.Generic;

namespace ObneRex
{
    /// <summary>
    /// Ayarlar: olay türü → aksiyon. Örnek:
    ///   { "chat": "Katil", "member": "", "gift": { "Rose": "Ekle1", "Doughnut": "DronEkle" } }
    /// Yazı değeri o türün her olayının aksiyonudur; hediyelerde nesne, hediye adını (giftName)
    /// aksiyona eşler.
    /// </summary>
    public static class KKAyar
    {
        /// <summary>Sunucunun değerleri varsayılanların üstüne; iç içe nesneler birleşir. Argümanlar değişmez.</summary>
        public static Dictionary<string, object> Birlestir(Dictionary<string, object> varsayilan, Dictionary<string, object> sunucu)
        {
            var s = Kopya(varsayilan);
            if (sunucu == null) return s;
            foreach (var kv in sunucu)
                s[kv.Key] = s.TryGetValue(kv.Key, out var eski) && eski is Dictionary<string, object> a && kv.Value is Dictionary<string, object> b
                    ? Birlestir(a, b)
                    : kv.Value is Dictionary<string, object> d ? Kopya(d) : kv.Value;
            return s;
        }

        private static Dictionary<string, object> Kopya(Dictionary<string, object> d)
        {
            var s = new Dictionary<string, object>();
            if (d == null) return s;
            foreach (var kv in d) s[kv.Key] = kv.Value is Dictionary<string, object> i ? Kopya(i) : kv.Value;
            return s;
        }

        /// <summary>Olayın aksiyonu; eşleşme yoksa "". Hiç atmaz.</summary>
        public static string AksiyonBul(Dictionary<string, object> ayar, KKOlay o)
        {
            if (ayar == null || o == null || o.Tur == null || !ayar.TryGetValue(o.Tur, out var v)) return "";
            if (v is string s) return s;
            // Gift names match like HediyeEslem: case, spaces, '_' and '-' don't matter.
            if (o.Tur == "gift" && v is Dictionary<string, object> hediye && !string.IsNullOrEmpty(o.HediyeAd))
            {
                string ad = Sade(o.HediyeAd);
                foreach (var kv in hediye) if (Sade(kv.Key) == ad) return kv.Value as string ?? "";
            }
            return "";
        }

        private static string Sade(string s) => (s ?? "").ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace("-", "");
    }
}
