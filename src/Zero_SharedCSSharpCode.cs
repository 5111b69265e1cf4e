/*
 * Shared helpers: enum value listing, a process-wide random source, and two static pools that
 * reuse the instances handed back, one for lists and one for objects by type.
 */
using System;
using System.Collections.Generic;

namespace Zero_SharedCSSharpCode
{
    public static class EnumHelper<T> where T : struct, Enum
    {
        public static T[] GetValues() => Enum.GetValues<T>();
    }

    public static class RandWrapper
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// An empty list throws, because Next(0) gives 0 and index 0 is out of range.
        /// </summary>
        public static T Random<T>(IList<T> list) => list[random.Next(list.Count)];

        public static float Random(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    // A list taken from a pool on OnEnter and given back on OnExit.
    public struct CachedValue_Lists<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public List<T> List { get; private set; }

        public T this[int index]
        {
            get => List[index];
            set => List[index] = value;
        }

        public void OnEnter(int capacity)
        {
            // Clear is needed because a pooled list still holds the items it had when it was
            // pushed back; the capacity applies only to new lists.
            List = pool.Count > 0 ? pool.Pop() : new List<T>(capacity);
            List.Clear();
        }

        public void Add(T item) => List.Add(item);

        public void OnExit()
        {
            // Any reference kept to List goes back into the pool with it and may be handed out by
            // the next OnEnter.
            pool.Push(List);
            List = null;
        }
    }

    public static class ObjectPoolingSystem
    {
        private static readonly Dictionary<Type, Stack<object>> pools = new Dictionary<Type, Stack<object>>();

        public static T GetInstance<T>() where T : class, new()
        {
            // A type is pooled only after an instance of it has been returned; until then each
            // call allocates.
            return pools.TryGetValue(typeof(T), out var pool) && pool.Count > 0 ? (T)pool.Pop() : new T();
        }

        public static void ReturnInstance(object instance)
        {
            if (!pools.TryGetValue(instance.GetType(), out var pool))
            {
                pools[instance.GetType()] = pool = new Stack<object>();
            }
            pool.Push(instance);
        }
    }
}
