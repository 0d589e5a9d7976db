// Stand-in for Rewired's hardware joystick map assets (Rewired.Data.Mapping), not available here:
// data naming a joystick model by its hardware GUID and the templates it implements.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    public class HardwareJoystickMap : ScriptableObject
    {
        /// <summary>The hardware type GUID of the joystick model.</summary>
        public Guid Guid;

        /// <summary>The templates (e.g. a generic gamepad) the model implements.</summary>
        public List<Guid> TemplateGuids = new List<Guid>();
    }
}
