/*
 * Holds two process-wide logger slots, a plain ILogger and an eventlog_logger, which other
 * assemblies read through static properties. Each slot starts with a do-nothing implementation, so
 * code can log before the application configures anything. The application replaces them with
 * initialize and initialize_eventlog_logger, once at startup. The nested no-op classes implement
 * the full interfaces, discard every call and report that nothing needs logging.
 */
using System;
using System.Collections.Generic;
using torrirex.config_file;

namespace torrirex.logging
{
    /// <summary>
    /// Application should use initialize method once for initializing logger for outher assemblies.
    /// </summary>
    public class application
    {
        /// <summary>
        /// Replaces the slot outright, with no locking and no null check, so passing null makes
        /// eventlog_logger return null.
        /// </summary>
        public static void initialize_eventlog_logger(eventlog_logger lg)
        {
            eventlog_logger_ = lg;
        }

        public static eventlog_logger eventlog_logger
        {
            get { return eventlog_logger_;  }
        }

        /// <summary>
        /// Same rule as initialize_eventlog_logger: the last value stored wins, including null.
        /// </summary>
        public static void initialize(ILogger logger)
        {
            logger_ = logger;
        }

        public static ILogger logger
        {
            get { return logger_; }
        }

        [Serializable]
        public class nop_event_logger : eventlog_logger
        {
            #region eventlog_logger Members

            void eventlog_logger.log(LoggingLevel loggingLevel, string subsystem, string message, byte[] event_data)
            {
            }

            #endregion
            #region ILogger Members

            void ILogger.log(LoggingLevel loggingLevel, string subsystem, string message)
            {
            }

            void ILogger.indent(int indent)
            {
            }

            void ILogger.add_handler(IHandler handler)
            {

            }

            public void remove_handler(IHandler handler)
            {
            
            }

            /// <summary>
            /// Returns a fresh empty list on each call, so a caller that adds to it registers
            /// nothing.
            /// </summary>
            public List<IHandler> handlers
            {
                get
                {
                    return new List<IHandler>();
                }
            }

            void ILogger.set_traces(config_settings_interface dictionary)
            {

            }

            public void set_traces(config_settings_interface dictionary, bool  clean_old_traces)
            {

            }

            /// <summary>
            /// Returns a new config_settings on each call, not shared state.
            /// </summary>
            config_settings_interface ILogger.get_traces()
            {
                return new config_settings();
            }

            /// <summary>
            /// Returning false lets callers that check before formatting skip that work entirely.
            /// </summary>
            bool ILogger.need_logging(LoggingLevel logging_level, string subsystem)
            {
                return false;
            }

            bool ILogger.need_logging_exact(string subsystem)
            {
                return false;
            }

            /// <summary>
            /// The accessors drop subscribers, so handlers attached here are never called.
            /// </summary>
            event EventHandler ILogger.traces_was_changed
            {
                add {  }
                remove {  }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
        }

        /// <summary>
        /// Static initializers run before any member of application is used, so both getters return
        /// a no-op logger until the matching initialize call.
        /// </summary>
        static eventlog_logger eventlog_logger_ = new nop_event_logger();

        static ILogger logger_ = new nop_logger();

        /// <summary>
        /// Same no-op behaviour as nop_event_logger, but with public members, so it can be called
        /// directly as well as through ILogger.
        /// </summary>
        [Serializable]
        public class nop_logger : ILogger, IDisposable
        {
            public void log(LoggingLevel loggingLevel, string subsystem, string message)
            {
            }

            public void indent(int indent)
            {
            }

            public void add_handler(IHandler handler)
            {
                
            }

            public void remove_handler(IHandler handler)
            {
            
            }

            public List<IHandler> handlers
            {
                get
                {
                    return new List<IHandler>();
                }
            }

            public void set_traces(config_settings_interface dictionary)
            {
                
            }

            public void set_traces(config_settings_interface dictionary, bool clean_old_traces)
            {
                
            }

            public config_settings_interface get_traces()
            {
                return new config_settings();
            }

            public bool need_logging(LoggingLevel logging_level, string subsystem)
            {
                return false;
            }

            public bool need_logging_exact(string subsystem)
            {
                return false;
            }

            public event EventHandler traces_was_changed;

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion
        }
    }
}
