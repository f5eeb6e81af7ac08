/*
 * Plain public-field record for one setting; adim defaults to 1, every other field starts at its
 * type default.
 */
namespace Ogutucu
{
    public class AyarTanim
    {
        public string anahtar, sekme, bolum, ad, aciklama, birim;
        public AyarTur tur;
        public double min, max, adim = 1, varsayilan;
        public string[] secenek;
        public double deger;
    }
}
