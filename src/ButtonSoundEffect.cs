/*
 * Plays FMOD one-shot sounds for a UI button: the main or alternative sound on click, and a select
 * sound on selection. A single selection sound can be skipped on request, or sounds can be thinned
 * to every other selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FMODUnity;

public class ButtonSoundEffect : MonoBehaviour, ISelectHandler
{
    public EventReference soundOrderFMOD;
    public EventReference alternativeSoundOrderFMOD;
    public EventReference selectOrderFMOD;

    public bool useAlternative;

    public bool OneEveryTwo;
    private bool skipSounds;
    private int times;




    public void OnSelect(BaseEventData eventData)
    {
        if (!skipSounds)
        {
            // times also counts skipped selections. With OneEveryTwo, sounds play on the 1st, 3rd,
            // 5th selection and so on.
            if (!OneEveryTwo || times % 2 == 0)
            {
                selectOrderFMOD.PlayOneShot(transform);
            }
        }

        skipSounds = false;
        times++;
    }

    void Awake()
    {
    }

    protected void OnEnable()
    {
        GetComponent<Button>().onClick.AddListener(ClickEvent);
    }

    protected void OnDisable()
    {
        GetComponent<Button>().onClick.RemoveListener(ClickEvent);
    }

    /// <summary>
    /// Only the next OnSelect is silenced, because OnSelect clears the flag every time it runs.
    /// </summary>
    public void SkipNextSelectionSound()
    {
        skipSounds = true;
    }

    private void ClickEvent()
    {
        if (useAlternative)
        {
            alternativeSoundOrderFMOD.PlayOneShot(transform);
        }
        else
        {
            soundOrderFMOD.PlayOneShot(transform);
        }

    }

}
