/*
 * Hides the system cursor when the component wakes; the static helpers let any code show or hide
 * it later.
 */
using UnityEngine;

public class MouseHider : MonoBehaviour
{
    public void Awake() {
        SetToPlayingState();
    }

    public static void SetToPlayingState() {
        HideMouse();
    }

    public static void ShowMouse() {
        Cursor.visible = true;
    }

    public static void HideMouse() {
        Cursor.visible = false;
    }
}
