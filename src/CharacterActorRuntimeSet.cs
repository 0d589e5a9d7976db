/*
 * Unity asset type, created from the Create menu, specializing the generic runtime set for
 * CharacterActor.
 */
using DV.Sets;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;


[CreateAssetMenu(fileName = "New CharacterActor Set", menuName = "Runtime Set/CharacterActor Set")]
public class CharacterActorRuntimeSet : RuntimeSet<CharacterActor>
{
    
}
