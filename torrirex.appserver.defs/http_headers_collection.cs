/*
 * Enumerable string header pairs; set returns the collection so that calls can be chained.
 */
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    public interface http_headers_collection : IEnumerable<KeyValuePair<string, string>>
    {
        http_headers_collection set(string key, string value);

        string get(string key);
    }
}
