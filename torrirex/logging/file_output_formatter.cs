using System;

namespace torrirex.logging
{
    /// <summary>
    /// A log file line: time, level and subsystem, then the indented text; or the indented text
    /// alone when show_only_message is set.
    /// </summary>
    public class file_output_formatter : logging_handler_formatter_interface
    {
        private readonly bool show_only_message_;

        public file_output_formatter(bool show_only_message)
        {
            show_only_message_ = show_only_message;
        }

        public string format_message(LoggingLevel logging_level, string subsystem, string text, int indent)
        {
            string indented = new string(' ', Math.Max(0, indent)) + text;
            if (show_only_message_)
                return indented;
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} {2,-30} {3}", DateTime.Now, logging_level, subsystem, indented);
        }
    }
}
