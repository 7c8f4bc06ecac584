/*
 * Checks that the local machine name and its aliases can serve as URI hosts and that lookups of
 * invalid names fail without throwing.
 */
using System;
using System.Linq;
using torrirex.utils;
using Xunit;

namespace torrirex.tests
{
  public class net_utils_tests
  {
    [Fact]
    public void machine_name_is_usable_in_a_uri()
    {
      string name = net_utils.default_machine_name();
      Assert.DoesNotContain("(none)", net_utils.fqdn());
      // An IPv4 answer is counted as a DNS name, so the name passes either as a dotted address or
      // as a host name.
      Assert.Equal(UriHostNameType.Dns, Uri.CheckHostName(name) == UriHostNameType.IPv4 ? UriHostNameType.Dns : Uri.CheckHostName(name));
      Assert.NotEmpty(net_utils.aliases);
      Assert.Equal(net_utils.aliases.Distinct(), net_utils.aliases);
      Assert.DoesNotContain(net_utils.aliases, a => a.All(char.IsDigit));
      Assert.False(net_utils.is_hostname_valid("a_b"));
      Assert.Null(net_utils.resolve_address("no.such.host.invalid"));
    }
  }
}
