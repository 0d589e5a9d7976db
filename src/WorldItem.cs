/*
 * Asset holding a world item's world and UI sprites and its description text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WorldItem", menuName = "Saviorless/WorldItem", order = 0)]
public class WorldItem : IDScriptableObject
{
    public Sprite worldSprite;
    public Sprite uiSprite;
    public string description;
}
