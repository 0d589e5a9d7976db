// The main menu scene, as its scene file would hold it.
using UnityEngine;

public static partial class Scenes
{
    static void BuildMainMenu()
    {
    }
}
