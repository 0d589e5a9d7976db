/*
 * Resizes the character body from an animation event's floatParameter. A value of zero or less
 * restores DefaultBodySize; a positive value keeps the current width and sets it as the height.
 */
using DV.Events;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class BodySizeListener : MonoBehaviour
{
	public AnimationGameEvent ChangeBodyHeightEvent;

	public CharacterActor characterActor;

	private void Start()
	{
		((GameEvent<AnimationEvent>)ChangeBodyHeightEvent).AddListener(this, onChangeBodyHeightEvent);
	}

	public bool onChangeBodyHeightEvent(Context ctx, AnimationEvent e)
	{
		float floatParameter = e.floatParameter;
		if (floatParameter <= 0f)
		{
			characterActor.SetBodySize(characterActor.DefaultBodySize);
		}
		else
		{
			characterActor.SetBodySize(new Vector2(characterActor.BodySize.x, floatParameter));
		}
		return false;
	}
}
