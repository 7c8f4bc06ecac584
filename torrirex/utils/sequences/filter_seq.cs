/*
 * A base_seq that keeps each element for which the predicate is true, returning it unchanged, and
 * returns the no_result sentinel otherwise.
 */
using System.Collections;


// Implementation of Seq object

namespace torrirex.utils.sequences
{
    public class filter_seq : base_seq
    {
        private predicate<object> predicate_;

        public filter_seq(IEnumerable s, predicate<object> predicate) : base(s)
        {
            predicate_ = predicate;
        }

        public override object check(object o)
        {
            if (!predicate_(o))
            {
                return base_seq.no_result;
            }

            return o;
        }
    }


}
