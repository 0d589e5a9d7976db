// Stand-in for DOTween (DG.Tweening), not available here: the enums and the callback delegate that
// src names.
namespace DG.Tweening
{
    /// <summary>A callback of a tween (OnStart, OnStepComplete, OnComplete, AppendCallback).</summary>
    public delegate void TweenCallback();

    /// <summary>Easing of a tween. Unset (the default of an uninitialised field) means DOTween's default, OutQuad.</summary>
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InBack,
    }

    /// <summary>How a looping tween starts each new loop.</summary>
    public enum LoopType
    {
        /// <summary>Each loop starts again from the start.</summary>
        Restart,
        /// <summary>Odd loops play back to the start.</summary>
        Yoyo,
        /// <summary>Each loop continues from where the previous one ended.</summary>
        Incremental,
    }

    /// <summary>How a rotation tween reaches its end: Fast takes the shortest way to an absolute end angle.</summary>
    public enum RotateMode
    {
        Fast,
    }

    /// <summary>Which part of the frame updates a tween.</summary>
    public enum UpdateType
    {
        /// <summary>Once per frame, after the components' Update.</summary>
        Normal,
        /// <summary>Each fixed step, after the components' FixedUpdate.</summary>
        Fixed,
    }
}
