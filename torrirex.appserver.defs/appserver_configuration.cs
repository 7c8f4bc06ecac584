/*
 * Read-only settings for this application server instance: host and instance identity, TCP port,
 * build, product and package details, customer and installation ids, status, and sandbox options.
 */
namespace torrirex.appserver.defs
{
    public interface appserver_configuration
    {
        string hostname { get; }

        string build_version { get; }

        string instance_name { get; }

        int tcp_orb_port { get; }

        string product_line { get; }

        string product_name { get; }

        int instance_id { get; }

        string customer_id { get; }

        string installation_id { get; }

        string package_version { get; }

        string status { get; }

        bool sandbox_mode { get; }

        string sandbox_request_url { get; }
    }
}
