/*
 * Contract for saving a URL as a shortcut file at a path and reading the URL back from a file.
 */
using System;

namespace torrirex.utils
{
    public interface internet_shortcut_file
    {
        [STAThread]
        void save(string path, string url);

        string read(string file_path);
    }
}
