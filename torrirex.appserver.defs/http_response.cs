/*
 * Outgoing HTTP response: settable status code and description, headers, and a body written from
 * byte ranges or set as a stream, then pushed out with flush_output.
 */
using System;
using System.IO;

namespace torrirex.appserver.defs
{
    public interface http_response : IDisposable
    {
        int status_code { get; set; }

        string status_description { get; set; }

        http_headers_collection headers { get; }

        void write_output(byte[] buffer, int offset, int length);

        void set_output(Stream stream);

        void flush_output();
    }
}
