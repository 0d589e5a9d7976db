/*
 * A menu-creatable asset holding one effect's spawn settings: position index, pool, claim delay,
 * offset and inheritance flags. It is separate from the class nested in CharacterAnimationEffect,
 * which that component uses instead.
 */
using DV.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "Character Animation Effect Parameters", menuName = "Saviorless/CharacterAnimationEffectParameters", order = 0)]
public class CharacterAnimationEffectParameters : ScriptableObject
{
    [SerializeField]
    public int eventPositionIndex;

    [SerializeField]
    public PrefabPoolReference effectPool;

    [SerializeField]
    public float claimDelay = 2f;

    [SerializeField]
    public Vector3 offset = Vector3.zero;

    [SerializeField]
    public bool inheritScale = true;

    [SerializeField]
    public bool inheritRotation = true;

    [SerializeField]
    public bool setAsGroundChild = true;
}
