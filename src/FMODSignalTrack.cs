/*
 * Timeline track type whose binding is an FMODSignalRouter component.
 */
using UnityEngine.Timeline;

[TrackBindingType(typeof(FMODSignalRouter))]
public class FMODSignalTrack : TrackAsset
{
}
