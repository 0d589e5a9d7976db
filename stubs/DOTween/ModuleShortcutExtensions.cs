// Stand-in for DOTween (DG.Tweening) and its modules (Sprite, UI, TextMeshPro in DOTween Pro), not
// available here: the fade and color shortcuts src calls on SpriteRenderer, CanvasGroup,
// UnityEngine.UI.Image and TMP_Text. A shortcut's target is the component it is called on; a fade
// tweens only the alpha.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ModuleShortcutExtensions
    {
        // ---------------------------------------------------------------- SpriteRenderer

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => ShortcutExtensions.Value(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => ShortcutExtensions.Value(target, () => target.color, c => target.color = c, endValue, duration);

        // ---------------------------------------------------------------- CanvasGroup

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.Value(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        // ---------------------------------------------------------------- UI Image

        public static Tweener DOFade(this Image target, float endValue, float duration)
            => ShortcutExtensions.Value(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration);

        // ---------------------------------------------------------------- TextMeshPro

        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
            => ShortcutExtensions.Value(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration);

        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
            => ShortcutExtensions.Value(target, () => target.color, c => target.color = c, endValue, duration);

        static Color WithAlpha(Color c, float a)
        {
            c.a = a;
            return c;
        }
    }
}
