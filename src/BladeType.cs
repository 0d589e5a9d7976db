/*
 * Asset listing a blade's sprite options, a canFlipArbitrarely flag and an FMOD poke sound.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BladeType", menuName = "Saviorless/BladeType", order = 0)]
public class BladeType : ScriptableObject {

    public bool canFlipArbitrarely;
    public List<Sprite> options;

    public FMODUnity.EventReference pokeSound;
}
