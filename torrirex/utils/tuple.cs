/*
 * Read-only positional wrapper over an object array; an index outside 0..length-1 throws
 * IndexOutOfRangeException.
 */
using System;

namespace torrirex.utils
{
    [Serializable]
    public class tuple
    {
        private object[] data_;

        public tuple(params object[] data)
        {
            data_ = data;
        }

        public object this[int index]
        {
            get { return data_[index]; }
        }

        public int length
        {
            get { return data_.Length; }
        }
    }
}
