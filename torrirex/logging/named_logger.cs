using System;
using System.Collections.Generic;
using torrirex.config_file;

namespace torrirex.logging
{
    /// <summary>
    /// Логгер, который для каждого сообщения допишет префикс с именем
    /// 
    /// Example :
    ///     named_logger logger = new named_logger(name="named logger", 
    ///                                            logger=<another ILogger implementation>);
    ///     logger.log(...);   // message will be "named logger: this is log message"
    /// 
    /// </summary>
    public class named_logger : ILogger, IDisposable
    {
        private readonly string name;
        private readonly ILogger logger;

        /// <summary>
        /// The wrapped logger is owned from here on: Dispose disposes it too.
        /// </summary>
        public named_logger(string name, ILogger logger)
        {
            this.name = name;
            this.logger = logger;
        }
        #region ILogger Members

        /// <summary>
        /// Логгирует сообщение с определённым текстом, выделяя его в специальную подсистему
        /// </summary>
        /// <param name="loggingLevel">уровень</param>
        /// <param name="subsystem">имя подсистемы</param>
        /// <param name="message">текст сообщения</param>
        public void log(LoggingLevel loggingLevel, string subsystem, string message)
        {
            // With name "db", the message "x" is passed on as "db: x". A null or empty name leaves
            // the message unchanged. Level and subsystem are forwarded as given.
            logger.log(loggingLevel, subsystem, 
                string.IsNullOrEmpty(name) ? message : string.Format("{0}: {1}", name, message));
        }

        /// <summary>
        /// Indentation, handlers and traces all live in the wrapped logger, so changes made through
        /// this wrapper affect every other user of that logger.
        /// </summary>
        public void indent(int indent)
        {
            logger.indent(indent);
        }

        #endregion

        #region -- storage  --

        public void add_handler(IHandler handler)
        {
            logger.add_handler(handler);
        }

        public void remove_handler(IHandler handler)
        {
            logger.remove_handler(handler);
        }
        #endregion

        #region -- traces --

        public List<IHandler> handlers
        {
            get { return logger.handlers; }
        }

        ///<summary> назначает трассы</summary>
        public void set_traces(config_settings_interface dictionary)
        {
            logger.set_traces(dictionary);
        }

        ///<summary> назначает трассы</summary>
        /// <param name="clean_old_traces">очищать старые</param>
        public void set_traces(config_settings_interface dictionary, bool clean_old_traces)
        {
            logger.set_traces(dictionary, clean_old_traces);
        }

        /// <summary>
        /// Возвращает список зарегистрированных в данном логгере трасс.
        /// </summary>
        /// <returns>список под-систем протоколирования</returns>
        public config_settings_interface get_traces()
        {
            return logger.get_traces();
        }

        /// <summary> проверяет необходимость записи данного сообщения в протокол </summary>
        public bool need_logging(LoggingLevel logging_level, string subsystem)
        {
            return logger.need_logging(logging_level, subsystem);
        }

        public bool need_logging_exact(string subsystem)
        {
            return logger.need_logging_exact(subsystem);
        }

        /// <summary>
        /// Subscriptions go straight to the wrapped logger. Removing needs the same delegate
        /// instance that was added.
        /// </summary>
        public event EventHandler traces_was_changed
        {
            add { logger.traces_was_changed+= value; }
            remove { logger.traces_was_changed -= value; }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            logger.Dispose();
        }

        #endregion
    }
}
