/*
 * Empty asset type, creatable from the editor's Saviorless asset menu.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "New MeshGenerationParameters", menuName = "Saviorless/MeshGenerationParameters")]
public class MeshGenerationParameters : ScriptableObject
{
    
    
}
