using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// Simple class that allows alternating between a list of sprites
/// </summary>
public class SpriteRandomizer : MonoBehaviour
{
	public List<Sprite> sprites;
	public SpriteRenderer spriteRenderer;
	public bool randomizeOnAwake = true;
	public bool randomizeOnStart;
	public bool randomizeFlipX;
	public bool randomizeFlipY;

	private void Awake()
	{
		if (randomizeOnAwake)
			Randommize();
	}

	private void Start()
	{
		if (randomizeOnStart)
			Randommize();
	}

	[NaughtyAttributes.Button]
	/// <summary>
	/// Randomize the sprite on the list used.
	/// </summary>
	public void Randommize()
	{
		if (spriteRenderer == null)
			spriteRenderer = GetComponent<SpriteRenderer>();

		if (spriteRenderer == null)
			return;

		// Throws when the list is empty.
		spriteRenderer.sprite = sprites[Random.Range(0, sprites.Count)];
		if (randomizeFlipX)
		{
			spriteRenderer.flipX = Random.value > .5f;
		}
		if (randomizeFlipY)
		{
			spriteRenderer.flipY = Random.value > .5f;
		}
	}
}
