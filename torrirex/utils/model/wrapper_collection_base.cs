/*
 * Wraps any IList and forwards each list operation to it, adding element-wise value equality. The
 * parameterless constructor starts with an empty ArrayList, and the inner_list setter swaps the
 * backing list but rejects null. Most IList and ICollection members are implemented explicitly, so
 * code holding the class type sees only Count, RemoveAt, Clear and enumeration.
 */
using System;
using System.Collections;


namespace torrirex.utils.model
{
    [Serializable]
    public class wrapper_collection_base : IList
    {
        public wrapper_collection_base()
            : this(new ArrayList())
        {
        }

        public wrapper_collection_base(IList inner_list)
        {
            inner_list_ = inner_list;
        }

        public virtual IList inner_list
        {
            get { return inner_list_; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                inner_list_ = value;
            }
        }

        public int Count { get { return inner_list_.Count; } }
        public void RemoveAt(int index) { inner_list_.RemoveAt(index); }
        public void Clear() { inner_list_.Clear(); }
        public IEnumerator GetEnumerator() { return inner_list_.GetEnumerator(); }

        /// <summary>
        /// Two null references compare equal, and a null and a non-null compare unequal; otherwise
        /// Equals decides.
        /// </summary>
        public static bool operator ==(wrapper_collection_base lhs, wrapper_collection_base rhs)
        {
            if ((object)lhs != null)
                return lhs.Equals(rhs);
            return ((object)rhs == null);
        }

        public static bool operator !=(wrapper_collection_base lhs, wrapper_collection_base rhs)
        {
            if ((object)lhs != null)
                return !lhs.Equals(rhs);
            return !((object)rhs == null);
        } 
	
	    /// <summary>
	    /// Equal when obj is a wrapper_collection_base with the same Count whose elements match
	    /// pairwise by Equals, in order, with nulls at the same index counting as a match. Example:
	    /// [1, null] equals [1, null], but [null] and [1] differ at index 0.
	    /// </summary>
	    public override bool Equals(object obj)
	    {
		    if (obj == null)
			    return false ;

            wrapper_collection_base rhs = obj as wrapper_collection_base ;
		    if (rhs == null || Count != rhs.Count)
			    return false ;
		    for (int i = 0; i<Count; ++i)
		    {
			    // An index where both sides are null is skipped. The inner check rejects a null on
			    // only one side before Equals is called on a non-null element.
			    if (inner_list[i] != null || rhs.inner_list[i] != null)
			    {
				    if (inner_list[i] == null || rhs.inner_list[i] == null)
					    return false;
				    if (!inner_list[i].Equals(rhs.inner_list[i]))
					    return false ;
			    }
		    }
		    return true ;
	    }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        bool IList.IsReadOnly { get { return inner_list_.IsReadOnly; } }
        object IList.this[int index] { get { return inner_list_[index]; } set { inner_list_[index] = value; } }
        void IList.Insert(int index, object value) { inner_list_.Insert(index, value); }
        void IList.Remove(object value) { inner_list_.Remove(value); }
        bool IList.Contains(object value) { return inner_list_.Contains(value); }
        int IList.IndexOf(object value) { return inner_list_.IndexOf(value); }
        int IList.Add(object value) { return inner_list_.Add(value); }
        bool IList.IsFixedSize { get { return inner_list_.IsFixedSize; } }

        bool ICollection.IsSynchronized { get { return inner_list_.IsSynchronized; } }
        void ICollection.CopyTo(Array array, int index) { inner_list_.CopyTo(array, index); }
        object ICollection.SyncRoot { get { return inner_list_.SyncRoot; } }


        private IList inner_list_ = null;
    }
}
