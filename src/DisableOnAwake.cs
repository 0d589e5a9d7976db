using UnityEngine;

/// <summary>
/// Hides the object at the chosen point; None keeps it active.
/// </summary>
public class DisableOnAwake : MonoBehaviour
{
    public enum Call : int
    {
        Awake, Start, FirstUpdate, None
    }
    public Call DisableOn;

    // Start is called before the first frame update
    void Start()
    {
        if (DisableOn == Call.Start)
        {
            gameObject.SetActive(false);
        }
    }

    private void Awake()
    {
        if (DisableOn == Call.Awake)
        {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Deactivating stops Update, so this runs only once.
        if (DisableOn == Call.FirstUpdate)
        {
            gameObject.SetActive(false);
        }
    }
}
