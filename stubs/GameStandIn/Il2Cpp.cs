// Stand-in for Il2CppInterop.Runtime and Il2CppSystem: plain .NET objects with a pointer of
// their own, arrays and collections that wrap the .NET ones. Only what the plug-ins call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long next;
        /// <summary>
        /// Pointers in this stub come from a counter in steps of 16 and address no memory, whereas
        /// in Il2CppInterop Pointer is the address of a native IL2CPP object.
        /// </summary>
        internal static IntPtr NewPointer() => new IntPtr(Interlocked.Increment(ref next) * 16);

        public IntPtr Pointer { get; }

        public Il2CppObjectBase() { Pointer = NewPointer(); }
        public Il2CppObjectBase(IntPtr pointer) { Pointer = pointer == IntPtr.Zero ? NewPointer() : pointer; }

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        protected readonly T[] items;
        public Il2CppArrayBase(T[] items) { this.items = items ?? Array.Empty<T>(); }
        public int Length => items.Length;
        public T this[int i] { get => items[i]; set => items[i] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public static implicit operator T[](Il2CppArrayBase<T> a) => a?.items;
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(T[] items) : base(items) { }
        public static implicit operator Il2CppReferenceArray<T>(T[] a) => new(a);
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppStructArray(T[] items) : base(items) { }
        public static implicit operator Il2CppStructArray<T>(T[] a) => new(a);
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>Types made in managed code become game types; the stand-in only notes them.</summary>
    public static class ClassInjector
    {
        private static readonly HashSet<System.Type> registered = new();
        public static void RegisterTypeInIl2Cpp(System.Type t) => registered.Add(t);
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase { }

    public class Type : Object
    {
        public Type(System.Type t) { Managed = t; }
        public System.Type Managed { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Il2CppSystem.Object, IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> inner;
        public List() { inner = new(); }
        public List(IEnumerable<T> items) { inner = new(items); }
        public int Count => inner.Count;
        public T this[int i] { get => inner[i]; set => inner[i] = value; }
        public void Add(T item) => inner.Add(item);
        public bool Remove(T item) => inner.Remove(item);
        public void RemoveAt(int i) => inner.RemoveAt(i);
        public bool Contains(T item) => inner.Contains(item);
        public void Clear() => inner.Clear();
        public IEnumerator<T> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }

    public class Dictionary<TKey, TValue> : Il2CppSystem.Object, IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> inner = new();
        public int Count => inner.Count;
        public TValue this[TKey key] { get => inner[key]; set => inner[key] = value; }
        public void Add(TKey key, TValue value) => inner.Add(key, value);
        public bool ContainsKey(TKey key) => inner.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => inner.TryGetValue(key, out value);
        public void Clear() => inner.Clear();
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }
}
