/*
 * Configuration contract exposing only a link name.
 */
namespace torrirex.appserver.defs
{
    public interface core_configuration
    {
        string link_name { get; }
    }
}
