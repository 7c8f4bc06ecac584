/*
 * Holds pair objects in CollectionBase's InnerList with typed add and index access, and finds
 * pairs by their first element through a linear scan in list order.
 */
using System;
using System.Collections;
using torrirex.utils;


namespace torrirex.utils
{
    [Serializable()]
    public class pair_collection : CollectionBase
    {
        /// <summary>
        /// Adds straight to InnerList, so CollectionBase's OnInsert and OnValidate hooks do not
        /// run.
        /// </summary>
        public void Add(pair pair)
        {
            InnerList.Add(pair);
        }

        public pair this[int index]
        {
            get { return (pair)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        /// <summary>
        /// Returns the first match, or null when none is found.
        /// </summary>
        public pair find_by_first(object first)
        {
            foreach (pair p in this)
            {
                if (object.Equals(p.first, first))
                    return p;
            }

            return null;
        }
        
        /// <summary>
        /// Uses the same scan as find_by_first. object.Equals treats two nulls as equal, so a null
        /// argument matches a pair whose first is null.
        /// </summary>
        public bool contains_first(object first)
        {
            foreach (pair p in this)
            {
                if (object.Equals(p.first, first))
                    return true;
            }

            return false;
        }
    }


}
