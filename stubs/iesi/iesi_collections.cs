// Stand-in for the non-generic ISet and HybridSet of Iesi.Collections 1.x-3.x, which no registry serves
// (4.x dropped them), with only the members wrapper_set_base calls. HybridSet keeps its elements in a
// HybridDictionary, a list while small and a hash table when it grows.
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Iesi.Collections
{
    public interface ISet : ICollection, ICloneable
    {
        ISet Union(ISet a);
        ISet Intersect(ISet a);
        ISet Minus(ISet a);
        ISet ExclusiveOr(ISet a);
        bool Contains(object o);
        bool ContainsAll(ICollection c);
        bool Add(object o);
        bool AddAll(ICollection c);
        bool Remove(object o);
        bool RemoveAll(ICollection c);
        bool RetainAll(ICollection c);
        void Clear();
        bool IsEmpty { get; }
    }

    /// <summary>
    /// The set operations return new sets and leave both operands as they are.
    /// </summary>
    public class HybridSet : ISet
    {
        private readonly HybridDictionary items_ = new HybridDictionary();

        public ISet Union(ISet a)
        {
            var res = (HybridSet)Clone();
            res.AddAll(a);
            return res;
        }

        public ISet Intersect(ISet a)
        {
            var res = (HybridSet)Clone();
            res.RetainAll(a);
            return res;
        }

        public ISet Minus(ISet a)
        {
            var res = (HybridSet)Clone();
            res.RemoveAll(a);
            return res;
        }

        public ISet ExclusiveOr(ISet a)
        {
            return Union(a).Minus(Intersect(a));
        }

        public bool Contains(object o) { return items_.Contains(o); }

        public bool ContainsAll(ICollection c)
        {
            foreach (object o in c)
                if (!Contains(o))
                    return false;
            return true;
        }

        public bool Add(object o)
        {
            if (Contains(o))
                return false;
            items_.Add(o, null);
            return true;
        }

        public bool AddAll(ICollection c)
        {
            bool changed = false;
            foreach (object o in c)
                changed |= Add(o);
            return changed;
        }

        public bool Remove(object o)
        {
            bool had = Contains(o);
            items_.Remove(o);
            return had;
        }

        public bool RemoveAll(ICollection c)
        {
            bool changed = false;
            foreach (object o in c)
                changed |= Remove(o);
            return changed;
        }

        public bool RetainAll(ICollection c)
        {
            var keep = new ArrayList(c);
            bool changed = false;
            foreach (object o in new ArrayList(items_.Keys))
                if (!keep.Contains(o))
                    changed |= Remove(o);
            return changed;
        }

        public void Clear() { items_.Clear(); }
        public bool IsEmpty { get { return items_.Count == 0; } }
        public void CopyTo(Array array, int index) { items_.Keys.CopyTo(array, index); }
        public int Count { get { return items_.Count; } }
        public object SyncRoot { get { return items_.SyncRoot; } }
        public bool IsSynchronized { get { return false; } }
        public IEnumerator GetEnumerator() { return items_.Keys.GetEnumerator(); }
        public object Clone()
        {
            var res = new HybridSet();
            res.AddAll(this);
            return res;
        }
    }
}
