/*
 * Collectable item asset whose sprites are picked by pageIndex from lists on the SaveGameManager
 * singleton. Its collected state is read from the current save, and belongsToScene tells whether a
 * scene path appears in scenes.
 */
using System.Collections.Generic;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

[CreateAssetMenu(fileName = "CollectableItem", menuName = "Saviorless/CollectableItem", order = 0)]
public class CollectableItem : IDScriptableObject
{
    public int pageIndex;

    public Sprite worldSprite => SingletonScriptableObject<SaveGameManager>.Instance.VanitasWorldSprites[pageIndex];

    public Sprite uiSprite => SingletonScriptableObject<SaveGameManager>.Instance.VanitasUISprites[pageIndex];

    public List<SceneReference> scenes;

    public string description;

    public bool belongsToScene(SceneReference s)
    {
        // A null scene reference never belongs.
        if (s == null)
            return false;
        else
            return belongsToScene(s.ScenePath);
    }

    public bool isTaken()
    {
        return SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.collectedItems.Contains(this);
    }
    public bool belongsToScene(string path)
    {
        for (int i = 0; i < scenes.Count; i++)
        {
            // Null entries in scenes are skipped rather than compared.
            if (scenes[i] != null)
                if (scenes[i].ScenePath == path)
                    return true;
        }
        return false;
    }
}
