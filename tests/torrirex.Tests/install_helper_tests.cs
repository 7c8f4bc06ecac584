/*
 * Tests the installer helpers. URL registration and access are checked in-process, out of process,
 * and through Main with a command name. Other tests cover the list of local IPv4 addresses and
 * granting a user admin roles on a reporting service. An out-of-process check returns null on
 * success or a structured exception record on failure. Main returns 0 on success and 1 for an
 * unknown command or missing argument.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using torrirex.install.helper.bll;
using Xunit;

namespace torrirex.tests
{
  public class install_helper_tests
  {
    /// <summary>
    /// Binding to port 0 makes the system pick a free port, which is read back and released.
    /// Another process could still claim it before the test uses it.
    /// </summary>
    internal static int free_port()
    {
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    [Fact]
    public void registration_passes_in_process_and_out_of_process()
    {
      string url = string.Format("http://localhost:{0}/reg/", free_port());
      // One URL is checked three ways: in-process, out of process where null means success, and
      // through Main where 0 means success.
      url_tester.test_registration_impl(url);
      Assert.Null(url_tester.test_registration_out_of_process(url));
      Assert.Equal(0, url_tester.Main(new[] { "test_registration", url }));
    }

    [Fact]
    public void access_reaches_the_listener()
    {
      string url = string.Format("http://localhost:{0}/t/", free_port());
      // Calling the access check three times on one URL shows that repeated runs succeed.
      for (int i = 0; i < 3; ++i)
        url_tester.test_access_impl(url, url);
      Assert.Null(url_tester.test_access_out_of_process(url, url));
    }

    [Fact]
    public void refused_port_comes_back_as_exception_info()
    {
      int port = free_port();
      // The listener uses one free port but the request goes to another where nothing listens. So
      // the connection is refused, and the record gives the exception type, the status name as
      // code, and an inner exception.
      var info = url_tester.test_access_out_of_process(
        string.Format("http://localhost:{0}/t/", port), string.Format("http://localhost:{0}/t/", free_port()));
      Assert.NotNull(info);
      Assert.Equal("System.Net.WebException", info.type);
      Assert.Equal("ConnectFailure", info.code);
      Assert.NotNull(info.inner);
    }

    [Fact]
    public void unknown_command_and_missing_argument_give_json_error()
    {
      Assert.Equal(1, url_tester.Main(new[] { "nothing" }));
      Assert.Equal(1, url_tester.Main(new[] { "test_registration" }));
    }

    [Fact]
    public void ip_addresses_are_this_machines_ipv4_addresses()
    {
      // Expected addresses come from interfaces that are up and not loopback, IPv4 only, in
      // enumeration order.
      var expected = NetworkInterface.GetAllNetworkInterfaces()
        .Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .SelectMany(a => a.GetIPProperties().UnicastAddresses)
        .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
        .Select(u => u.Address.ToString());
      Assert.Equal(expected, ip_helper.get_available_ip_addresses());
    }

    [Fact]
    public void ssrs_user_becomes_admin_once_on_home_and_system()
    {
      string url = "http://localhost/" + System.Guid.NewGuid().ToString("N");
      ssrs_helper.add_user_as_admin(url, @"DOMAIN\user");
      // Adding the same user twice still lists it once, after the administrators group, in both
      // the root item's and the system policies.
      ssrs_helper.add_user_as_admin(url, @"DOMAIN\user");
      var server = new install.helper.bll.ssrs.ReportingService2005 { Url = url + "/ReportService2005.asmx" };
      bool inherit;
      foreach (var policies in new[] { server.GetPolicies("/", out inherit), server.GetSystemPolicies() })
      {
        Assert.Equal(new[] { @"BUILTIN\Administrators", @"DOMAIN\user" }, policies.Select(p => p.GroupUserName));
        // Both entries in each list share the same Roles instance.
        Assert.Same(policies[0].Roles, policies[1].Roles);
      }
    }
  }
}
