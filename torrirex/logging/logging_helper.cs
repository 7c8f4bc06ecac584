using System;
using System.Collections.Generic;
using System.Reflection;

namespace torrirex.logging
{
    /// <summary>
    /// A logger together with the subsystem its messages belong to. A null logger logs nothing.
    /// </summary>
    public class logging_helper
    {
        public logging_helper(string subsystem, ILogger logger)
        {
            this.subsystem = subsystem;
            this.logger = logger;
        }

        public ILogger logger { get; private set; }
        public string subsystem { get; private set; }

        public bool need_logging(LoggingLevel level)
        {
            return logger != null && logger.need_logging(level, subsystem);
        }

        public void log(LoggingLevel level, string subsystem, string message)
        {
            if (logger != null)
                logger.log(level, subsystem, message);
        }

        /// <summary>
        /// The text is formatted only when Info is logged for the subsystem; without args the
        /// format is logged as it is.
        /// </summary>
        public void info(string format, params object[] args)
        {
            if (need_logging(LoggingLevel.Info))
                log(LoggingLevel.Info, subsystem, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public void error(string message)
        {
            log(LoggingLevel.Error, subsystem, message);
        }

        public void exception(Exception e)
        {
            error(e.ToString());
        }

        /// <summary>
        /// The public properties that the exception's own type adds to Exception, by name, as text.
        /// </summary>
        public static IDictionary<string, string> exception_reflection_info(Exception e)
        {
            var res = new Dictionary<string, string>();
            foreach (PropertyInfo p in e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.DeclaringType == typeof(Exception) || p.GetIndexParameters().Length > 0)
                    continue;
                try
                {
                    res[p.Name] = Convert.ToString(p.GetValue(e, null));
                }
                catch (Exception)
                {
                }
            }
            return res;
        }
    }

    public static class handler_extensions
    {
        /// <summary>
        /// The message moved right by indent steps of the handler's indent size.
        /// </summary>
        public static string indent_message(this IHandler handler, string message, int indent)
        {
            return new string(' ', Math.Max(0, indent * handler.indent_size)) + message;
        }
    }
}
