/*
 * A world pickup for a CollectableItem. Start hides it if the save already has the item; otherwise
 * it plays an idle tween and shows the item's sprite. When a character actor enters its trigger,
 * it records the item in the SaveGameManager, fires the highlight, deactivates itself, plays a
 * sound, logs analytics and can commit a checkpoint save. In the editor, OnValidate clears the
 * item if it belongs to another scene or is already set on another active collectable in this
 * scene.
 */
using DG.Tweening;
using DV.Utils;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

using DV.Events;

public class Collectable : MonoBehaviour
{
    public CollectableItem item;

    public SpriteRenderer itemRenderer;
    public DOTweenAnimation tween;
    public InteractionHighlight highLight;

    public bool startDisabled = false;
    public bool saveOnCollect = false;

    public SceneSpawnPoint SavePoint;

    public VoidGameEvent CheckpointGameSaved;
    public UnityEvent OnTake;
    [Header("Sound")]
    public EventReference takeSound;

    void Awake()
    {
        if (startDisabled)
        {
            gameObject.SetActive(false);
        }
    }
    void Start()
    {
        if (item.isTaken())
        {
            itemRenderer.sprite = null;
            gameObject.SetActive(false);
            return;
        }

        tween.tween.Play();
        itemRenderer.sprite = item.worldSprite;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only colliders found in the actor cache count, so other trigger contacts are ignored.
        if (CharacterActor.ActorColliderCache.TryGetValue(other, out CharacterActor actor))
        {
            tween.tween.Kill();
            SingletonScriptableObject<SaveGameManager>.Instance.addCollectableItem(item);

            itemRenderer.sprite = null;
            // The highlight is detached before this object deactivates, so its Interacted effect
            // is not hidden along with it.
            highLight.transform.parent = null;
            highLight.Interacted();
            gameObject.SetActive(false);
            OnTake.Invoke();

            FMODExtensions.PlayOneShot(takeSound, transform);

            AnalyticsManager.RecordPageCollected(transform.position);

            if (saveOnCollect) 
            {
                if (SavePoint != null)
                {
                    // The spawn point is set before the commit, so the saved game resumes here.
                    SingletonScriptableObject<SaveGameManager>.Instance.CurrentSave.currentSpawnPoint = SavePoint;
                }
                SingletonScriptableObject<SaveGameManager>.Instance.commitCurrentSaveWithoutItems();
                CheckpointGameSaved.Raise(this, default(EventScope), null);
            }
        }
    }

    private void OnValidate()
    {
        if (item != null) //Evitar que ponga repetidos en la misma escena
        {
            // The scene check needs a path, so objects whose scene has no path are skipped.
            if(!string.IsNullOrEmpty(gameObject.scene.path))
            {
                if (!item.belongsToScene(gameObject.scene.path))
                {
                    Debug.LogError("The selected Collectable is not on the same scene as the this collectable Item: " + gameObject.scene.path);
                    item = null;
                    return;
                }
                Collectable[] collectables = FindObjectsOfType<Collectable>(true);
                foreach (Collectable col in collectables)
                {
                    // Every other active collectable with the same item clears this one's item,
                    // and each match logs its own error.
                    if (col != this && col.item == item && col.gameObject.activeInHierarchy)
                    {
                        Debug.LogError("The selected Collectable is already set on another active place on this scene", col.gameObject);
                        item = null;
                    }
                }    
            }
        }
    }
}
