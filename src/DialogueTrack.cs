/*
 * Timeline track type bound to a DialogueTrigger, adding no behavior of its own.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Timeline;

[TrackBindingType(typeof(DialogueTrigger))]
public class DialogueTrack : TrackAsset {}
