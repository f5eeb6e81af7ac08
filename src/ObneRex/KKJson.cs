/*
 * Turns JSON text into plain .NET objects with a recursive-descent reader, and reads typed values
 * back out of the resulting dictionaries. Parse wraps the text in an Okuyucu whose one cursor `i`
 * is shared by all its readers. Deger looks at the next character and hands off to the object,
 * array, string, number or keyword reader, and each one leaves `i` just past what it consumed.
 * Parse then accepts only trailing whitespace. The Str/Bool/Num/Obj/Arr accessors all go through
 * Al, so a missing key, a null dictionary and a JSON null all look the same to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ObneRex
{
    /// <summary>
    /// Küçük JSON okuyucu (yalnızca .NET; soket iş parçacığında da çalışır).
    /// Nesne → Dictionary&lt;string, object&gt;, dizi → List&lt;object&gt;, tam sayı → long
    /// (sığmazsa double), diğer sayılar → double, true/false → bool, null → null.
    /// Bozuk girdide FormatException atar; Str/Bool/Num/Obj/Arr hiç atmaz.
    /// </summary>
    public static class KKJson
    {
        /// <summary>
        /// A null argument becomes the empty string, so Deger finds nothing to read and throws
        /// "beklenmeyen son".
        /// </summary>
        public static object Parse(string json)
        {
            var o = new Okuyucu(json ?? "");
            if (o.i < o.s.Length && o.s[o.i] == '\uFEFF') o.i++;   // BOM
            object v = o.Deger();
            // Trailing whitespace is allowed, but anything else fails: for "1 2" the error reports
            // the position of the "2".
            o.Bosluk();
            if (o.i < o.s.Length) throw o.Hata("metin sonunda fazlalık");
            return v;
        }

        /// <summary>Yazı; yoksa, null ya da "" ise varsayilan. Sayılar değişmez kültürle yazıya çevrilir.</summary>
        public static string Str(Dictionary<string, object> o, string k, string varsayilan)
        {
            object v = Al(o, k);
            // An empty string counts as absent and gives the default, just as a missing key or a
            // bool value does.
            if (v is string s) return s.Length > 0 ? s : varsayilan;
            if (v is long l) return l.ToString(CultureInfo.InvariantCulture);
            // The "R" format round-trips, so 0.1 is written as "0.1" and parses back to the same
            // double.
            if (v is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            return varsayilan;
        }

        /// <summary>Yalnızca JSON true için true.</summary>
        public static bool Bool(Dictionary<string, object> o, string k) => Al(o, k) is bool b && b;

        public static double Num(Dictionary<string, object> o, string k, double varsayilan)
        {
            object v = Al(o, k);
            // A long widens to double, so 5 reads as 5.0. A string such as "5" is not converted
            // and gives the default.
            return v is long l ? l : v is double d ? d : varsayilan;
        }

        /// <summary>
        /// A wrong type or a missing key gives null through the `as` cast, never an exception. Arr
        /// below works the same way.
        /// </summary>
        public static Dictionary<string, object> Obj(Dictionary<string, object> o, string k) => Al(o, k) as Dictionary<string, object>;
        public static List<object> Arr(Dictionary<string, object> o, string k) => Al(o, k) as List<object>;

        private static object Al(Dictionary<string, object> o, string k) =>
            o != null && k != null && o.TryGetValue(k, out var v) ? v : null;

        private class Okuyucu
        {
            /// <summary>
            /// `i` is the single read position that every reader below advances.
            /// </summary>
            public readonly string s; public int i;
            public Okuyucu(string s) { this.s = s; }

            /// <summary>
            /// The reported position is wherever the cursor stands when the error is built.
            /// </summary>
            public FormatException Hata(string neden) => new FormatException("JSON: " + neden + " (konum " + i + ")");

            /// <summary>
            /// Only the four JSON whitespace characters are skipped. Other Unicode spaces fall
            /// through to the caller's checks.
            /// </summary>
            public void Bosluk() { while (i < s.Length && (s[i] == ' ' || s[i] == '\t' || s[i] == '\n' || s[i] == '\r')) i++; }

            public object Deger()
            {
                Bosluk();
                if (i >= s.Length) throw Hata("beklenmeyen son");
                char c = s[i];
                if (c == '{') return Nesne();
                if (c == '[') return Dizi();
                if (c == '"') return Yazi();
                // A leading '-' or digit starts a number. Sayi rejects a bare '-' with no digit
                // after it.
                if (c == '-' || (c >= '0' && c <= '9')) return Sayi();
                if (Kelime("true")) return true;
                if (Kelime("false")) return false;
                if (Kelime("null")) return null;
                throw Hata("beklenmeyen karakter '" + c + "'");
            }

            private bool Kelime(string w)
            {
                // The comparison covers at most w.Length characters, so "truex" consumes "true"
                // and leaves "x" for the enclosing reader to reject.
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
                i += w.Length; return true;
            }

            private Dictionary<string, object> Nesne()
            {
                // Ordinal comparison makes keys case-sensitive: "Ad" and "ad" are different
                // entries.
                var d = new Dictionary<string, object>(StringComparer.Ordinal);
                i++; Bosluk();
                if (i < s.Length && s[i] == '}') { i++; return d; }
                while (true)
                {
                    Bosluk();
                    if (i >= s.Length || s[i] != '"') throw Hata("anahtar bekleniyor");
                    string k = Yazi();
                    Bosluk();
                    if (i >= s.Length || s[i] != ':') throw Hata("':' bekleniyor");
                    i++;
                    // A repeated key is assigned again, so its last value wins.
                    d[k] = Deger();
                    Bosluk();
                    // After a comma the loop needs another quoted key, so a trailing comma such as
                    // {"a":1,} throws "anahtar bekleniyor".
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') { i++; return d; }
                    throw Hata("',' ya da '}' bekleniyor");
                }
            }

            private List<object> Dizi()
            {
                var l = new List<object>();
                i++; Bosluk();
                // Only an immediate ']' yields the empty list. "[1,]" sends ']' into Deger, which
                // throws "beklenmeyen karakter".
                if (i < s.Length && s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Deger());
                    Bosluk();
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') { i++; return l; }
                    throw Hata("',' ya da ']' bekleniyor");
                }
            }

            private string Yazi()
            {
                var b = new StringBuilder();
                // Step past the opening quote. The closing quote is consumed by the return inside
                // the loop.
                i++;
                while (true)
                {
                    if (i >= s.Length) throw Hata("kapanmamış yazı");
                    char c = s[i++];
                    if (c == '"') return b.ToString();
                    // Raw characters below U+0020 must arrive escaped, so a literal newline inside
                    // a string is rejected.
                    if (c < ' ') throw Hata("yazıda denetim karakteri");
                    if (c != '\\') { b.Append(c); continue; }
                    if (i >= s.Length) throw Hata("kapanmamış yazı");
                    switch (s[i++])
                    {
                        case '"': b.Append('"'); break;
                        case '\\': b.Append('\\'); break;
                        case '/': b.Append('/'); break;
                        case 'b': b.Append('\b'); break;
                        case 'f': b.Append('\f'); break;
                        case 'n': b.Append('\n'); break;
                        case 'r': b.Append('\r'); break;
                        case 't': b.Append('\t'); break;
                        case 'u':
                            // A surrogate pair arrives as two \u escapes; appending both code units
                            // rebuilds the character.
                            if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int u))
                                throw Hata("geçersiz \\u kaçışı");
                            b.Append((char)u); i += 4; break;
                        // Stepping back one character makes the error point at the unknown escape
                        // letter itself.
                        default: i--; throw Hata("geçersiz kaçış");
                    }
                }
            }

            private object Sayi()
            {
                int bas = i;
                if (s[i] == '-') i++;
                // A leading zero takes exactly one digit, so "012" reads 0 and leaves "12" for the
                // caller, which then fails.
                if (i < s.Length && s[i] == '0') i++;
                else if (i < s.Length && s[i] >= '1' && s[i] <= '9') Rakamlar();
                else throw Hata("geçersiz sayı");
                bool tam = true;
                // A fraction needs at least one digit, so "1." throws. The exponent check below
                // does the same for "1e".
                if (i < s.Length && s[i] == '.') { tam = false; i++; if (Rakamlar() == 0) throw Hata("geçersiz sayı"); }
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                {
                    tam = false; i++;
                    if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
                    if (Rakamlar() == 0) throw Hata("geçersiz sayı");
                }
                string t = s.Substring(bas, i - bas);
                // Integers stay long so a long numeric id reads back exactly through Str.
                if (tam && long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return l;
                // Fractions, exponents and integers too large for long end up here: "1e2" gives
                // 100.0 as a double, and 9223372036854775808 becomes a double instead of a long.
                return double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            private int Rakamlar()
            {
                int bas = i;
                while (i < s.Length && s[i] >= '0' && s[i] <= '9') i++;
                // The returned count lets the callers reject an empty run of digits.
                return i - bas;
            }
        }
    }
}
