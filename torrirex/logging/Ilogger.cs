using System;
using System.Collections.Generic;
using torrirex.config_file;

namespace torrirex.logging
{
    /// <summary>
    ///     Interface to abstract from our internal logging
    /// implementation.
    /// It's not based on Microsoft Eventlog because we want
    /// to log to file system and maintained on Unix platforms.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        ///     Log messasge.
        /// </summary>
        /// <param name="loggingLevel">
        ///     Logging level.
        /// </param>
        /// <param name="subsystem">
        ///     Subsytem which produced the message.
        /// </param>
        /// <param name="message">
        ///     Message.
        /// </param>
        void log(LoggingLevel loggingLevel, string subsystem, string message);

        /// <summary>
        ///     Indent.
        /// </summary>
        /// <param name="indent">
        ///     Indent
        /// </param>
        void indent(int indent);
        /// <summary>
        /// Adds a handler that receives the messages this logger writes.
        /// </summary>
        void add_handler(IHandler handler);
        /// <summary>
        /// Removes a handler added earlier through add_handler.
        /// </summary>
        void remove_handler(IHandler handler);
        /// <summary>
        /// Exposes the list of handlers as a List, so callers can see the current set.
        /// </summary>
        List<IHandler> handlers { get; }
        /// <summary>
        /// Replaces the trace settings that decide which subsystems and levels get logged.
        /// </summary>
        void set_traces(config_settings_interface dictionary);
        /// <summary>
        /// Same as set_traces with one argument; clean_old_traces says whether trace entries set
        /// before are dropped or kept.
        /// </summary>
        void set_traces(config_settings_interface dictionary, bool clean_old_traces);
        /// <summary>
        /// Returns the trace settings now in effect, in the same form set_traces accepts.
        /// </summary>
        config_settings_interface get_traces();
        /// <summary>
        /// Lets callers check this before building a costly message, so text that would be filtered
        /// out is never formatted.
        /// </summary>
        bool need_logging(LoggingLevel logging_level, string subsystem);

        /// <summary>
        /// Raised when the trace settings change, so holders of cached need_logging answers can
        /// refresh them.
        /// </summary>
        event EventHandler traces_was_changed;
        /// <summary>
        /// Checks the subsystem by its own name alone, unlike need_logging, which also weighs a
        /// logging level.
        /// </summary>
        bool need_logging_exact(string subsystem);


    }

    /// <summary>
    ///     Logging levels.
    /// </summary>
    [Flags]
    public enum LoggingLevel
    {
        /// <summary>
        ///     Error.
        /// </summary>
        Error,

        
        /// <summary>
        ///     Warning.
        /// </summary>
        Warning,


        /// <summary>
        ///     Informaton.
        /// </summary>
        Info,


        /// <summary>
        ///     Debug.
        /// </summary>
        Debug,


        /// <summary>
        ///     Fatal: logged whatever the trace flags say.
        /// </summary>
        Fatal
    }
  
    /// <summary>
    ///     Runtime eventlog the only difference with
    ///     logger_interface is that this one is capable
    ///     of logging binary data.
    /// </summary>
    public interface eventlog_logger : ILogger, IDisposable
    {
        /// <summary>
        ///     Log with binary data.
        /// </summary>
        /// <param name="loggingLevel">
        ///     Logging level.
        /// </param>
        /// <param name="subsystem">
        ///     Subsystem.
        /// </param>
        /// <param name="message">
        ///     Message.
        /// </param>
        /// <param name="event_data">
        ///     Binary data to log.
        /// </param>
        void log(LoggingLevel loggingLevel, string subsystem, string message, 
            byte[] event_data);

    }


    /// <summary>
    ///     Formatter interface for logging handler.
    /// </summary>
    public interface logging_handler_formatter_interface
    {
        /// <summary>
        ///    Format logging message.
        /// </summary>
        /// <param name="logging_level">
        ///     Logging level.
        /// </param>
        /// <param name="subsystem">
        ///     Subsystem.
        /// </param>
        /// <param name="text">
        ///     Text.
        /// </param>
        /// <param name="indent">
        ///     Indent.
        /// </param>
        /// <returns>
        ///     Formatted logging message.
        /// </returns>
        string format_message(
            LoggingLevel logging_level,
            string subsystem,
            string text,
            int indent);
    }
}
