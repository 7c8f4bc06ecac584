/*
 * Lazily walks a base_seq's input and yields only those results of check that are not the
 * no_result sentinel.
 */
using System.Collections;

// Implementation of Seq object

namespace torrirex.utils.sequences
{
    public class enumerator : IEnumerator
    {
        private IEnumerator input_enumerator_;
        private base_seq seq_;

        private object current_;

        /// <summary>
        /// Does nothing, so a pass cannot be restarted; GetEnumerator gives a new one.
        /// </summary>
        public void Reset()
        {}

        public object Current
        {
            get { return current_;}
        }

        public bool MoveNext()
        {
            // Skips every element that check rejects; the sentinel is compared by reference, so
            // null results are still yielded.
            while (input_enumerator_.MoveNext())
            {
                current_ = seq_.check(input_enumerator_.Current);
                if (current_ != base_seq.no_result)
                {
                    return true;
                }
            }

            return false;
        }

        public enumerator(base_seq seq)
        {
            seq_ = seq;
            input_enumerator_ = seq_.input_sequence_.GetEnumerator();
        }
    }
}
