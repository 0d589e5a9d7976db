/*
 * Shows a level-name banner when nameEvent fires. The payload's localized text fills the label,
 * the group fades in while the banner widens from startSize to finalSize, and after a hold
 * Hide(false) reverses it. The hidden flag gates both directions, and Start's instant Hide sets
 * the collapsed, transparent starting state.
 */
using DV.Events;
using DV.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelPresentation : MonoBehaviour
{
    public ScriptableObjectGameEvent nameEvent;
    public CanvasGroup UI;
    public TextMeshProUGUI text;
    public int startSize = 300;
    public int finalSize = 1685;
    public RectTransform groupTransform;
    private bool hidden = false;

    private void Awake()
    {
        nameEvent.AddListener(this, Show);
    }

    private bool Show(Context ctx, ScriptableObject payload)
    {
        // Ignored unless hidden, including any event raised before Start has run Hide(true).
        if (!hidden)
        {
            return false;
        }
        hidden = false;

        // The payload must be a LocalizedStringObject; with any other type the as-cast yields null
        // and reading text throws.
        text.text = ((payload as LocalizedStringObject).text.GetLocalizedString());
        // All three tweens start together: widening runs from 0.15 to 0.9 s and the text fades in
        // from 0.5 to 0.7 s, so the 2.5 s hold ends and Hide fires at about 3.4 s.
        var s = DOTween.Sequence()
            .Append(UI.DOFade(1f, 0.3f))
            .Join(DOTween.To(() => groupTransform.sizeDelta, size => groupTransform.sizeDelta = size, new Vector2(finalSize, 140f), 0.75f).SetEase(Ease.InQuad).SetDelay(0.15f))
            .Join(text.DOFade(1f, 0.2f).SetDelay(0.5f))
            .AppendInterval(2.5f)
            .AppendCallback(() =>
            {
                Hide(false);
            });
        return false;
    }

    private void Start()
    {
        Hide(true);
    }

    public void Hide(bool instant)
    {
        if (hidden)
        {
            return;
        }

        hidden = true;

        if (instant)
        {
            text.color = text.color.withAlpha(0);
            groupTransform.sizeDelta = new Vector2(startSize, 140f);
            UI.alpha = 0f;
        } else
        {
            DOTween.To(() => groupTransform.sizeDelta, size => groupTransform.sizeDelta = size, new Vector2(startSize, 140f), 0.75f).SetEase(Ease.OutQuad);
            text.DOFade(0, 0.3f);
            UI.DOFade(0f, 0.25f).SetDelay(0.5f);
        }
    }
}
