/*
 * Lets callers rescale the toolkit's offset speed on one axis. It reads the offset and tiling
 * values, changes that one scale, and writes them all back.
 */
using UnityEngine;
using DV.SpriteToolkit;

public class SpriteToolkitController : MonoBehaviour
{
    public SpriteToolkit toolkit;

    public void SetOffsetSpeedScaleX(float scale)
    {
        var values = toolkit.getOffsetAndTiling();
        values.OffsetSpeed.x.Scale = scale;
        toolkit.setOffsetAndTilingValues(values);
    }

    public void SetOffsetSpeedScaleY(float scale)
    {
        var values = toolkit.getOffsetAndTiling();
        values.OffsetSpeed.y.Scale = scale;
        toolkit.setOffsetAndTilingValues(values);
    }
}
