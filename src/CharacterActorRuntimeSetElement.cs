/*
 * Component, added under Runtime Sets, that ties a CharacterActor to a CharacterActorRuntimeSet
 * asset.
 */
using DV.Sets;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

[AddComponentMenu("Runtime Sets/CharacterActor Set Member")]
public class CharacterActorRuntimeSetElement : RuntimeSetMember<CharacterActor, CharacterActorRuntimeSet>
{
}
