using System;

namespace torrirex.appserver.defs
{
    /// <summary>
    /// Web client addresses and the local folder that its files are served from.
    /// </summary>
    public interface web_configuration
    {
        /// <summary>
        ///     Конструирует новый адрес
        /// </summary>
        /// <param name="relative_uri">конструируемый адрес</param>
        /// <returns>абсолютный адрес index_service</returns>
        Uri uri(string relative_uri);

        Uri base_address { get; }

        string base_files_path { get; }

        string file_path(string relative_path);

        Uri base_files_address { get; }

        /// <summary>
        /// Public address of a file under base_files_path.
        /// </summary>
        Uri file_uri(string relative_path);
    }
}
