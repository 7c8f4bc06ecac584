using torrirex.config_file;

namespace torrirex.logging
{
    /// <summary>
    /// Фабрика для создания класса работы с протоколом.
    /// В данном случае одна фабрика и на логгер, и на хэндлеры.
    /// </summary>
    public class logger_factory
    {
        /// <summary>
        /// Создаёт логгер.
        /// </summary>
        /// <returns> Созданный логгер</returns>
        public static ILogger make_logger()
        {
            // Each call builds a new logger; nothing is cached or shared between callers.
            return new logger();
        }

        /// <summary>
        /// Создаёт отдельный хэндлер для консоли.
        /// </summary>
        /// <returns> Созданный хэндлер для консоли</returns>
        public static IHandler make_console_output_handler()
        {
            return new console_output_handler();
        }

        /// <summary>
        /// Создаёт отдельный хэндлер для записи в файл.
        /// </summary>
        /// <param name="filename">Имя файла для логгирования</param>
        /// <returns> Созданный хэндлер для записи в файл</returns>
        public static IHandler make_file_output_handler(string filename)
        {
            // Every file handler made here passes false as the last constructor argument.
            return new file_output_handler(filename, false);
        }

        /// <summary>
        /// Создаёт отдельный хэндлер для записи в файл.
        /// </summary>
        /// <param name="filename">Имя файла для логгирования</param>
        /// <param name="max_size">Максимальный размер файла</param>
        /// <returns> Созданный хэндлер для записи в файл</returns>
        public static IHandler make_file_output_handler(string filename, long max_size)
        {
            return new file_output_handler(filename, max_size, false);
        }

        /// <summary>
        /// Создаёт отдельный хэндлер для записи в файл.
        /// </summary>
        /// <param name="filename">Имя файла для логгирования</param>
        /// <param name="max_size">Максимальный размер файла</param>
        /// <param name="indent_size">Шаг отступа</param>
        /// <returns> Созданный хэндлер для записи в файл</returns>
        public static IHandler make_file_output_handler(string filename, long max_size, int indent_size)
        {
            return new file_output_handler(filename, max_size, indent_size, false);
        }

        /// <summary>
        /// Создаёт отдельный хэндлер для записи в eventlog.
        /// </summary>
        /// <param name="source_name">имя источника, от которого будет производиться логгирование в eventlog</param>
        /// <returns>Созданный хэндлер для записи в eventlog</returns>
        public static IHandler make_eventlog_output_handler(string source_name)
        {
            return new eventlog_output_handler(source_name);
        }

        /// <summary>
        /// Only this overload sets a formatter. Its max_size is int, so a call with two int
        /// arguments and no formatter resolves to the long overload.
        /// </summary>
        public static IHandler make_file_output_handler(
            string filename,
            int max_size, 
            int indent_size,
            logging_handler_formatter_interface cool_formatter_for_file)
        {
            // The local is kept as file_output_handler so the formatter can be assigned after
            // construction. A null formatter is passed straight through.
            file_output_handler handler = new file_output_handler(filename, max_size, indent_size, false);
            handler.formatter = cool_formatter_for_file;
            return handler;
        }
    }
}
