/*
 * Keeps a camera's viewport at a fixed aspect ratio, 16:9 by default. Whenever the screen size
 * changes, it letterboxes or pillarboxes the camera rect, and Update checks for this each frame.
 * Before this camera renders, a render-pipeline hook clears the whole screen to black, so the bars
 * outside the rect are black. The hook is subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class FixedAspectRatioCamera : MonoBehaviour
{
    public Camera _camera;

    public float targetRatioW = 16f;
    public float targetRatioH = 9f;

    public bool cullPeriodically;

    private int ScreenSizeX;
    private int ScreenSizeY;

    void RescaleCamera()
    {
        // The cached size starts at zero, so the first call always computes a rect.
        if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY) return;
        float targetaspect = targetRatioW / targetRatioH;

        // determine the game window's current aspect ratio
        float windowaspect = (float)Screen.width / (float)Screen.height;


        // current viewport height should be scaled by this amount
        float scaleheight = windowaspect / targetaspect;

        // if scaled height is less than current height, add letterbox

        if (scaleheight < 1.0f)
        {
            Rect rect = _camera.rect;

            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;

            _camera.rect = rect;
        }
        else // add pillarbox
        {
            // Example: a 21:9 window (2.333) gives scaleheight 1.3125, so the width is 0.762,
            // centred at x = 0.119.
            float scalewidth = 1.0f / scaleheight;

            Rect rect = _camera.rect;

            rect.width = scalewidth;
            rect.height = 1.0f;

            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;


            _camera.rect = rect;
        }

        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
    }


    [NaughtyAttributes.Button]
    public void ForceCull()
    {
    }

    public void ForceCullIn(float delay)
    {
    }

    void OnBeginCameraRendering(ScriptableRenderContext context, Camera cam)
    {
        if (cam != _camera || cam == null) return;
        Rect oldRect = cam.rect;
        // Widens the rect to the full screen so GL.Clear also covers the bars, then restores it
        // before the camera draws.
        Rect newRect = new Rect(0, 0, 1, 1);
        cam.rect = newRect;

        GL.Clear(true, true, Color.black);

        cam.rect = oldRect;
    }

    void Start()
    {
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
        RescaleCamera();
    }

    void Update()
    {
        RescaleCamera();
    }

    private void OnDestroy()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
    }
}
