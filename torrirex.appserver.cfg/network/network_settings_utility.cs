/*
 * Supplies host aliases from net_utils and fixed candidate port lists for the HTTP and ORB
 * settings.
 */
using torrirex.utils;

namespace torrirex.appserver.cfg.network {
  public class network_settings_utility {
    public static string[] host_aliases() {
      return net_utils.aliases;
    }

    public static int[] default_http_ports() {
      // A new array is built on each call, so callers may change the one they get.
      return new int[] { 80, 8000, 8080, 3128, 443 };
    }

    public static int[] default_orb_ports() {
      return new int[] { 7000, 443 };
    }
  }
}
