/*
 * Scrolls the direct children of this object sideways forever, as a looping strip. Awake collects
 * the children and computes, once, a left and right limit and the jump distance between them. Each
 * frame Update shifts every child, and one that passes the far limit is moved back by the jump
 * distance to the other end.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParallaxMover : MonoBehaviour
{
	/// <summary>
	/// Only the trailing edge of the strip is shortened by this amount: the right limit when moving
	/// right, the left limit when moving left.
	/// </summary>
	public float overlap = 5f;

	public bool right;

	/// <summary>
	/// Only its magnitude is used; the direction comes from right alone, so a negative speed does
	/// not reverse the scroll.
	/// </summary>
	public float speed;

	private List<Transform> childs;

	private Vector3 right_limit;

	private Vector3 left_limit;

	private float jump_size;

	private void Awake()
	{
		childs = new List<Transform>();
		GetComponentsInChildren<Transform>(childs);
		for (int i = 0; i < childs.Count; i++)
		{
			// Drops this object itself and any deeper descendants, keeping only direct children;
			// i-- stops RemoveAt from making the loop skip the next entry.
			if (childs[i] == base.transform || childs[i].parent != base.transform)
			{
				childs.RemoveAt(i);
				i--;
			}
		}
		// The limits are computed only here, so changing right or overlap after Awake does not
		// move them.
		getLimits();
	}

	private void Update()
	{
		if (right)
		{
			Vector3 translation = Vector3.right * Mathf.Abs(speed) * Time.deltaTime;
			for (int i = 0; i < childs.Count; i++)
			{
				childs[i].localPosition += translation;
				if (childs[i].localPosition.x > right_limit.x)
				{
					// Example: with children at x 0, 10 and 20, sprite extents 5, overlap 5 and
					// right set, the limits are 20 and -5 and the jump is 25, so a child reaching
					// 20.1 reappears at -4.9.
					childs[i].localPosition += Vector3.left * jump_size;
				}
			}
		}
		else
		{
			Vector3 translation = Vector3.left * Mathf.Abs(speed) * Time.deltaTime;
			for (int j = 0; j < childs.Count; j++)
			{
				childs[j].localPosition += translation;
				if (childs[j].localPosition.x < left_limit.x)
				{
					childs[j].localPosition += Vector3.right * jump_size;
				}
			}
		}
	}

	/// <summary>
	/// Needs at least one direct child, and a SpriteRenderer on the rightmost and leftmost ones; an
	/// empty list throws at childs[0].
	/// </summary>
	private void getLimits()
	{
		Transform transform = childs[0];
		Transform transform2 = childs[0];
		for (int i = 0; i < childs.Count; i++)
		{
			if (childs[i].localPosition.x > transform.localPosition.x)
			{
				transform = childs[i];
			}
			if (childs[i].localPosition.x < transform2.localPosition.x)
			{
				transform2 = childs[i];
			}
		}
		right_limit = transform.transform.localPosition + Vector3.right * (transform.GetComponent<SpriteRenderer>().localBounds.extents.x - (right ? overlap : 0f));
		left_limit = transform2.transform.localPosition - Vector3.right * (transform2.GetComponent<SpriteRenderer>().localBounds.extents.x + (right ? 0f : overlap));
		jump_size = Mathf.Abs(right_limit.x - left_limit.x);
	}
}
