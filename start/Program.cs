// The start program: the engine's part of the game (see README). Boots the game on its main menu, then
// reads a player's acts from standard input, one per line, runs the frames they take and prints what a
// player would see after each: the active scene, the selected menu entry, the player and the game's log.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        string data = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), ".savedata");
        GameHost.Boot(data);
        EngineStandIn.Step(2);
        Show("boot");
        string line;
        while (!EngineStandIn.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            try { GameHost.Act(line); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine($"? {line.Trim()}: an act is an action name with frames, 'Horizontal 1 30', 'Submit', 'Key LeftShift+Alpha1', 'wait 60' or 'quit'");
                continue;
            }
            Show(line.Trim());
        }
        if (EngineStandIn.QuitRequested) Console.WriteLine("The game quit.");
    }

    /// <summary>What a player would see now.</summary>
    static void Show(string act)
    {
        Console.WriteLine($"> {act}  (frame {Time.frameCount}, {Time.time:0.00}s)");
        Console.WriteLine($"  scene: {SceneManager.GetActiveScene().name}");
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected != null)
        {
            var label = selected.GetComponentInChildren<TMP_Text>();
            Console.WriteLine($"  selected: {selected.name}{(label != null ? " \"" + label.text + "\"" : "")}");
        }
        var player = GameAssets.Players != null ? GameAssets.Players.getOne() : null;
        if (player != null)
        {
            var p = player.Position;
            string state = player.CharacterStateController.CurrentState?.GetType().Name;
            var timer = player.GetComponentInChildren<PlayerTimer>() ?? UnityEngine.Object.FindObjectOfType<PlayerTimer>();
            string time = timer != null ? $", timer {timer.TimeLeft:0.0}s" : "";
            Console.WriteLine($"  player: ({p.x:0.00}, {p.y:0.00}) {state}{(player.IsGrounded ? ", grounded" : "")}{(player.Forward.x < 0 ? ", facing left" : ", facing right")}{time}");
        }
        foreach (var (type, message) in Debug.entries)
            Console.WriteLine($"  log {type}: {message.Split('\n')[0]}");
        Debug.entries.Clear();
    }
}
