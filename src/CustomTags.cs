/// <summary>
/// Tags a TagManager lists on a GameObject, beside the engine's single tag.
/// </summary>
public enum CustomTags
{
    /// <summary>Breaks falling platforms and train parts it hits.</summary>
    Braker,
    /// <summary>Can crush a character against the ground.</summary>
    Chrusher,
    /// <summary>Switches ProximityEnablers on when near.</summary>
    Enabler,
    /// <summary>Takes a light ray without sparks or hit sound.</summary>
    RayReciever,
    /// <summary>A virtual camera the CameraMover leaves alone.</summary>
    SkipCameraMover
}
