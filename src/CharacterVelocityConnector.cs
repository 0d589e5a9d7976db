/*
 * Copies the velocity of the actor returned by Players.getOne onto each destination actor once per
 * Connect call, and Disconnect zeroes them; neither keeps them in sync between calls.
 */
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class CharacterVelocityConnector : MonoBehaviour
{
    public List<CharacterActor> Destination;
    public CharacterActorRuntimeSet Players;


    public void Connect()
    {
        var actor = Players.getOne();
        for(int i=0;i<Destination.Count;i++)
        {
            Destination[i].Velocity = actor.Velocity;
        }
    }

    public void Disconnect()
    {
        for(int i = 0; i < Destination.Count; i++)
        {
            Destination[i].Velocity = Vector2.zero;
        }
    }
}
