// Stand-in for the FMOD for Unity integration (namespace FMODUnity), not available here: event
// references, the RuntimeManager that creates event instances and hands out buses and banks, the
// helpers of RuntimeUtils, the StudioListener component and the [BankRef] attribute. The audio device
// is a plain stand-in (see FMODStandIn); nothing is heard.
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>A serialized reference to an event: its GUID, and its path for readability.</summary>
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    public static class RuntimeManager
    {
        public static EventInstance CreateInstance(EventReference eventReference)
            => FMODStandIn.Create(eventReference.Guid, eventReference.Path);

        public static EventInstance CreateInstance(GUID guid) => FMODStandIn.Create(guid, null);

        public static FMOD.Studio.System StudioSystem => default(FMOD.Studio.System);

        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("FMOD bus path is empty", nameof(path));
            return new Bus { path = path };
        }

        /// <summary>A bank of the project (every named bank is there); no name throws BankLoadException.</summary>
        public static Bank GetBank(string bankName)
        {
            if (string.IsNullOrEmpty(bankName)) throw new BankLoadException(bankName, "bank not found");
            return new Bank { name = bankName };
        }

        public static bool AnySampleDataLoading() => FMODStandIn.AnyLoading();

        /// <summary>Blocks until every bank's sample data is loaded.</summary>
        public static void WaitForAllSampleLoading() => FMODStandIn.FinishLoading();
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(Transform transform) => new ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
        };

        public static void DebugLogException(Exception e) => UnityEngine.Debug.LogException(e);
    }

    /// <summary>The listener component; the stand-in hears nothing, it only marks the listener's object.</summary>
    public class StudioListener : MonoBehaviour
    {
    }

    /// <summary>Marks a string field as a bank name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : PropertyAttribute
    {
    }

    public class BankLoadException : Exception
    {
        public BankLoadException(string path, string reason)
            : base($"[FMOD] Could not load bank '{path}': {reason}")
        {
        }
    }
}
