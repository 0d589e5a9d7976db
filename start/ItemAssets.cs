// The items of the start scene and the spawn point of its checkpoint, as the asset database would hand
// them over: a world item (a key), a page belonging to the start scene, the vanitas that depends on that
// page, and the checkpoint's spawn point. All of them are listed in SaveGameManager.References (saves
// store them by id), the vanitas in AllVanitas, and the pages' sprites in the manager's sprite lists.
// Sprites are blank placeholders.
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;

public static partial class GameAssets
{
    public static WorldItem Key;
    public static CollectableItem Page;
    public static VanitasItem Vanitas;
    public static SceneSpawnPoint CheckpointSpawn;

    static partial void CreateItemAssets()
    {
        var blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
        Key = Build.Asset<WorldItem>("item.key", i =>
        {
            i.Id = "item.key";
            i.worldSprite = i.uiSprite = blank;
        });
        Page = Build.Asset<CollectableItem>("page.start", p =>
        {
            p.Id = "page.start";
            p.pageIndex = 0;
            p.scenes = new List<SceneReference> { new SceneReference { ScenePath = StartScene } };
        });
        Vanitas = Build.Asset<VanitasItem>("vanitas.start", v =>
        {
            v.Id = "vanitas.start";
            v.dependantItems = new List<CollectableItem> { Page };
            v.worldSprite = v.uiSprite = blank;
            v.suicideSpawnPoint = StartSpawn;
            v.loc_description = Text("Vanitas/Start/Description");
        });
        CheckpointSpawn = Spawn("spawn.checkpoint", StartScene, "Lighthouse Shore");

        SaveGameManager.References.AddRange(new IDScriptableObject[] { CheckpointSpawn, Key, Page, Vanitas });
        SaveGameManager.AllVanitas = new List<VanitasItem> { Vanitas };
        SaveGameManager.VanitasWorldSprites = new List<Sprite> { blank };
        SaveGameManager.VanitasUISprites = new List<Sprite> { blank };
    }
}
