/*
 * Writes log messages as entries in the Application event log under a given source, registering
 * the source first if it does not exist. The level picks the entry type, and the text comes from
 * the formatter, indented by the handler's current depth.
 */
using System;
using System.Diagnostics;

namespace torrirex.logging
{
    /// <summary>
    /// Writes to the Application event log under the given source, which is registered when
    /// missing. Errors become error entries, warnings warning entries, the rest information.
    /// </summary>
    public class eventlog_output_handler : IHandler
    {
        private readonly EventLog event_log_;
        private int indent_;

        public eventlog_output_handler(string source_name)
        {
            // The source is registered only when it is missing, and it is then tied to the
            // Application log.
            if (!EventLog.SourceExists(source_name))
                EventLog.CreateEventSource(source_name, "Application");
            event_log_ = new EventLog("Application", ".", source_name);
            // The formatter is built with show_only_message set, so each entry holds only the
            // indented text.
            formatter = new file_output_formatter(true);
            indent_size = 4;
        }

        public void log(LoggingLevel loggingLevel, string subsystem, string message)
        {
            // Error and Fatal map to error entries and Warning to warning entries; every other
            // level is written as information.
            EventLogEntryType type = loggingLevel == LoggingLevel.Error || loggingLevel == LoggingLevel.Fatal
                ? EventLogEntryType.Error
                : loggingLevel == LoggingLevel.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
            // Depth times size gives the spaces: depth 2 with size 4 indents the text by 8.
            event_log_.WriteEntry(formatter.format_message(loggingLevel, subsystem, message, indent_ * indent_size), type);
        }

        public void indent(int indent)
        {
            // The change is relative and never drops below zero: at depth 1, indent(-3) gives 0.
            indent_ = Math.Max(0, indent_ + indent);
        }

        public int indent_size { get; set; }

        public logging_handler_formatter_interface formatter { get; set; }

        public void Dispose()
        {
            event_log_.Dispose();
        }
    }
}
