/*
 * Declares an edit-mode component with no fields or behaviour.
 */
using NaughtyAttributes;
using UnityEngine;
using DG.Tweening;

[ExecuteInEditMode]
public class VolumetricColorManager : MonoBehaviour
{
}
