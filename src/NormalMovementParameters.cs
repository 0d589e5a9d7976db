/*
 * ScriptableObject asset that bundles a character's movement setting groups, hard-fall values and
 * the names used for Animator parameters.
 */
using UnityEngine;

 [System.Serializable]
[CreateAssetMenu(fileName = "New Movement Parameters", menuName = "Character Controller/Movement Parameters")]
public class NormalMovementParameters : ScriptableObject
{
    /// <summary>
    /// Each group is created inline, so a new asset starts with all four set; GravityProcessor
    /// reads the vertical one.
    /// </summary>
    public PlanarMovementParameters planarMovementParameters = new PlanarMovementParameters();
    public VerticalMovementParameters verticalMovementParameters = new VerticalMovementParameters();
    public CrouchParameters crouchParameters = new CrouchParameters();
    public LookingDirectionParameters lookingDirectionParameters = new LookingDirectionParameters();

    [Header("Hard Fall")]
    public float hardFallSpeed = 10.0f;
    public float hardFallBlockTime = 1.0f;

    #region ANIMATIONS

    [Header("Animation")]
    [SerializeField] public string groundedParameter = "Grounded";
    [SerializeField] public string stableParameter = "Stable";

    // Velocity parameters
    [SerializeField] public string verticalSpeedParameter = "VerticalSpeed";
    [SerializeField] public string planarSpeedParameter = "PlanarSpeed";
    [SerializeField] public string horizontalAxisParameter = "HorizontalAxis";
    [SerializeField] public string verticalAxisParameter = "VerticalAxis";
    [SerializeField] public string heightParameter = "Height";
    [SerializeField] public string hardFallParameter = "HardFall";

    #endregion
}
