using Lightbug.CharacterControllerPro.Implementation;

/// <summary>
/// Something the player can take control of (a platform, a machine, a creature): while connected it
/// reads the given brain's actions instead of the player's character.
/// </summary>
public interface ICharacterBrainControlled
{
    /// <summary>
    /// True when taking control also switches to this object's camera.
    /// </summary>
    bool UseCamera();

    void Connect(CharacterBrain brain);

    void Disconnect();
}
