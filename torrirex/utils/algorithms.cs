using System;
using System.Collections;
using System.Collections.Generic;

namespace torrirex.utils
{
    public static class algorithms
    {
        public static IEnumerable<B> map<A, B>(IEnumerable<A> values, mapper<A, B> f)
        {
            var res = new List<B>();
            foreach (A a in values)
                res.Add(f(a));
            return res;
        }

        /// <summary>
        /// An array of element_type holding f of each value.
        /// </summary>
        public static Array map(IEnumerable values, mapper f, Type element_type)
        {
            var res = new ArrayList();
            foreach (object o in values)
                res.Add(f(o));
            return res.ToArray(element_type);
        }

        public static O fold<I, O>(accumulate<I, O> f, IEnumerable values, O init)
        {
            foreach (I value in values)
                f(init, value);
            return init;
        }

        /// <summary>
        /// The elements of a, then those of b that a lacks.
        /// </summary>
        public static T[] array_union_array<T>(T[] a, T[] b)
        {
            var res = new List<T>(a);
            foreach (T t in b)
                if (!res.Contains(t))
                    res.Add(t);
            return res.ToArray();
        }
    }
}
