/*
 * Contract for writing, checking and reading lnk_shortcut records at file paths.
 */
namespace torrirex.utils
{
    public interface lnk_shortcut_file
    {
        void save(string path, lnk_shortcut lnk);

        bool exists(string path);

        lnk_shortcut read(string file_path);
    }
}
