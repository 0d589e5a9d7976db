/*
 * Drives the settings menu's control mapper through GameHost.Act and checks the localized action
 * names and glyph strings it shows, and which controller the Back prompt's glyph follows.
 * BootWithPad connects an Xbox pad and binds its actions; the small helpers read the selected
 * object, the mapper's rows and the prompt text. ControllerGlyphs is also called directly, to
 * check how glyph sheets are picked for a pad model, a template or an unknown device.
 */
using System;
using System.Linq;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ControlsTests
{
    /// <summary>
    /// Expected tail of every sprite tag in the mapper's header row, the row that holds the map
    /// column headers.
    /// </summary>
    const string Maps = "color=#FFF8B0>";

    static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

    static ControlMapper Mapper() => UnityEngine.Object.FindObjectOfType<SettingsMenu>().controlMapper;

    /// <summary>
    /// First mapper row whose first cell is the shown action name; the other cells come in order as
    /// keyboard, mouse and pad glyphs, empty where nothing is bound. First throws if no row
    /// matches.
    /// </summary>
    static string[] Row(string action) => RewiredStandIn.MapperRows(Mapper()).First(r => r[0] == action);

    static string SettingsPrompt() => UnityEngine.Object.FindObjectOfType<SettingsMenu>().backPrompt.text.text;

    static void Acts(params string[] lines)
    {
        foreach (var line in lines) GameHost.Act(line);
    }

    /// <summary>Boots on the main menu with an Xbox pad plugged in: A jumps, B cancels, the left stick moves.</summary>
    static Joystick BootWithPad()
    {
        // The element ids bound below (A 0, B 1, left stick X 20 in both directions, left mouse
        // button 3) reappear as the index in the expected glyph tags.
        GameHost.Boot(TestData.NewFolder());
        var pad = RewiredStandIn.ConnectJoystick("Xbox One Controller", GameAssets.XboxGuid);
        RewiredStandIn.Bind(pad, "Default", "jump", 0, "A");
        RewiredStandIn.Bind(pad, "Default", "move_h", 20, "Left Stick X", AxisRange.Positive);
        RewiredStandIn.Bind(pad, "Default", "move_h", 20, "Left Stick X", AxisRange.Negative);
        RewiredStandIn.Bind(pad, "UI", "UICancel", 1, "B");
        RewiredStandIn.Bind(RewiredStandIn.GetController(ControllerType.Mouse), "Default", "attack", 3, "Left Mouse Button");
        return pad;
    }

    [Fact]
    public void J7_the_control_mapper_shows_localized_names_and_glyphs_and_prompts_follow_the_last_active_controller()
    {
        var pad = BootWithPad();
        RewiredStandIn.SetLastActiveController(pad);
        // With the pad last active, the settings' Back prompt shows the pad's B glyph, index 1,
        // which is bound to UICancel.
        Acts("wait 40", "Down", "Submit", "wait 1");
        Assert.Equal("<size=100%><sprite=\"Xbox\" index=1><size=100%> Back", SettingsPrompt());

        Acts("Down", "Submit", "wait 1");
        Assert.Equal("GameplayTab", Selected());
        Assert.True(Mapper().isOpen);
        Assert.Equal(new[] { "Gameplay", "<sprite=\"Maps\" index=0 " + Maps, "<sprite=\"Maps\" index=1 " + Maps, "<sprite=\"Maps\" index=2 " + Maps },
            RewiredStandIn.MapperRows(Mapper())[0]);
        // Space is KeyCode 32, so the keyboard glyph index is 32; Left shows pad element 20, from
        // the negative half of the stick binding.
        Assert.Equal(new[] { "Jump", "<sprite=\"Keyboard\" index=32>", "", "<sprite=\"Xbox\" index=0>" }, Row("Jump"));
        Assert.Equal(new[] { "Attack", "<sprite=\"Keyboard\" index=120>", "<sprite=\"Mouse\" index=3>", "" }, Row("Attack"));
        Assert.Equal(new[] { "Left", "<sprite=\"Keyboard\" index=97>", "", "<sprite=\"Xbox\" index=20>" }, Row("Left"));

        // Selecting the other tab shows the menus' actions; a name without an entry shows as its key.
        Acts("Right");
        Assert.Equal("MenusTab", Selected());
        Assert.Equal("Menus", RewiredStandIn.MapperRows(Mapper())[0][0]);
        Assert.Equal(new[] { "UICancel", "<sprite=\"Keyboard\" index=8>", "", "<sprite=\"Xbox\" index=1>" }, Row("UICancel"));
        Assert.Equal("<sprite=\"Keyboard\" index=276>", Row("UIHorizontal -")[1]);

        // The keyboard becomes the active controller; back in the settings the prompt shows its key.
        RewiredStandIn.SetLastActiveController(RewiredStandIn.GetController(ControllerType.Keyboard));
        Acts("Cancel");
        Assert.False(Mapper().isOpen);
        Assert.Equal("Controls", Selected());
        Assert.Equal("<size=100%><sprite=\"Keyboard\" index=8><size=100%> Back", SettingsPrompt());

        // In Spanish the mapper's names follow.
        Acts("Up", "Submit", "wait 1", "UIHorizontal 1 2", "Cancel", "Down", "Submit", "wait 1");
        Assert.Equal(new[] { "Saltar", "<sprite=\"Keyboard\" index=32>", "", "<sprite=\"Xbox\" index=0>" }, Row("Saltar"));
        Assert.Equal("Juego", RewiredStandIn.MapperRows(Mapper())[0][0]);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Cancel_does_not_leave_the_mapper_while_it_waits_for_an_input_to_bind()
    {
        BootWithPad();
        Acts("wait 40", "Down", "Submit", "wait 1", "Down", "Submit", "wait 1");
        // While the mapper waits for an input to bind, Cancel must leave it open; once polling
        // stops, the same Cancel closes it.
        RewiredStandIn.SetPollingForInput(Mapper(), true);
        Acts("Cancel");
        Assert.True(Mapper().isOpen);
        RewiredStandIn.SetPollingForInput(Mapper(), false);
        Acts("Cancel");
        Assert.False(Mapper().isOpen);
        TestData.AssertNoErrors();
    }

    [Fact]
    public void Glyphs_are_chosen_by_the_pads_model_then_its_template_and_none_is_empty()
    {
        GameHost.Boot(TestData.NewFolder());
        Acts("wait 2");
        var xbox = RewiredStandIn.ConnectJoystick("Xbox", GameAssets.XboxGuid);
        // This pad is matched by its template GUID rather than its own, and gets the Gamepad
        // sheet; a pad matching neither gets an empty string.
        var other = RewiredStandIn.ConnectJoystick("Other pad", Guid.NewGuid(), templateGuids: new[] { GameAssets.GamepadTemplateGuid });
        var unknown = RewiredStandIn.ConnectJoystick("Wheel", Guid.NewGuid());

        Assert.Equal("<sprite=\"Xbox\" index=5>", ControllerGlyphs.GetControllerGlyphString(xbox, 5, AxisRange.Full));
        Assert.Equal("<sprite=\"Gamepad\" index=5>", ControllerGlyphs.GetControllerGlyphString(other, 5, AxisRange.Full));
        Assert.Equal("", ControllerGlyphs.GetControllerGlyphString(unknown, 5, AxisRange.Full));
        Assert.Equal("<sprite=\"Keyboard\" index=32>", ControllerGlyphs.GetKeyboardGlyphString((int)KeyCode.Space, AxisRange.Full));
        Assert.Equal("<sprite=\"Mouse\" index=3>", ControllerGlyphs.GetMouseGlyphString(3, AxisRange.Full));

        Assert.True(ControllerGlyphs.IsExtraId("leftstick"));
        Assert.False(ControllerGlyphs.IsExtraId("jump"));
        Assert.Equal("<sprite=\"XboxExtras\" index=1>", ControllerGlyphs.GetControllerGlyphStringExtras(xbox, "leftstick"));
        Assert.Equal("<sprite=\"KeyboardExtras\" index=0>", ControllerGlyphs.GetKeyboardGlyphStringExtras("dpad"));
        TestData.AssertNoErrors();
    }

    [Fact]
    public void A_prompt_shows_the_first_pad_when_the_mouse_or_nothing_was_last_active_and_the_keyboard_without_a_pad()
    {
        GameHost.Boot(TestData.NewFolder());
        Acts("wait 40", "Down", "Submit", "wait 1");
        // With no pad connected, the prompt shows the keyboard's cancel key, index 8.
        Assert.Equal("<size=100%><sprite=\"Keyboard\" index=8><size=100%> Back", SettingsPrompt());

        // Plugging in a pad updates the prompt at once.
        var pad = RewiredStandIn.ConnectJoystick("Xbox", GameAssets.XboxGuid);
        RewiredStandIn.Bind(pad, "UI", "UICancel", 1, "B");
        RewiredStandIn.SetLastActiveController(RewiredStandIn.GetController(ControllerType.Mouse));
        // With the mouse last active, the prompt turns to the first pad; the spare pad comes and
        // goes, which leaves the Xbox pad as the first pad.
        RewiredStandIn.DisconnectJoystick(RewiredStandIn.ConnectJoystick("Spare", Guid.NewGuid()));
        Assert.Equal("<size=100%><sprite=\"Xbox\" index=1><size=100%> Back", SettingsPrompt());

        // Once the last pad is disconnected, the prompt falls back to the keyboard glyph.
        RewiredStandIn.DisconnectJoystick(pad);
        Assert.Equal("<size=100%><sprite=\"Keyboard\" index=8><size=100%> Back", SettingsPrompt());
        TestData.AssertNoErrors();
    }
}
