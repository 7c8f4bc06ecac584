// Stand-in for the WMI classes of System.Management that ip_helper calls. WMI is not here (Mono's
// System.Management throws NotImplementedException), so this answers the one query the helper asks,
// Win32_NetworkAdapterConfiguration with IPEnabled = True, from this machine's adapters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
  public class PropertyData
  {
    public PropertyData(string name, object value)
    {
      Name = name;
      Value = value;
    }
    public string Name { get; private set; }
    public object Value { get; private set; }
  }

  public class ManagementObject
  {
    public ManagementObject(IEnumerable<PropertyData> properties)
    {
      Properties = properties.ToList();
    }
    public IList<PropertyData> Properties { get; private set; }
  }

  public class ManagementObjectSearcher
  {
    private readonly string query;

    public ManagementObjectSearcher(string query)
    {
      this.query = query;
    }

    /// <summary>
    /// One object per adapter that is up and has addresses; loopback is no network adapter
    /// configuration in WMI, so it is left out.
    /// </summary>
    public IEnumerable<ManagementObject> Get()
    {
      if (query.IndexOf("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase) < 0
        || query.IndexOf("IPEnabled = True", StringComparison.OrdinalIgnoreCase) < 0)
        throw new NotSupportedException(query);
      return NetworkInterface.GetAllNetworkInterfaces()
        .Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .Select(a => a.GetIPProperties().UnicastAddresses.Select(u => u.Address.ToString()).ToArray())
        .Where(ips => ips.Length > 0)
        .Select(ips => new ManagementObject(new[] { new PropertyData("IPEnabled", true), new PropertyData("IPAddress", ips) }))
        .ToList();
    }
  }
}
