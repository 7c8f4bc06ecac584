/*
 * Logging contract with levels and subsystems, indentation, trace settings, and checks on whether
 * a level or a subsystem is logged.
 */
using System;
using System.Collections.Specialized;

namespace torrirex.appserver.defs
{
    [Flags]
    public enum logging_level
    {
        Error = 0, // init at zero (default-eror)
        Warning = 1, // next is one ...
        Info = 2
    }

    public interface logging
    {
        void log(logging_level level, string subsystem, string message);

        void indent(int indent);

        void set_traces(NameValueCollection traces);

        bool need_logging(logging_level level, string subsystem);

        bool need_logging_exact(string subsystem);
    }
}
