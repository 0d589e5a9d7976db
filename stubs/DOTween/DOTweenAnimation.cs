// Stand-in for DOTween Pro's DOTweenAnimation component (DG.Tweening), not available here: a tween
// set up as data on a GameObject. It builds its tween from the shortcuts when it wakes (or, if it had
// no animation type then, at Start), plays it unless autoPlay is off, and kills it when destroyed.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        /// <summary>What the tween animates.</summary>
        public enum AnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale }

        public AnimationType animationType;

        /// <summary>The animated component; when null, this GameObject's Transform.</summary>
        public Component target;

        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        /// <summary>Used instead of easeType when it has keys.</summary>
        public AnimationCurve easeCurve;
        public int loops = 1;
        public LoopType loopType;
        public bool isRelative;
        /// <summary>Moves by unscaled time (SetUpdate(true)).</summary>
        public bool isIndependentUpdate;
        public bool autoGenerate = true;
        public bool autoPlay = true;
        public bool autoKill = true;

        /// <summary>End of Move, LocalMove, Rotate, LocalRotate and Scale.</summary>
        public Vector3 endValueV3;

        /// <summary>The tween built by CreateTween (kept after it is killed).</summary>
        public Tween tween;

        void Awake()
        {
            if (autoGenerate && animationType != AnimationType.None) CreateTween(false, autoPlay);
        }

        void Start()
        {
            if (autoGenerate && tween == null && animationType != AnimationType.None) CreateTween(false, autoPlay);
        }

        void OnDestroy()
        {
            if (tween != null && tween.IsActive()) tween.Kill();
        }

        /// <summary>Builds the tween; an existing live one is kept unless `regenerateIfExists`. Without `andPlay` it is built paused.</summary>
        public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
        {
            if (tween != null)
            {
                if (tween.IsActive() && !regenerateIfExists) return;
                tween.Kill();
                tween = null;
            }
            Tween t = Build();
            if (t == null)
            {
                Debug.LogWarning($"DOTweenAnimation on {name}: no target for {animationType}.");
                return;
            }
            t.SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill).SetRelative(isRelative)
                .SetUpdate(isIndependentUpdate).SetTarget(gameObject);
            if (easeCurve != null && easeCurve.length > 0) t.SetEase(easeCurve);
            else t.SetEase(easeType);
            if (!andPlay) t.Pause();
            tween = t;
        }

        /// <summary>Kills the tween and builds and plays a new one from the current values.</summary>
        public void RecreateTweenAndPlay() => CreateTween(true, true);

        /// <summary>Plays the tween.</summary>
        public void DOPlay() => tween?.Play();

        /// <summary>Kills the tween.</summary>
        public void DOKill() => tween?.Kill();

        Tween Build()
        {
            Transform tr = target != null ? target.transform : transform;
            switch (animationType)
            {
                case AnimationType.Move: return tr.DOMove(endValueV3, duration);
                case AnimationType.LocalMove: return tr.DOLocalMove(endValueV3, duration);
                case AnimationType.Rotate: return tr.DORotate(endValueV3, duration);
                case AnimationType.LocalRotate: return tr.DOLocalRotate(endValueV3, duration);
                case AnimationType.Scale: return tr.DOScale(endValueV3, duration);
            }
            return null;
        }
    }
}
