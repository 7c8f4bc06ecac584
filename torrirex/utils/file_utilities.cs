using System;
using System.IO;
using System.Text;

namespace torrirex.utils
{
    public static class file_utilities
    {
        /// <summary>
        /// A name in dir with the extension ext that no file has yet.
        /// </summary>
        public static string gen_temp_file_name(string dir, string ext)
        {
            string name;
            do
            {
                name = Path.Combine(dir ?? "", Guid.NewGuid().ToString("N") + "." + ext);
            } while (File.Exists(name));
            return name;
        }

        /// <summary>
        /// Replaces each character that a file name can't hold with "_".
        /// </summary>
        public static string get_safe_filename(string path)
        {
            var res = new StringBuilder(path);
            foreach (char c in Path.GetInvalidFileNameChars())
                res.Replace(c, '_');
            return res.ToString();
        }

        /// <summary>
        /// Deletes the file even when it is read-only; a missing file is no error.
        /// </summary>
        public static void force_delete(string path)
        {
            system.delete_file(path);
        }

        public static string read_file_content(string path)
        {
            return File.ReadAllText(path);
        }

        public static void write_file_content(string path, string content, bool append)
        {
            if (append)
                File.AppendAllText(path, content);
            else
                File.WriteAllText(path, content);
        }
    }
}
