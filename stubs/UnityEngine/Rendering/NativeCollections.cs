// Stand-in for Unity.Collections NativeArray<T>, NativeSlice<T> and Allocator (the engine's native
// memory is not available here): plain managed arrays with the same members.
using System;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, Persistent = 4 }

    public struct NativeArray<T> where T : struct
    {
        internal T[] buffer;

        public NativeArray(int length, Allocator allocator)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            buffer = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            buffer = (T[])array.Clone();
        }

        public int Length => buffer?.Length ?? 0;

        public bool IsCreated => buffer != null;

        public T this[int index]
        {
            get => Checked()[index];
            set => Checked()[index] = value;
        }

        T[] Checked() => buffer ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
    }

    /// <summary>A whole NativeArray seen as a slice; src reads its length and copies it out.</summary>
    public struct NativeSlice<T> where T : struct
    {
        readonly NativeArray<T> array;

        public NativeSlice(NativeArray<T> array) => this.array = array;

        public static implicit operator NativeSlice<T>(NativeArray<T> array) => new NativeSlice<T>(array);

        public int Length => array.Length;

        /// <summary>Copies the slice into an array of the same length.</summary>
        public void CopyTo(NativeArray<T> array) => this.array.buffer.CopyTo(array.buffer, 0);
    }
}
