/*
 * Keeps a CanvasScaler matching width on screens narrower than the target aspect and height
 * otherwise. It rechecks every frame but only recomputes when the resolution or display changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerController : MonoBehaviour
{
    public CanvasScaler canvasScaler;

    public float targetRatioW = 16;
    public float targetRatioH = 9;

    int ScreenSizeX;
    int ScreenSizeY;

    string CurrentDisplay;

    void OnValidate()
    {
        canvasScaler = GetComponent<CanvasScaler>();
    }

    void OnEnable()
    {
        RescaleCamera(true);
    }

    private void RescaleCamera(bool force)
    {
        // The cached size and display name skip work on unchanged frames. force bypasses the cache
        // on enable.
        if (canvasScaler == null || (!force && Screen.width == ScreenSizeX && Screen.height == ScreenSizeY && Screen.mainWindowDisplayInfo.name == CurrentDisplay)) return;

        float targetaspect = (float)targetRatioW / (float)targetRatioH;

        // Example with the 16:9 target: 1024×768 gives 1.333 / 1.778 = 0.75 < 1, so width is
        // matched (0). A 21:9 screen gives about 1.31, so height is matched (1).
        if ((float)Screen.width / (float)Screen.height / targetaspect < 1f)
        {
            canvasScaler.matchWidthOrHeight = 0f;
        }
        else
        {
            canvasScaler.matchWidthOrHeight = 1f;
        }

        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
        CurrentDisplay = Screen.mainWindowDisplayInfo.name;
    }

    void Update()
    {
        RescaleCamera(false);
    }
}
