// The engine's part of a run, shared by the start program and the tests: a fresh data folder, the
// game's assets and scenes, the boot with the game's [RuntimeInitializeOnLoadMethod] entries, and a
// player's acts given as the devices would give them (Rewired actions, the UI input module).
using System;
using System.Globalization;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameHost
{
    /// <summary>Starts the game on the main menu, keeping saves and settings under dataPath.</summary>
    public static void Boot(string dataPath, string firstScene = GameAssets.MainMenuScene)
    {
        EngineStandIn.Reset();
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.GetFullPath(dataPath));
        RewiredStandIn.Reset();
        GameAssets.Create();
        Scenes.Register();
        EngineStandIn.Boot(typeof(SaveGameManager).Assembly, firstScene);
    }

    /// <summary>The Rewired action of each act name.</summary>
    static string Action(string act) => act.ToLowerInvariant() switch
    {
        "horizontal" => "move_h",
        "vertical" => "move_v",
        "cancel" => "UICancel",
        "delete" => "UIDelete",
        "uihorizontal" => "UIHorizontal",
        "uivertical" => "UIVertical",
        var a => a,
    };

    /// <summary>
    /// One act of the player: "Submit", "Up"/"Down"/"Left"/"Right" (menu navigation), "wait N",
    /// "Horizontal v [frames]" / "Vertical v [frames]" (an axis held), or an action name with the frames
    /// it is held ("Jump", "Attack 10", "Delete 70"), or "Key K[+K...] [frames]" (keyboard keys held together,
    /// "Key LeftShift+Alpha1"). Runs the frames the act takes, plus one (two for a
    /// menu act: what the menu starts on the act resumes a frame later, as in the engine).
    /// </summary>
    public static void Act(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        int Int(int i, int otherwise) => w.Length > i ? int.Parse(w[i], CultureInfo.InvariantCulture) : otherwise;
        switch (w[0].ToLowerInvariant())
        {
            case "wait":
                EngineStandIn.Step(Int(1, 1));
                return;
            case "submit": UIStandIn.Submit(); EngineStandIn.Step(1); break;
            case "up": UIStandIn.Move(MoveDirection.Up); EngineStandIn.Step(1); break;
            case "down": UIStandIn.Move(MoveDirection.Down); EngineStandIn.Step(1); break;
            case "left": UIStandIn.Move(MoveDirection.Left); EngineStandIn.Step(1); break;
            case "right": UIStandIn.Move(MoveDirection.Right); EngineStandIn.Step(1); break;
            case "horizontal":
            case "vertical":
            case "uihorizontal":
            case "uivertical":
                RewiredStandIn.SetAxis(Action(w[0]), float.Parse(w[1], CultureInfo.InvariantCulture));
                EngineStandIn.Step(Int(2, 1));
                RewiredStandIn.SetAxis(Action(w[0]), 0f);
                break;
            case "key":
                var keys = Array.ConvertAll(w[1].Split('+'), k => Enum.Parse<KeyCode>(k, true));
                foreach (var k in keys) InputStandIn.Press(k);
                EngineStandIn.Step(Int(2, 1));
                foreach (var k in keys) InputStandIn.Release(k);
                break;
            default:
                RewiredStandIn.Press(Action(w[0]));
                EngineStandIn.Step(Int(1, 1));
                RewiredStandIn.Release(Action(w[0]));
                break;
        }
        EngineStandIn.Step(1);
    }
}
