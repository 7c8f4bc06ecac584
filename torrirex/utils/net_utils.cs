/*
 * Gathers the names and addresses that identify the local machine, using DNS and
 * IPGlobalProperties. get_aliases collects host names from reverse lookups of local IPv4
 * addresses, from the FQDN and from the plain host name. It then orders them so that a name which
 * resolves comes first, or an IP address if none does, followed by the rest. The static aliases
 * field runs this once when the class is first initialized, so it reflects the network at that
 * moment. Inside get_aliases, DNS failures are caught and a partial list is returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace torrirex.utils
{
    public class net_utils
    {
        /// <summary>
        /// Appends the domain unless it is empty or a placeholder ("localdomain", "(none)"), so a host with
        /// no real domain keeps its short name.
        /// </summary>
        public static string fqdn()
        {
            // Example: host "box" with domain "lan" gives "box.lan"; with domain "localdomain" it
            // stays "box".
            IPGlobalProperties ip_global_properties = IPGlobalProperties.GetIPGlobalProperties();
            string host_name = ip_global_properties.HostName;
            if (!string.IsNullOrEmpty(ip_global_properties.DomainName)
            && ip_global_properties.DomainName != "localdomain"
            && ip_global_properties.DomainName != "(none)")
            {
                host_name += '.' + ip_global_properties.DomainName;
            }
            return host_name;
        }

        /// <summary>
        /// Adds the name and then its first label, skipping duplicates: "box.lan" adds "box.lan"
        /// and "box", while a name with no dot is added once.
        /// </summary>
        private static void add_host_names(ICollection<string> names, string host_name)
        {
            // An address is no host name: Mono's reverse lookup of an address with no name gives
            // the address back.
            IPAddress address;
            if (IPAddress.TryParse(host_name, out address))
            {
                return;
            }
            if (!names.Contains(host_name))
            {
                names.Add(host_name);
            }
            string short_host_name = host_name.Split('.')[0];
            if (short_host_name != host_name && !names.Contains(short_host_name))
            {
                names.Add(short_host_name);
            }
        }

        public static string[] get_aliases()
        {
            List<string> names = new List<string>();
            List<string> ips = new List<string>();
            try
            {
                // The first IPv4 address of the forward lookup goes into ips first, so it is the
                // address chosen when no name resolves.
                IPAddress ipv4 = local_machine_ipv4_address();
                if (ipv4 != null && !ips.Contains(ipv4.ToString()))
                {
                    ips.Add(ipv4.ToString());
                }
                // Each IPv4 address is reverse-resolved on its own, and a failure is caught per
                // address so the loop goes on with the next one.
                foreach (IPAddress ipa in Dns.GetHostAddresses(""))
                {
                    try
                    {
                        if (ipa.AddressFamily == AddressFamily.InterNetwork)
                        {
                            IPHostEntry iphost = Dns.GetHostEntry(ipa);
                            add_host_names(names, iphost.HostName);
                            string ip = ipa.ToString();
                            if (!ips.Contains(ip))
                            {
                                ips.Add(ip);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                add_host_names(names, fqdn());
            }
            catch (Exception)
            {
            }
            try
            {
                add_host_names(names, Dns.GetHostName());
            }
            catch (Exception)
            {
            }
            // res is a copy, so the loop below can reorder it while iterating names.
            List<string> res = new List<string>(names);
            
            bool has_resolved_ip_address = false;
            // The first name in collection order that resolves moves to the front, and only that
            // one; each check is a DNS lookup.
            foreach (string name in names)
            {
                if (address_can_be_resolved(name))
                {
                    res.Remove(name);
                    res.Insert(0, name);
                    has_resolved_ip_address = true;
                    break;
                }
            }
            if (!has_resolved_ip_address && ips.Count > 0)
            {
                res.Insert(0, ips[0]);
                res.AddRange(ips.GetRange(1, ips.Count - 1));
            }
            else
            {
                res.AddRange(ips);
            }
            return res.ToArray();
        }

        private static bool address_can_be_resolved(string name_or_ip)
        {
            return resolve_address(name_or_ip) != null;
        }

        /// <summary>
        /// get_aliases() as it was when the class was first used.
        /// </summary>
        public static readonly string[] aliases = get_aliases();

        /// <summary>
        /// Any lookup failure gives null instead of an exception.
        /// </summary>
        public static IPHostEntry resolve_address(string name_or_ip)
        {
            try
            {
                return Dns.GetHostEntry(name_or_ip);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lookup failures are not caught here; get_aliases catches them, default_machine_name does
        /// not.
        /// </summary>
        public static IPAddress local_machine_ipv4_address()
        {
            foreach ( IPAddress ipa in Dns.GetHostEntry(Dns.GetHostName()).AddressList )
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipa;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Only an underscore makes a name invalid: "my_pc" fails, "my-pc" passes.
        /// </summary>
        public static bool is_hostname_valid(string name)
        {
            return name.Contains("_") == false;
        }

        public static string default_machine_name()
        {
            string name = net_utils.fqdn();
            IPAddress ip = local_machine_ipv4_address();
            if(!is_hostname_valid(name) && ip != null) 
            {
                return ip.ToString();
            }
            return name;
        }
    }
}
