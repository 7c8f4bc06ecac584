/*
 * Extension helpers for adding to collections and for slicing sequences from the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torrirex.utils
{
    public static class collection_tools
    {
        public static void add_not_null<T>(this ICollection<T> collection, T obj)
        { 
            if(obj != null )
                collection.Add(obj);
        }

        public static void add_all<T>(this ICollection<T> collection, params T[] elements)
        {
            // The cast selects the IEnumerable overload. Without it the array would bind back to
            // this params overload and recurse.
            add_all<T>(collection, (IEnumerable<T>)elements);
        }

        public static void add_all<T>(this ICollection<T> collection, IEnumerable<T> elements)
        {
            foreach (var element in elements)
                collection.Add(element);
        }

        public static int IndexOf<T>(this IEnumerable<T> collection, T obj)
        {
            // Copies the whole sequence into a list first, and returns -1 when obj is absent.
            return collection.ToList().IndexOf(obj);
        }

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> collection, int count)
        {
            // Enumerates the source twice. With 5 items, TakeLast(2) skips 3 and yields the last
            // 2. A count above the length skips a negative number, which yields everything.
            return collection.Skip(collection.Count() - count);
        }

        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> collection, int count)
        {
            // With 5 items, SkipLast(2) takes 3. A count above the length takes none.
            return collection.Take(collection.Count() - count);
        }

        public static IEnumerable<T> With<T>(this IEnumerable<T> collection, T element)
        {
            return collection.Concat(new T[] { element });
        }
    }
}
