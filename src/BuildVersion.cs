/*
 * Writes the application version from Application.version into a TextMeshPro UGUI text on the same
 * object, if there is one.
 */
using TMPro;
using UnityEngine;

public class BuildVersion : MonoBehaviour
{
    protected void Start()
    {
        TextMeshProUGUI tmp = GetComponent<TextMeshProUGUI>();
        if (tmp != null)
        {
            tmp.text = Version();
        }
    }

    public string Version()
    {
        return Application.version;
    }
}
