/*
 * Writes log lines to the console. Each line is indented by its thread's depth times a shared
 * indent width, and a replaceable formatter lays out the text.
 */
using System;
using System.Threading;

namespace torrirex.logging
{
    public class console_output_handler : IHandler, IDisposable
    {
        public console_output_handler() 
        {
            formatter = new console_output_formatter();
        }

        void IHandler.log(LoggingLevel logging_level, string subsystem, string message)
        {
            // With indent_size 4 and a thread depth of 2, the formatter receives 8 and the text
            // gets 8 leading spaces.
            Console.WriteLine(formatter.format_message(logging_level, subsystem, message, indent_.Value * indent_size));
        }

        void IHandler.indent(int indent)
        {
            indent_.Value += indent;
            // Depth is clamped at zero, so unmatched negative calls do not build up a deficit that
            // later positive calls must repay.
            if (indent_.Value < 0) indent_.Value = 0;
        }

        int IHandler.indent_size
        {
            get
            {
                return indent_size;
            }
            set
            {
                Interlocked.Exchange(ref indent_size, value);
            }
        }

        public logging_handler_formatter_interface formatter { get; set; }

        /// <summary>
        /// Each handler keeps its own depth, one for each thread.
        /// </summary>
        protected readonly ThreadLocal<int> indent_ = new ThreadLocal<int>();
        protected int indent_size = 4;
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }

    public class console_output_formatter : logging_handler_formatter_interface
    {
        public string format_message(LoggingLevel logging_level, string subsystem, string text, int indent)
        {
            // The subsystem is left-aligned in a 40-character column. Padding the text to its
            // length plus indent adds exactly indent spaces before it.
            return string.Format("{0,-40} {1}", subsystem, text.PadLeft(text.Length + indent));
        }
    }
}
