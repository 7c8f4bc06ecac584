/*
 * One incoming HTTP request: URL, method, protocol version, headers, body stream, host names,
 * endpoints and the response paired with it. The request and the response are each disposable.
 */
using System;
using System.IO;
using System.Net;

namespace torrirex.appserver.defs
{
    public interface http_request : IDisposable
    {
        Uri url { get; }

        string http_method { get; }

        Version protocol_version { get; }

        http_headers_collection headers { get; }

        Stream input_stream { get; }

        http_response response { get; }

        string local_host { get; }

        string remote_host { get; }

        IPEndPoint local_address { get; }

        IPEndPoint remote_address { get; }
    }
}
