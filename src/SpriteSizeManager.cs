/*
 * Declares a component with no fields or behaviour of its own.
 */
using UnityEngine;
using DV.SpriteToolkit;

public class SpriteSizeManager : MonoBehaviour
{
}
