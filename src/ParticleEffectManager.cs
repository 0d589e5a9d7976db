/*
 * An empty MonoBehaviour with empty Start and Update; it does nothing.
 */
using UnityEngine;

public class ParticleEffectManager : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
