/*
 * Shows up to four icon slots that mirror the current save's world items, fading slots in or out.
 * Awake builds the slots from the template and subscribes to the added and used events. Start and
 * each event call updateItems, which gives slot i the sprite of item i and shows or hides slots by
 * comparing i with the item count.
 */
using System.Collections.Generic;
using DG.Tweening;
using DV.Events;
using DV.Utils;
using UnityEngine;
using UnityEngine.UI;

public class WorldItemUI : MonoBehaviour
{
    public GameObject itemTemplate;
    public HorizontalLayoutGroup horizontalLayout;
    public ScriptableObjectGameEvent worldItemAdded;
    public ScriptableObjectGameEvent worldItemUsed;
    private List<Image> items = new List<Image>();

    private void Awake()
    {
        worldItemUsed.AddListener(gameObject, OnItemUsed);
        worldItemAdded.AddListener(gameObject, OnItemAdded);
        // The template itself becomes slot 0, so only three clones are made; each slot's last
        // child is its icon Image, and every slot starts hidden.
        for (int i = 0; i < 4; i++)
        {
            Transform transform;
            if (i == 0)
            {
                transform = itemTemplate.transform;
            }
            else
            {
                transform = Object.Instantiate(itemTemplate, horizontalLayout.transform).transform;
            }
            Image component = transform.GetChild(transform.childCount - 1).GetComponent<Image>();
            transform.gameObject.SetActive(false);
            items.Add(component);
        }
    }

    private void Start()
    {
        updateItems();
    }

    private void updateItems()
    {
        List<WorldItem> worldItems = SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.worldItems;
        for (int i = 0; i < items.Count; i++)
        {
            if (i < worldItems.Count)
            {
                items[i].sprite = worldItems[i].worldSprite;
                // Only hidden slots fade in, so an already visible slot just swaps its sprite
                // without replaying the fade.
                if (!items[i].rectTransform.parent.gameObject.activeInHierarchy)
                {
                    items[i].rectTransform.parent.gameObject.SetActive(true);
                    CanvasGroup cg = items[i].rectTransform.parent.GetComponent<CanvasGroup>();
                    cg.DOKill();
                    cg.DOFade(1f, 0.35f);
                }
            }
            else if (items[i].rectTransform.parent.gameObject.activeInHierarchy)
            {
                // Captured in a local because the loop variable i is shared by the callback and
                // will have moved on.
                Image item = items[i];
                CanvasGroup cg = item.rectTransform.parent.GetComponent<CanvasGroup>();
                // DOKill stops a fade-in still running, so it cannot fight the fade-out that hides
                // this slot on completion.
                cg.DOKill();
                cg.DOFade(0f, 0.35f).onComplete += delegate
                {
                    item.rectTransform.parent.gameObject.SetActive(false);
                    return;
                };
            }
        }
    }

    private bool OnItemUsed(Context ctx, ScriptableObject so)
    {
        this.updateItems();
        return false;
    }

    private bool OnItemAdded(Context ctx, ScriptableObject so)
    {
        this.updateItems();
        return false;
    }
}
