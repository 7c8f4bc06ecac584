/*
 * Exposes a string-keyed dictionary of plugin parameters.
 */
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    public interface plugin_parameters
    {
        IDictionary<string, object> parameters { get; }
    }
}
