/*
 * Switches a set of components, and optionally child objects, on or off depending on whether
 * tagged objects are nearby or a renderer is visible. In Distance mode Awake adds a trigger
 * circle, and the trigger callbacks count tagged objects entering and leaving. In RenderCulling
 * mode a visibility event listener forwards visibility changes. Both routes end in
 * SetBehavioursTo, which acts only when the requested state differs from visibleNow. The mode at
 * Awake decides whether a collider or listener exists; the SetModeTo methods only change which
 * callbacks respond.
 */
using UnityEngine;
using DV.Events;
using DV.Utils;
using UnityEngine.Events;

public class ProximityEnabler : MonoBehaviour
{
    #region Fields

    public enum Mode
    {
        Manual,
        Distance,
        RenderCulling,
    }

    public bool disableOnStart = true;
    public Mode mode = Mode.Distance;

    [Tooltip("When true this component is disabled when the elements are enabled. So it is only here to enable the objects by proxymity and not disable them")]
    public bool disableOnceEnabled = true;

    public float radius = 10.0f;
    public Vector2 offset = Vector2.zero;

    public CustomTags enablerTag = CustomTags.Enabler;

    public bool tryPoolClaim;
    public RendererVisibilityGameEvent visibilityGameEvent;
    public Component[] Components;
    public bool alsoEnableChilds;

    public UnityEvent OnEnabled;
    public UnityEvent OnDisabled;

    bool visibleNow = false;

    /// <summary>
    /// Number of tagged objects inside the trigger; the state follows whether it is above zero, so
    /// two overlapping enablers keep things on until both leave.
    /// </summary>
    private int elementsInside = 0;

    private RendererVisibilityGameEventListener visibilityListener;

    #endregion Fields
    
    #region Methods
    
    void Awake()
    {
        switch (mode)
        {
            case Mode.RenderCulling:
                // The listener is kept so OnEnable and OnDisable can toggle it; with no event
                // assigned it stays null.
                visibilityListener = (RendererVisibilityGameEventListener)visibilityGameEvent?.AddListener(this, OnVisibilityChanged);
                break;
            case Mode.Distance:
                CircleCollider2D collider = gameObject.AddComponent<CircleCollider2D>();
                collider.isTrigger = true;
                collider.enabled = true;
                collider.radius = radius;
                collider.offset = offset;
                break;
            
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if (disableOnStart)
        {
            // visibleNow is forced true first, so the equality guard in SetBehavioursTo does not
            // swallow this initial switch-off.
            visibleNow = true;
            SetBehavioursTo(false);
        }
    }

    private void OnEnable() 
    {
        if (visibilityGameEvent != null && visibilityListener != null)
        {
            visibilityListener.enabled = true;
        }
    }

    private void OnDisable() 
    {
        if (visibilityGameEvent != null && visibilityListener != null)
        {
            visibilityListener.enabled = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(mode != Mode.Distance)
        {
            return;
        }

        TagManager tagManager;
        if (IndexedMonoBehaviour<TagManager>.TryGetMonoBehaviour(other, out tagManager) && tagManager.taggedWith(enablerTag))
        {
            elementsInside++;
            SetBehavioursTo(elementsInside > 0);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // While this component is disabled, exits are ignored, so objects switched on before
        // disableOnceEnabled turned it off stay on.
        if (mode != Mode.Distance || !enabled)
        {
            return;
        }

        TagManager tagManager;
        if (IndexedMonoBehaviour<TagManager>.TryGetMonoBehaviour(other, out tagManager) && tagManager.taggedWith(enablerTag))
        {
            elementsInside--;
            SetBehavioursTo(elementsInside > 0);
        }
    }

    public void SetModeToManual()
    {
        this.mode = Mode.Manual;
    }

    public void SetModeToDistance()
    {
        this.mode = Mode.Distance;
    }

    public void SetModeToRenderCulling()
    {
        this.mode = Mode.RenderCulling;
    }

    public void SetBehavioursTo(bool state)
    {
        if(visibleNow == state)
        {
            return;
        }

        // Null entries are logged and skipped by setEnabled.
        foreach (var component in Components)
        {
            setEnabled(component, state);
        }
        
        if(alsoEnableChilds)
        {
            // Every direct child is toggled as a whole GameObject, not only objects listed in
            // Components.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                transform.GetChild(i).gameObject.SetActive(state);
            }
        }

        if (state == false && tryPoolClaim)
        {
            // When switching off, the object itself is offered back to the pool through
            // CollectPrefab.
            PrefabPool.CollectPrefab(gameObject);
        }

        visibleNow = state;

        // After the first switch-on the component disables itself; OnDisable then also disables
        // the visibility listener when one exists, so later visibility changes are not acted on.
        if (visibleNow && disableOnceEnabled)
        {
            enabled = false;
        }

        if(visibleNow)
        {
            OnEnabled.Invoke();
        }
        else
        {
            OnDisabled.Invoke();
        }
    }

    private void setEnabled(Component c, bool enabled)
    {
        if (c == null)
        {
            Debug.LogError("There is a null component on the list");
            return;
        }

        // Type order matters: a Transform toggles its whole GameObject, Rigidbody2D toggles
        // simulation, and particles play or pause. Any other Behaviour or Renderer toggles
        // enabled, and other component types are ignored.
        if (c is Transform)
        {
            c.gameObject.SetActive(enabled);
        }
        else if (c is Rigidbody2D)
        {
            (c as Rigidbody2D).simulated = enabled;
        }
        else if (c is ParticleSystem)
        {
            if (enabled)
            {
                (c as ParticleSystem).Play();
            }
            else
            {
                (c as ParticleSystem).Pause();
            }
        }
        else if (c is Behaviour)
        {
            (c as Behaviour).enabled = enabled;
        }
        else if (c is Renderer)
        {
            (c as Renderer).enabled = enabled;
        }
    }

    /// <summary>
    /// Returns false on every path; it reacts only in RenderCulling mode and while this component
    /// is enabled.
    /// </summary>
    private bool OnVisibilityChanged(Context ctx, RendererVisibility visibility)
    {
        if (mode != Mode.RenderCulling)
        {
            return false;
        }

        if(enabled)
        {
            SetBehavioursTo(visibility.visible);
        }
        
        return false;
    }

    #endregion Methods
}
