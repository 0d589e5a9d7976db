/*
 * Timeline track whose binding is a CharacterSoundEffect component.
 */
using UnityEngine;
using UnityEngine.Timeline;

[TrackBindingType(typeof(CharacterSoundEffect))]
public class SoundEffectTrack : TrackAsset { }
