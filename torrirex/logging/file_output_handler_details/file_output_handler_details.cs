using System.IO;

namespace torrirex.logging.file_output_handler_details
{
    public static class details
    {
        /// <summary>
        /// 0 for a file that does not exist yet.
        /// </summary>
        public static long determine_file_size(string filename)
        {
            var info = new FileInfo(filename);
            return info.Exists ? info.Length : 0;
        }

        /// <summary>
        /// The archive's file name: "app.log" gives "app.old.log".
        /// </summary>
        public static string get_archive_filename(string filename)
        {
            return Path.GetFileNameWithoutExtension(filename) + ".old" + Path.GetExtension(filename);
        }
    }
}
