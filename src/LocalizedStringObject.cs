/*
 * Wraps a single LocalizedString in an asset made from the Create menu.
 */
using UnityEngine;
using UnityEngine.Localization;

[System.Serializable]
[CreateAssetMenu(fileName = "LocalizedStringObject", menuName = "Saviorless/LocalizedStringObject")]
public class LocalizedStringObject : ScriptableObject
{
    public LocalizedString text;
}
