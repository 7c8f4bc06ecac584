/*
 * Base, log and temp directory paths, plus resolution of relative paths.
 */
namespace torrirex.appserver.defs
{
    public interface fs_configuration
    {
        string base_path { get; }

        string get_path(string relative_path);

        string logs_base_path { get; }

        string temp_base_path { get; }
    }
}
