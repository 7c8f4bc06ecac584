using System.Collections;


// Implementation of Seq object

namespace torrirex.utils.sequences
{
    /// <summary>
    /// Lazy sequence that runs each input element through check and yields only results that are
    /// not no_result.
    /// </summary>
    public abstract class base_seq : IEnumerable
    {
        public IEnumerable input_sequence_;

        /// <summary>
        /// Sentinel compared by reference, so null can still be a real element.
        /// </summary>
        public static object no_result = new object();

        
        public IEnumerator GetEnumerator()
        {
            return new enumerator(this);
        }

        // Returns either element of original sequence or no_result if no such element exist
        // Returned value is result of transformation o
        public abstract object check(object o);


        public base_seq(IEnumerable input_sequence)
        {
            input_sequence_ = input_sequence;
        }
    }
}
