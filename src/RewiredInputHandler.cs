/*
 * Supplies character input from the Rewired player named MainPlayer and lets other behaviours
 * switch it off. Each DisableControl adds its sender to a list, each EnableControl removes one
 * entry, and the component is enabled only while the list is empty. Enabling fetches the player
 * and turns on the default maps, while disabling leaves just the Extras maps. While disabled,
 * every getter returns zero or false.
 */
using DV.Events;
using Lightbug.CharacterControllerPro.Implementation;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewiredInputHandler : InputHandler
{

    public static string MainPlayerName = "MainPlayer";
    public static int MOVE_H_ID = 4;
    public static int MOVE_V_ID = 5;
    [SerializeField]
    protected string Map = "";
    public VoidGameEvent DisableControlEvent, EnableControlEvent;
    /// <summary>
    /// Duplicates are allowed: a sender that disables twice must enable twice.
    /// </summary>
    List<MonoBehaviour> sendersDisabling = new List<MonoBehaviour>(5);
    Player player;
    bool justEnabled = false;
    Func<string, bool> functionDown, function;
    private void Awake()
    {
        DisableControlEvent.AddListener(this, OnDisableControl);
        EnableControlEvent.AddListener(this, OnEnableControl);
    }

    private void Start()
    {
    
    }

    public void PassStateTo(RewiredInputHandler other)
    {
        // Appends rather than replaces, so the other handler keeps its own disablers as well.
        if (other.sendersDisabling == null) other.sendersDisabling = new List<MonoBehaviour>();
        for (int i = 0; i < sendersDisabling.Count; i++)
        {
            other.sendersDisabling.Add(sendersDisabling[i]);
        }
        other.UpdateControlStatus();
    }

    public void EnableControl(MonoBehaviour behaviour)
    {
        sendersDisabling.Remove(behaviour);
        UpdateControlStatus();
    }

    void UpdateControlStatus()
    {
        // When this changes, Unity runs OnEnable or OnDisable, which switch the Rewired maps.
        enabled = sendersDisabling.Count == 0;
    }

    public void EnableControlDelayed(MonoBehaviour behaviour, float delay)
    {
        StartCoroutine(EnableControlDelayedCoroutine(behaviour, delay));
    }

    IEnumerator EnableControlDelayedCoroutine(MonoBehaviour behaviour, float delay)
    {
        yield return new WaitForSeconds(delay);
        EnableControl(behaviour);
    }

    public void DisableControl(MonoBehaviour behaviour)
    {
        // A null sender is not recorded, but the status is still refreshed.
        if (behaviour != null) sendersDisabling.Add(behaviour);
        UpdateControlStatus();
    }

    bool OnEnableControl(DV.Events.Context ctx, DV.Events.Void payload)
    {
        EnableControl(ctx.sender);
        return false;
    }

    bool OnDisableControl(DV.Events.Context ctx, DV.Events.Void payload)
    {
        DisableControl(ctx.sender);
        return false;
    }

    public void SetMapToDefault()
    {
        ChangeMapTo(Map);
    }

    /// <summary>
    /// Disabling all maps first leaves exactly the Extras, Default and requested categories active,
    /// all with the Default layout; player must already have been fetched in OnEnable.
    /// </summary>
    public void ChangeMapTo(string map)
    {
        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
        player.controllers.maps.SetMapsEnabled(true, "Default", "Default");
        player.controllers.maps.SetMapsEnabled(true, map, "Default");
    }

    protected void OnEnable()
    {
        if (ReInput.isReady)
        {
            player = ReInput.players.GetPlayer(MainPlayerName);
            SetMapToDefault();
            // justEnabled is cleared by the first true GetBool reading.
            justEnabled = true;
        }
    }

    protected void OnDisable()
    {
        if (ReInput.isReady)
        {
            if (player == null) player = ReInput.players.GetPlayer(MainPlayerName);
            player.controllers.maps.SetAllMapsEnabled(false);
            player.controllers.maps.SetMapsEnabled(true, "Extras", "Default");
        }
    }


    public override float GetFloat(string actionName)
    {
        if (!enabled) return 0f;

        return player.GetAxis(actionName);
    }

    public override bool GetBool(string actionName)
    {
        if (!enabled) return false;

        string name = actionName;
        bool input_value = false;
        // Direction names map to one axis: left and down read its negative button, right and up
        // its positive button; other names pass through unchanged.
        switch(actionName)
        {
            case "left":
                input_value = true;
                name = "move_h"; 
                break;
            case "down":
                input_value = true;
                name = "move_v";
                break;
            case "right":
                name = "move_h";
                break;
            case "up":
                name = "move_v";
                break;
        }

        // While justEnabled is set, the result matches the normal lookup below, and the first true
        // reading also clears the flag.
        if(justEnabled)
        {
            if (input_value && player.GetNegativeButton(name) || !input_value && player.GetButton(name))
            {
              
                justEnabled = false;
                return true;
            }
            return false;
        }

        if (input_value)
            return player.GetNegativeButton(name);
        return player.GetButton(name);
    }

    public override Vector2 GetVector2(string actionName)
    {
        if (!enabled) return Vector2.zero;

        // The axes always come from ids MOVE_H_ID and MOVE_V_ID, whatever actionName is.
        Vector2 vector = player.GetAxis2D(MOVE_H_ID, MOVE_V_ID);

        // Per-axis dead zone: (0.2, 0.9) becomes (0, 0.9); for movement, upward y is then dropped,
        // giving (0, 0).
        if (Mathf.Abs(vector.y) < 0.25f) vector.y = 0f;
        if (Mathf.Abs(vector.x) < 0.25f) vector.x = 0f;

        switch (actionName)
        {
            case "movement":
                if (vector.y > 0f) vector.y = 0f;
                break;

            default:
                break;

        }
        return vector;
    }
}
