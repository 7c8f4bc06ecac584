/*
 * Contract for listing desktop client applications by app code, optionally narrowed by platform
 * and output format. It can also make an application available by app code and platform or by
 * request URI, and fetch a client file with customization parameters.
 */
using System;
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    public interface desktop_clients
    {
        desktop_client_info[] available_applications(string app_code, desktop_clients_parameters query_params);

        desktop_client_info[] available_applications(string app_code, string platform,
            desktop_clients_parameters query_params);

        desktop_client_info[] available_applications(string app_code, string platform,
            desktop_clients_parameters query_params, string format);

        void make_sure_application_available(Uri request_uri);

        void make_sure_application_available(string app_code, string platform);

        desktop_client_file get_client_application(Uri request_uri, IDictionary<string, string> customization_params);
    }
}
