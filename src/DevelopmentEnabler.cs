/*
 * Turns its GameObject off as soon as it wakes.
 */
using UnityEngine;

public class DevelopmentEnabler : MonoBehaviour
{
    public bool DisableInTrailerMode;
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
