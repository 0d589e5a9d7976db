/*
 * Declares an empty component, limited to one per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class GogGalaxyManager : MonoBehaviour
{
}
