// The game's start scene (SaveGameManager's GameStartSpawnPoint), as its scene file would hold it.
using UnityEngine;

public static partial class Scenes
{
    static void BuildStart()
    {
    }
}
