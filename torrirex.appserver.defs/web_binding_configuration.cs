/*
 * Describes a web binding by scheme, host specifier, port and path. It builds URIs from relative
 * paths and derives a new binding for a relative URI.
 */
using System;

namespace torrirex.appserver.defs
{
    public interface web_binding_configuration
    {
        string scheme { get; }

        string host_specifier { get; }

        int port { get; }

        string path { get; }

        Uri uri(string relative_uri);

        Uri base_address { get; }

        web_binding_configuration make_relative(string relative_uri);
    }
}
