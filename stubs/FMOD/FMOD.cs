// Stand-in for the FMOD core API types (namespace FMOD) of FMOD for Unity, not available here: the
// GUID that names an event, vectors and 3D attributes, and the RESULT codes the calls return.
using System;

namespace FMOD
{
    /// <summary>What every FMOD call returns.</summary>
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
    }

    /// <summary>The 128-bit id of an event, as the banks store it.</summary>
    [Serializable]
    public struct GUID : IEquatable<GUID>
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public GUID(Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = BitConverter.ToInt32(b, 0);
            Data2 = BitConverter.ToInt32(b, 4);
            Data3 = BitConverter.ToInt32(b, 8);
            Data4 = BitConverter.ToInt32(b, 12);
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        public bool Equals(GUID other)
            => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;

        public override bool Equals(object obj) => obj is GUID other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);

        public static bool operator ==(GUID a, GUID b) => a.Equals(b);

        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);

        public override string ToString()
        {
            var b = new byte[16];
            BitConverter.GetBytes(Data1).CopyTo(b, 0);
            BitConverter.GetBytes(Data2).CopyTo(b, 4);
            BitConverter.GetBytes(Data3).CopyTo(b, 8);
            BitConverter.GetBytes(Data4).CopyTo(b, 12);
            return "{" + new Guid(b).ToString() + "}";
        }
    }

    [Serializable]
    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>Where a sound is and how it is oriented and moving.</summary>
    [Serializable]
    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}
