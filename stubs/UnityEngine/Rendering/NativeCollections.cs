// Stand-in for Unity.Collections NativeArray<T>, NativeSlice<T> and Allocator (the engine's native
// memory is not available here): plain managed arrays with the same members.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IEnumerable<T>, IDisposable where T : struct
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

        public void Dispose() => buffer = null;

        public void CopyFrom(T[] array) => Array.Copy(array, Checked(), Length);

        public void CopyTo(T[] array) => Array.Copy(Checked(), array, Length);

        public T[] ToArray() => (T[])Checked().Clone();

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Checked()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeSlice<T> : IEnumerable<T> where T : struct
    {
        readonly T[] buffer;
        readonly int start;
        readonly int length;

        public NativeSlice(NativeArray<T> array) : this(array, 0, array.Length) { }

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > array.Length) throw new ArgumentOutOfRangeException(nameof(start));
            buffer = array.buffer;
            this.start = start;
            this.length = length;
        }

        public static implicit operator NativeSlice<T>(NativeArray<T> array) => new NativeSlice<T>(array);

        public int Length => length;

        public T this[int index]
        {
            get => buffer[start + Check(index)];
            set => buffer[start + Check(index)] = value;
        }

        int Check(int index) => index >= 0 && index < length ? index : throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");

        public T[] ToArray()
        {
            var result = new T[length];
            if (length > 0) Array.Copy(buffer, start, result, 0, length);
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < length; i++) yield return buffer[start + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
