/*
 * Asks WMI for every IP-enabled network adapter configuration and reads each one's IPAddress
 * array. Only the entries that is_ip_v4 matches are kept, so IPv6 addresses drop out, and the
 * result lists the addresses in the order WMI returned them.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Xml.Serialization;
using System.Management;
using System.Text.RegularExpressions;

namespace torrirex.install.helper.bll
{
  public static class ip_helper
  {
    public static string[] get_available_ip_addresses()
    {
      ManagementObjectSearcher searcher =
        new ManagementObjectSearcher("Select * From Win32_NetworkAdapterConfiguration Where IPEnabled = True");
      List<string> ip_addresses = new List<string>();
      foreach (ManagementObject o in searcher.Get())
      {
        foreach (PropertyData data in o.Properties)
        {
          if (data.Name == "IPAddress")
          {
            List<string> ips = new List<string>((string[])data.Value);
            ips.ForEach(delegate(string ip)
            {
              if (is_ip_v4(ip))
                ip_addresses.Add(ip);
            });
          }
        }
      }

      return ip_addresses.ToArray();
    }

    private static bool is_ip_v4(string ip)
    {
      // The pattern is not anchored, so any string containing four dot-separated runs of one to
      // three digits matches.
      Regex ip_regex = new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");
      return ip_regex.IsMatch(ip);
    }
  }
}
