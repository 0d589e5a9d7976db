// Stand-in for Lightbug Character Controller Pro's CharacterGraphics2DRotator (the asset is not
// available here): while enabled it turns the graphics object it sits on to the actor's facing, a
// half turn around the vertical axis when the actor faces left, so children (sprites, hit boxes)
// mirror with it. Nothing is drawn here.
using UnityEngine;

namespace Lightbug.CharacterControllerPro.Core
{
    public class CharacterGraphics2DRotator : MonoBehaviour
    {
        CharacterActor actor;

        void Awake() => actor = GetComponentInParent<CharacterActor>(true);

        void LateUpdate()
        {
            if (actor == null) return;
            transform.localRotation = Quaternion.Euler(0f, actor.Forward.x < 0f ? 180f : 0f, 0f);
        }
    }
}
