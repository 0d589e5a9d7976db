using UnityEngine;

// Marks a script as the object to select if the user clicks on it's object or children in Edit Mode
[UnityEngine.SelectionBase]
public class SelectionBase : MonoBehaviour
{
}
