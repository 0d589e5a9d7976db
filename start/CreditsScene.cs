// The credits scene (the scene of GameAssets.CreditsSpawn, which the main menu's credits button loads), as
// its scene file would hold it: the event system, the camera, the scene loader, and the credits canvas
// with the game's CreditsTextBuilder on the scrolling column (vertical layout, size fitter), its header and
// names templates, its blocks (placeholders: plain, hidden, one special block in the column) and a special
// block shown before the scroll and one after it. The stand-in lays nothing out, so the column keeps the
// height given here as what its lines would take.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildCredits()
    {
        Build.Add<EventSystem>(Build.Root("EventSystem"));
        var camera = Build.Root("Main Camera", new Vector3(0f, 0f, -10f));
        camera.tag = "MainCamera";
        Build.Add<Camera>(camera);
        SceneLoaderRoot();

        var canvas = Build.Root("Canvas");
        Build.Add<Canvas>(canvas);
        var column = Build.Child(canvas, "Credits");
        Build.Add<RectTransform>(column).sizeDelta = new Vector2(1200f, 400f);
        Build.Add<VerticalLayoutGroup>(column);
        Build.Add<ContentSizeFitter>(column);
        var team = SpecialBlock(column, "TeamBlock");
        var studio = SpecialBlock(canvas, "StudioBlock");
        var thanks = SpecialBlock(canvas, "ThanksBlock");

        Build.Add<CreditsTextBuilder>(column, c =>
        {
            c.mainMenuSpawn = GameAssets.MainMenuSpawn;
            c.SceneLoadEvent = GameAssets.SceneLoad;
            c.HeaderTemplate = Template("HeaderTemplate");
            c.NamesTemplate = Template("NamesTemplate");
            c.MainCreditBlocks = new List<CreditsTextBuilder.CreditBlock> { Block("A game by", names: "The Studio", special: studio) };
            c.CreditBlocks = new List<CreditsTextBuilder.CreditBlock>
            {
                Block(null, GameAssets.Text("credits.design"), "Ana\nLuis"),
                Block("Music", names: "Marta"),
                Block("_art", GameAssets.Text("credits.art"), "Pablo"),
                Block("Team", special: team),
                Block("Cut", names: "Nobody", active: false),
            };
            c.LastCreditBlocks = new List<CreditsTextBuilder.CreditBlock> { Block(null, GameAssets.Text("credits.thanks"), special: thanks) };
        });
    }

    /// <summary>A block of the credits, its unset texts empty as the scene file holds them.</summary>
    static CreditsTextBuilder.CreditBlock Block(string header, LocalizedString localizedHeader = null, string names = null, GameObject special = null, bool active = true)
        => new CreditsTextBuilder.CreditBlock
        {
            active = active,
            headerNoTranslation = header,
            header = localizedHeader ?? new LocalizedString(),
            names = names,
            translatedNames = new LocalizedString(),
            SpecialBlock = special,
        };

    /// <summary>A line prefab the credits copy into the column.</summary>
    static GameObject Template(string name)
    {
        var prefab = EngineStandIn.Prefab(name);
        prefab.AddComponent<TextMeshProUGUI>();
        return prefab;
    }

    /// <summary>A block faded in and out by the credits: a canvas group over a header and a names text.</summary>
    static GameObject SpecialBlock(GameObject parent, string name)
    {
        var block = Build.Child(parent, name);
        Build.Add<RectTransform>(block);
        Build.Add<CanvasGroup>(block);
        Build.Child<TextMeshProUGUI>(block, "Header");
        Build.Child<TextMeshProUGUI>(block, "Names");
        return block;
    }
}
