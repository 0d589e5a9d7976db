using Lightbug.CharacterControllerPro.Core;

/// <summary>
/// Payload of PlayerDeadGameEvent: who died and what killed them.
/// </summary>
[System.Serializable]
public class PlayerDead
{
    public CharacterActor player;

    /// <summary>
    /// The hierarchy path of the harm that killed the player, or the harm type's name.
    /// </summary>
    public string harmEntityName;
}
