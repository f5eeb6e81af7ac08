namespace Ogutucu
{
    /// <summary>Bir ayarın türü: değerin nasıl gösterilip değiştirileceği.</summary>
    public enum AyarTur { Para, Tam, Saniye, Yuzde, Ondalik, Secim, AcikKapali }
}
