/*
 * Asset naming a spawn point in a scene, with a progress count turned into a percentage.
 */
using UnityEngine;
using DV.Utils;

[CreateAssetMenu(fileName = "New Scene Spawn Point", menuName = "Scene Spawn Point" )]
[System.Serializable]
public class SceneSpawnPoint : IDScriptableObject
{
    public int progressCount = -1;
    public SceneReference scene;
    public LocalizedStringObject PointName;
    
    public int getProgress()
    {
        // Scales against 1170 and floors: 585 gives 50; 5 gives 0, raised to 1; the default -1
        // floors to -1 and is kept.
        int p = Mathf.FloorToInt( (float)progressCount / 1170f * 100.0f);

        // All big save points begins at 1% minimum for confiss
        if (p == 0)
        {
            p = 1;
        }

        return p;
    }
}
