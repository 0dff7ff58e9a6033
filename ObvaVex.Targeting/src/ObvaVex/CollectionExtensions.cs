using System;
using System.Collections.Generic;

namespace ObvaVex
{
    /// <summary>Extension methods of arrays and sequences.</summary>
    public static class CollectionExtensions
    {
        /// <summary>Runs the action on each item of the sequence.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        /// <summary>Gets a copy of a part of the array.</summary>
        /// <param name="array">Source array.</param>
        /// <param name="start">Index of the first item.</param>
        /// <param name="length">Number of items; the rest of the array when null.</param>
        public static T[] Slice<T>(this T[] array, int start, int? length = null)
        {
            int count = length ?? array.Length - start;
            T[] result = new T[count];
            Array.Copy(array, start, result, 0, count);
            return result;
        }
    }
}
