/*
 * Web service hosting contract. The configuration gives the base address and service URIs, and
 * creates hosts from a service type or from an existing service instance. A host gets XML, JSON,
 * SOAP or named-pipe endpoints, can be opened and closed, and is disposable.
 */
using System;

namespace torrirex.appserver.defs
{
    public interface ws_configuration
    {
        Uri service_uri(string relative_uri);

        Uri base_address { get; }

        /// <summary>
        /// Marked obsolete; the port is read from base_address instead.
        /// </summary>
        [Obsolete("Use base_address to get it.")]
        int port { get; }

        [Obsolete("No reason to have it here.")]
        int max_array_length_quota { get; }

        ws_host new_ws_host(Type service_type, string relative_service_uri);

        ws_host new_ws_host(object service_instance, string relative_service_uri);
    }

    public interface ws_host : IDisposable
    {
        void new_xml_endpoint();

        void new_json_endpoint();

        void new_soap_endpoint();

        void new_soap_xml_endpoints();

        /// <summary>
        ///     Registers end-point protected by windows authentication.
        /// </summary>
        /// <param name="address"></param>
        void new_namedpipe_endpoint(string address);

        void open();

        void close();
    }
}
