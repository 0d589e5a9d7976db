/*
 * Forwards the open and close commands to every Door in doors, in list order, so one event can
 * drive several doors together.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoorProxy : MonoBehaviour
{
    public List<Door> doors;

    public void Open()
    {
        for (int i = 0; i < doors.Count; i++)
        {
            doors[i].Open();
        }
    }

    public void OpenInstant()
    {
        for (int i = 0; i < doors.Count; i++)
        {
            doors[i].OpenInstant();
        }
    }

    public void CloseInstant()
    {
        for (int i = 0; i < doors.Count; i++)
        {
            doors[i].CloseInstant();
        }
    }

    public void Close()
    {
        for (int i = 0; i < doors.Count; i++)
        {
            doors[i].Close();
        }
    }
}
