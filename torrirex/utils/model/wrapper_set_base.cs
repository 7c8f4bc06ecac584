/*
 * Wraps an Iesi.Collections ISet and passes each set member through to it; when no set is given,
 * an empty HybridSet is used. Equality is by content: two wrappers are equal when they hold the
 * same elements, and the == and != operators follow that. Set operations and Clone return the
 * inner set's own results, not new wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Iesi.Collections;

namespace torrirex.utils.model
{
    [Serializable]
    public class wrapper_set_base : Iesi.Collections.ISet
    {
        /// <summary>
        /// Public and mutable, so callers can swap the wrapped set; Equals uses it directly on both
        /// sides.
        /// </summary>
        public ISet inner_set;

        public wrapper_set_base()
            : this(new HybridSet())
        {
        }

        public wrapper_set_base(ISet d)
        {
            inner_set = d;
        }

        public IList to_list()
        {
            // Copies into a new ArrayList in the set's enumeration order; later changes to the set
            // don't affect the list.
            ArrayList l = new ArrayList();
            foreach (object o in inner_set)
            {
                l.Add(o);
            }
            return l;
        }
        #region ISet Members

        public void CopyTo(Array array, int index)
        {
            inner_set.CopyTo(array, index);
        }
        public int Count
        {
            get { return inner_set.Count; }
        }
        public object SyncRoot
        {
            get { return inner_set.SyncRoot; }
        }
        public ISet Union(ISet a)
        {
            // Returns whatever the inner set returns, which is an ISet and not a wrapper_set_base.
            return inner_set.Union(a);
        }
        public ISet Intersect(ISet a)
        {
            return inner_set.Intersect(a);
        }
        public ISet Minus(ISet a)
        {
            return inner_set.Minus(a);
        }
        public ISet ExclusiveOr(ISet a)
        {
            return inner_set.ExclusiveOr(a);
        }
        public bool Contains(object o)
        {
            return inner_set.Contains(o);
        }
        public bool ContainsAll(ICollection c)
        {
            return inner_set.ContainsAll(c);
        }
        public bool Add(object o)
        {
            return inner_set.Add(o);
        }
        public bool AddAll(ICollection c)
        {
            return inner_set.AddAll(c);
        }
        public bool Remove(object o)
        {
            return inner_set.Remove(o);
        }
        public bool RemoveAll(ICollection c)
        {
            return inner_set.RemoveAll(c);
        }
        public bool RetainAll(ICollection c)
        {
            return inner_set.RetainAll(c);
        }
        public void Clear()
        {
            inner_set.Clear();
        }
        public bool IsEmpty
        {
            get { return inner_set.IsEmpty; }
        }
        public bool IsSynchronized { get { return inner_set.IsSynchronized; } }
        public IEnumerator GetEnumerator()
        {
            return inner_set.GetEnumerator();
        }
        #endregion


        /// <summary>
        /// Perform a deep Equals comparison on this and the other object.
        /// </summary>
        public static bool operator ==(wrapper_set_base lhs, wrapper_set_base rhs)
        {
            // Cast to object so the null test doesn't call this operator again; two nulls are
            // equal and a null with a non-null is not.
            if ((object)lhs != null)
                return lhs.Equals(rhs);
            return (object)rhs == null;
        }

        /// <summary>
        /// Perform a deep Equals comparison on this and the other object.
        /// </summary>
        public static bool operator !=(wrapper_set_base lhs, wrapper_set_base rhs)
        {
            if ((object)lhs != null)
                return lhs.Equals(rhs)==false;
            return (object)rhs != null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            wrapper_set_base other = obj as wrapper_set_base;
            // Only another wrapper can be equal; a bare ISet with the same elements gives false.
            if ((object)other == null) return false;
            // Equal counts plus every element of this set being in the other set means the two
            // sets hold the same elements, since a set holds no duplicates.
            if (Count != other.Count)
                return false;
            foreach (object o in inner_set)
                if (!other.inner_set.Contains(o))
                    return false;
            
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public object Clone()
        {
            // The clone comes from the inner set, so its type is that of the inner set, not
            // wrapper_set_base.
            return inner_set.Clone();
        }
    }
}
