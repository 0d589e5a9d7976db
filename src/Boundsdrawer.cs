/*
 * Runs in edit and play mode to show the bounds of a sibling SpriteShapeRenderer. On enable it
 * logs the min, max and extents, and in the scene view it draws the four edges of that box as
 * gizmos.
 */
using UnityEngine;
using UnityEngine.U2D;

[ExecuteAlways]
public class BoundsDrawer : MonoBehaviour
{
	protected void OnEnable()
	{
		SpriteShapeRenderer component = GetComponent<SpriteShapeRenderer>();
		if (!(component == null))
		{
			Bounds bounds = component.GetBounds()[0];
			bounds.SetMinMax(base.transform.localToWorldMatrix * bounds.min, base.transform.localToWorldMatrix * bounds.max);
			Debug.Log("Min: " + bounds.min);
			Debug.Log("Max: " + bounds.max);
			Debug.Log("EX: " + bounds.extents);
		}
	}

	protected void OnDrawGizmos()
	{
		if (!base.enabled)
		{
			return;
		}
		SpriteShapeRenderer component = GetComponent<SpriteShapeRenderer>();
		if (!(component == null))
		{
			// Refreshing the shape and resetting the bounds first lets the gizmo follow shape
			// edits made in the editor.
			component.GetComponent<SpriteShapeController>().RefreshSpriteShape();
			((Renderer)component).ResetBounds();
			Bounds bounds = component.GetBounds()[0];
			bounds.SetMinMax(base.transform.localToWorldMatrix * bounds.min, base.transform.localToWorldMatrix * bounds.max);
			// These four lines join the min and max corners into a rectangle in the XY plane,
			// dropping z through Vector2.
			Gizmos.DrawLine(bounds.min, new Vector2(bounds.min.x, bounds.max.y));
			Gizmos.DrawLine(bounds.min, new Vector2(bounds.max.x, bounds.min.y));
			Gizmos.DrawLine(bounds.max, new Vector2(bounds.min.x, bounds.max.y));
			Gizmos.DrawLine(bounds.max, new Vector2(bounds.max.x, bounds.min.y));
		}
	}
}
