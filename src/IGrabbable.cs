using System;
using Lightbug.CharacterControllerPro.Core;

/// <summary>
/// Something a character can hang from (a ladder, a rope, a handle); it reports being grabbed and
/// dropped.
/// </summary>
public interface IGrabbable
{
    Action<CharacterActor, IGrabbable> onGrabbed { get; set; }

    Action<CharacterActor, IGrabbable> onDropped { get; set; }
}
