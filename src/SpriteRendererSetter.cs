using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple class that allows alternating between a list of sprites
/// </summary>
public class SpriteRendererSetter : MonoBehaviour
{
	public List<Sprite> sprites;

	/// <summary>
	/// Sets the sprite at index i; an index outside the list throws.
	/// </summary>
	public void setSprite(int i)
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

		if (spriteRenderer != null)
			spriteRenderer.sprite = sprites[i];
	}
}
