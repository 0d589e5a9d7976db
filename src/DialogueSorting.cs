/*
 * An empty component with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;

public class DialogueSorting : MonoBehaviour
{
}
