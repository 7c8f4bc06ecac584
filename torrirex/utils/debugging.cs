using System.Collections.Generic;
using System.Diagnostics;

namespace torrirex.utils
{
    public static class debugging
    {
        /// <summary>
        /// The frames of the trace, innermost first.
        /// </summary>
        public static IEnumerable<StackFrame> iterate_stack(StackTrace st)
        {
            for (int i = 0; i < st.FrameCount; ++i)
                yield return st.GetFrame(i);
        }
    }
}
