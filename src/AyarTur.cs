namespace Ogutucu
{
    /// <summary>Bir ayarın türü: değerin nasıl gösterilip değiştirileceği.</summary>
    public enum AyarTur { Para, Tam, Saniye, Yuzde, Ondalik, Secim, AcikKapali }
}

// OyunArayuz.3 ve .5 bu ad alanını içe aktarır; içinden bir şey kullanılmaz.
namespace Ogutucu.Cizim { }
