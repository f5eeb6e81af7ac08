using UnityEngine;

namespace Ogutucu
{
    /// <summary>
    /// Çizimdeki Unity-parça düğümlerinin kabı.
    /// </summary>
    public class Yigin_ParcaKabi : ScriptableObject { }
}
