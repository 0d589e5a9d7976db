/*
 * Plays timed light sequences on LightBulbs when its Door starts opening or closing. While
 * enabled, it listens to the door's OnOpenStart and OnCloseStart actions. Its Start waits one
 * frame and then applies the list that matches door.startState with no waits. Within a list, each
 * entry waits its own delay after the previous entry, so the delays add up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DV;
using UnityEngine;

public class DoorAnimation : MonoBehaviour
{

    public Door door;

    /// <summary>
    /// Delays accumulate. For example, entries with delays 0.5 and 0.5 switch their lights at 0.5 s
    /// and 1 s after the door starts moving.
    /// </summary>
    public List<LightWait> lightAnimationOpen;
    public List<LightWait> lightAnimationClose;

    [Serializable]
    public class LightWait
    {
        public float delay;
        public LightBulb light;
        public bool turnOn = true;
    }

    void OnEnable()
    {
        door.OnOpenStart += OpenStart;
        door.OnCloseStart += CloseStart;
    }

    /// <summary>
    /// Transient start states follow the Door's own snapping: Closing and Paused use the close
    /// list, and Oppening uses the open list.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;

        switch (door.startState)
        {
            case Door.State.Closing:
            case Door.State.Closed:
            case Door.State.Paused:
                StartCoroutine(CloseStartCoroutine(true));
                break;
            case Door.State.Open:
            case Door.State.Oppening:
                StartCoroutine(OpenStartCoroutine(true));
                break;
        }
    }

    void OnDisable()
    {
        door.OnOpenStart -= OpenStart;
        door.OnCloseStart -= CloseStart;
    }

    public void OpenStart()
    {
        StartCoroutine(OpenStartCoroutine());
    }

    public void CloseStart()
    {
        StartCoroutine(CloseStartCoroutine());
    }

    /// <summary>
    /// With instant true, every delay is skipped and Turn receives false as its second argument, so
    /// the whole list is applied in one frame.
    /// </summary>
    public IEnumerator OpenStartCoroutine(bool instant = false)
    {
        for (int i = 0; i < lightAnimationOpen.Count; i++)
        {
            if (!instant && lightAnimationOpen[i].delay > 0)
            {
                yield return new WaitForSeconds(lightAnimationOpen[i].delay);
            }
            lightAnimationOpen[i].light.Turn(lightAnimationOpen[i].turnOn, !instant);
        }
    }
    public IEnumerator CloseStartCoroutine(bool instant = false)
    {
        for (int i = 0; i < lightAnimationClose.Count; i++)
        {
            if (!instant && lightAnimationClose[i].delay > 0)
            {
                yield return new WaitForSeconds(lightAnimationClose[i].delay);
            }
            lightAnimationClose[i].light.Turn(lightAnimationClose[i].turnOn, !instant);
        }
    }
}
