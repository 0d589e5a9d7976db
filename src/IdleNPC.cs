/*
 * Keeps an NPC's sprite facing a player. It switches the flipper to objective mode and, every 0.3
 * seconds while enabled, points it at one player from the set; with no player it waits and tries
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

public class IdleNPC : MonoBehaviour
{
    public Animator animator;
    public Sprite2DFlipper spriteFlipper;
    public CharacterActorRuntimeSet players;

    protected void OnEnable()
    {
        StartCoroutine(LookAtPlayer());
    }

    IEnumerator LookAtPlayer()
    {
        var wait = new WaitForSeconds(0.3f);

        spriteFlipper.facingDetectionMode = Sprite2DFlipper.FacingDetectionMode.FaceObjective;

        while (enabled)
        {
            var player = players.getOne();

            if (player == null)
            {
                yield return wait;
                continue;
            }

            Transform playerTransform = player.transform;
            spriteFlipper.faceObjective = playerTransform;
            
            yield return wait;
        }
    }
}
