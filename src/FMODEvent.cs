/*
 * Holds an FMOD event reference with a set of parameter presets that can be written onto a running
 * event instance.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using UnityEngine;

[Serializable]
public class FMODEvent
{
    public EventReference Event;
    public ParamReferece[] Params = new ParamReferece[0];

    [Serializable]
    public class ParamReferece
    {
        public string Name;
        public float ValueFloat;
        public string ValueLabel;
        public PARAMETER_ID ID;

        /// <summary>
        /// Sets the parameter by label when ValueLabel is non-empty, otherwise by ValueFloat; the
        /// false argument keeps the parameter's seek speed applied.
        /// </summary>
        public FMOD.RESULT setTo(FMOD.Studio.EventInstance instance)
        {
            if (isNumber)
            {
                return instance.setParameterByName(Name, ValueFloat, false);
            }
            else
            {
                return instance.setParameterByNameWithLabel(Name, ValueLabel, false);
            }
        }

        public bool isLabel => !String.IsNullOrEmpty(ValueLabel);
        public bool isNumber => !isLabel;
    }
}
