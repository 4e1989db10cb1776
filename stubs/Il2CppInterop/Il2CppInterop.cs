// Stand-in for Il2CppInterop: the base of every engine object, with a distinct native pointer
// each, and the struct array the engine's calls take, over a managed array.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next = 0x10000;
        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Add(ref _next, 16));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : unmanaged
    {
        private readonly T[] _items;
        public Il2CppStructArray(T[] items) { _items = items; }
        public int Length => _items.Length;
        public T this[int i] { get => _items[i]; set => _items[i] = value; }
        public T[] ToArray() => (T[])_items.Clone();
    }
}
