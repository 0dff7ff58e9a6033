using System;
using System.Collections.Generic;

namespace ObvaVex
{
    /// <summary>Extension methods of sequences.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>Gets the index of the first item that matches, -1 when none does.</summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> match)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (match(item))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>Gets the index of the first item equal to the one given, -1 when none is.</summary>
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            return items.IndexOf(other => EqualityComparer<T>.Default.Equals(other, item));
        }
    }
}
