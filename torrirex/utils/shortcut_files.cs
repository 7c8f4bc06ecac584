using System.IO;

namespace torrirex.utils
{
    /// <summary>
    /// What a .lnk shortcut points at.
    /// </summary>
    public class lnk_shortcut
    {
        public lnk_shortcut(string target_path)
        {
            this.target_path = target_path;
        }

        public string target_path { get; private set; }
    }

    /// <summary>
    /// A .url file: INI text with the address under [InternetShortcut].
    /// </summary>
    public class windows_internet_shortcut_file : internet_shortcut_file
    {
        public void save(string path, string url)
        {
            File.WriteAllText(path, string.Format("[InternetShortcut]\r\nURL={0}\r\n", url));
        }

        /// <summary>
        /// The URL entry's value, or null when the file has none.
        /// </summary>
        public string read(string file_path)
        {
            return new torrirex.config_file.config_file(file_path).load()["InternetShortcut/URL"];
        }
    }

    /// <summary>
    /// A .lnk file written and read through the shell link.
    /// </summary>
    public class windows_lnk_shortcut_file : lnk_shortcut_file
    {
        public void save(string path, lnk_shortcut lnk)
        {
            new Shell32.ShellLink { Path = lnk.target_path }.Save(path);
        }

        public bool exists(string path)
        {
            return File.Exists(path);
        }

        public lnk_shortcut read(string file_path)
        {
            return new lnk_shortcut(Shell32.ShellLink.Load(file_path).Path);
        }
    }

    /// <summary>
    /// The pair behind a deployment shortcut: the .url file at shortcut_path, and a .lnk named
    /// shortcut_name in lnk_folder that points at it.
    /// </summary>
    public class internet_shortcut_file_storage
    {
        private readonly internet_shortcut_file url_file_;
        private readonly lnk_shortcut_file lnk_file_;

        public internet_shortcut_file_storage(internet_shortcut_file url_file, lnk_shortcut_file lnk_file)
        {
            url_file_ = url_file;
            lnk_file_ = lnk_file;
        }

        public void save(string url, string shortcut_path, string lnk_folder, string shortcut_name)
        {
            string dir = Path.GetDirectoryName(shortcut_path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            url_file_.save(shortcut_path, url);
            Directory.CreateDirectory(lnk_folder);
            lnk_file_.save(Path.Combine(lnk_folder, shortcut_name + ".lnk"), new lnk_shortcut(shortcut_path));
        }
    }
}
