/*
 * Before the first scene loads in a built player, resizes to a windowed 9:16 portrait window at
 * 90% of display height. It returns early for a launch flag or a display under 400 px tall, and
 * also when the window already has that size.
 */
using UnityEngine;

namespace Ogutucu
{
    // PENCERE BOYUTLANDIRMA:
    //   - Editörde dokunulmaz.
    //   - Boyut argümanı verildiyse dokunulmaz.
    //   - Aksi halde ekran yüksekliğinin %90'ı, 9:16 oranında pencere.
    public static class Pencere
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Kur()
        {
            if (Application.isEditor) return;
            string[] args = System.Environment.GetCommandLineArgs();
            if (System.Array.IndexOf(args, "-pencere-serbest") >= 0
             || System.Array.IndexOf(args, "-screen-height") >= 0
             || System.Array.IndexOf(args, "-screen-width") >= 0)
                return;
            int SistemGenislik = Display.main.systemWidth;
            int SistemYukseklik = Display.main.systemHeight;
            if (SistemYukseklik < 400)
                return;

            // Both sides are made even: 1080 gives a height of 972, then 972 × 9/16 = 546.75,
            // which rounds to 547 and drops to 546.
            int PencereYukseklik = Mathf.RoundToInt(SistemYukseklik * 0.9f);
            PencereYukseklik -= PencereYukseklik % 2;
            int PencereGenislik = Mathf.RoundToInt(PencereYukseklik * 9f / 16f);
            PencereGenislik -= PencereGenislik % 2;

            if (!Screen.fullScreen
                && Screen.width == PencereGenislik && Screen.height == PencereYukseklik)
                return;
            Screen.SetResolution(PencereGenislik, PencereYukseklik, FullScreenMode.Windowed);
            Debug.Log("PENCERE " + PencereGenislik + "x" + PencereYukseklik +
                      " (ekran " + SistemGenislik + "x" + SistemYukseklik + ")");
        }
    }
}
