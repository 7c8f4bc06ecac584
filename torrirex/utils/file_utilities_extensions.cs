/*
 * File helpers that work on copies. The copy_and_read methods copy the source into a temporary
 * file and read that copy, so the original is only touched by File.Copy. get_temp_file picks a
 * random path under a "Temporary ASP.NET Files" folder and returns a temp_file whose Dispose
 * force-deletes it, so a using block ties the copy's lifetime to the read. The class also turns
 * arbitrary text into a file name and computes relative paths.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace torrirex.utils
{
    public class file_utilities_extensions
    {
        public static string get_file_name(string path)
        {
            return get_file_name(path, true);
        }

        public static string get_file_name(string path, bool extract_path)
        {
            // Every invalid path or file name character, the three separators, '*' and '?' are
            // replaced by '_' below; null is returned unchanged.
            char[] iv_chars = algorithms.array_union_array(algorithms.array_union_array(Path.GetInvalidPathChars(), Path.GetInvalidFileNameChars()), new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar, '*', '?' });
            if (path == null)
                return path;
            string x = extract_path ? file_utilities.get_safe_filename(path) : path;
            foreach (char c in iv_chars)
                x = x.Replace(c, '_');

            x = x.Replace(Path.DirectorySeparatorChar, '_');
            x = x.Replace(Path.AltDirectorySeparatorChar, '_');
            x = x.Replace(Path.VolumeSeparatorChar, '_');

            return x;
        }



        public static string copy_and_read_file_last_bytes(string path, int length)
        {
            using (var tf = get_temp_file())
            {
                File.Copy(path, tf.path);
                return read_last_n_bytes(tf.path, length);
            }
        }

        /// <summary>
        /// Seeks back by the smaller of n and the stream length, so a file shorter than n is read
        /// whole; n counts bytes, which are then decoded with Encoding.Default.
        /// </summary>
        private static string read_last_n_bytes(string path, int n)
        {
            using (StreamReader rd = new StreamReader(path, Encoding.Default))
            {
                try
                {
                    rd.BaseStream.Seek(-Math.Min((long)n, rd.BaseStream.Length), SeekOrigin.End);
                    return rd.ReadToEnd();
                }
                finally
                {
                    rd.Close();
                }
            }
        }

        public static string copy_and_read_file(string path)
        {
            try
            {
                using (var tf = get_temp_file())
                {
                    return copy_and_read_file_impl(path, tf.path);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Fallback when the first attempt is refused access: a file from
                // Path.GetTempFileName is used instead and force-deleted afterwards.
                string temp_path = Path.GetTempFileName();
                try
                {
                    return copy_and_read_file_impl(path, temp_path);
                }
                finally
                {
                    file_utilities.force_delete(temp_path);
                }
            }
        }

        private static string copy_and_read_file_impl(string path, string temp_path)
        {
            string dir = Path.GetDirectoryName(temp_path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Overwrite is required because Path.GetTempFileName has already created an empty file
            // at temp_path.
            File.Copy(path, temp_path, true);
            return file_utilities.read_file_content(temp_path);
        }

        public static temp_file get_temp_file()
        {
            // Mono's HttpRuntime has no ASP.NET install folder: the temporary folder stands in for it,
            // and its "Temporary ASP.NET Files" is made when missing.
            string folder = (string)untyped_object.get_static_data(typeof(HttpRuntime), "AspInstallDirectoryInternal") ?? Path.GetTempPath();
            folder = Path.Combine(folder, "Temporary ASP.NET Files");
            Directory.CreateDirectory(folder);
            // Only a name is generated here; the file itself is created later by whatever writes
            // to it, such as File.Copy.
            folder = Path.Combine(folder, Path.GetRandomFileName());
            return new temp_file(folder);
        }


        public static string make_relative_path(string path, string path_to)
        {
            if (string.IsNullOrEmpty(path_to) || string.IsNullOrEmpty(path))
            {
                return path;
            }
            // Both arguments must be absolute, or the Uri constructor throws. Example: path
            // C:\a\b\c.txt made relative to C:\a\d.txt gives "b/c.txt", with forward slashes and
            // unescaped characters.
            Uri relative_uri = new Uri(path_to).MakeRelativeUri(new Uri(path));
            return Uri.UnescapeDataString(relative_uri.ToString());
        }

    }

    public class temp_file : IDisposable
    {
        public temp_file(string path)
        {
            this.path = path;
        }

        public readonly string path;
        #region IDisposable Members

        public void Dispose()
        {
            file_utilities.force_delete(path);
        }
        #endregion
    }
}
