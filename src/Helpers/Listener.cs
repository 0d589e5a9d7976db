/*
 * Creates a listener only when the reference is null, and disposes one if present, always
 * resetting the reference to default afterwards.
 */
using System;

namespace Helpers
{
    public static class Listener
    {
        public static void Create<T>(ref T listener) where T : new()
        {
            if (listener == null)
            {
                listener = new T();

            }
        }

        public static void Dispose<T>(ref T listener) where T : IDisposable
        {
            if (listener != null)
            {
                listener.Dispose();
            }
            listener = default(T);
        }
    }
}
