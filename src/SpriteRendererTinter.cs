using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Simple class that allows alternating between a list of colors
/// </summary>
public class SpriteRendererTinter : MonoBehaviour
{
	public List<Color> colors;

	/// <summary>
	/// Uses a SpriteShapeRenderer when no SpriteRenderer is found; one of the two must be present.
	/// </summary>
	public void setTint(int i)
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

		if (spriteRenderer != null)
			spriteRenderer.color = colors[i];
		else
			GetComponent<SpriteShapeRenderer>().color = colors[i];
	}
}
