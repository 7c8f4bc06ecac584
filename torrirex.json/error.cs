/*
 * Exception whose message is formatted from a composite format string.
 */
using System;

namespace torrirex.json
{
    public class error : Exception
    {
        /// <summary>
        /// A placeholder beyond args makes String.Format throw FormatException instead.
        /// </summary>
        public error(string format, params object[] args) :
            base(String.Format(format, args))
        {
        }
    }
}
