/*
 * Shows which pages of the current scene's vanitas collection have been gathered. Awake registers
 * for item-added and pages-delivered events, and each one reruns updateItems. Start reads the
 * collection from the SaveGameManager and draws it without fading. The canvas fades in or out
 * depending on trailer mode and on whether the pages were already delivered.
 */
using DG.Tweening;
using DV.Events;
using DV.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectableItemUI : MonoBehaviour
{
    public GameObject rootObject;
    public ScriptableObjectGameEvent collectableItemAdded;
    public VoidGameEvent collectablesDelivered;
    public CanvasGroup groupCanvas;

    public List<Image> PageImages;

    private VanitasItem collecting;

    void Awake()
    {
        (collectableItemAdded).AddListener(gameObject, OnItemAdded);
        (collectablesDelivered).AddListener(gameObject, OnItemsDelivered);
    }

    // Start is called before the first frame update
    void Start()
    {
        // A null result means this scene has no vanitas, and updateItems then hides rootObject.
        collecting = SingletonScriptableObject<SaveGameManager>.Instance.getCurrentVanitas(gameObject.scene.path);
        updateItems(true);
    }

    void updateItems(bool instant = false) 
    {
        rootObject.SetActive(collecting != null);
        if (collecting == null)
            return;

        List<CollectableItem> saved = collecting.getCollectedCollectables(SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave);
        // All page images are cleared first, then turned back on by each saved item's pageIndex,
        // so items that are no longer saved disappear.
        for(int i = 0; i < PageImages.Count; i++)
        {
            PageImages[i].enabled = false;
        }
        for (int i = 0; i < saved.Count; i++)
        {
            PageImages[saved[i].pageIndex].enabled = true;
        }

        // The pages show only outside trailer mode and before delivery. The alpha is snapped when
        // instant and faded over one second otherwise.
        bool show = !SingletonScriptableObject<BuildGameManager>.Instance.TrailerMode && !SingletonScriptableObject<SaveGameManager>.Instance.ArePagesDelivered(); //TRAILER
        groupCanvas.GetComponent<Canvas>().enabled = show;
        if (show && groupCanvas.alpha < 1)
        {
            if (instant)
            {
                groupCanvas.alpha = 1;
            }
            else
            {
                groupCanvas.DOKill();
                groupCanvas.DOFade(1, 1);
            }
        }
        if (!show && groupCanvas.alpha > 0)
        {
            if (instant)
            {
                groupCanvas.alpha = 0;
            }
            else
            {
                groupCanvas.DOKill();
                groupCanvas.DOFade(0, 1);
            }
        }
    }

    private bool OnItemAdded(Context ctx, ScriptableObject so) 
    {
        updateItems();
        return false;
    }
    private bool OnItemsDelivered(Context ctx, Void so) 
    {
        updateItems();
        return false;
    }
}
