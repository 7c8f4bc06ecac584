/*
 * Keyed, class-typed lookups from the ASP.NET host, plus the skin sub-path.
 */
using System.Runtime.CompilerServices;

namespace torrirex.appserver.defs
{
    public interface asp_net_hosting_environment_interface
    {
        T query<T>(string key) where T : class;

        string get_skin_sub_path();
    }
}
