/*
 * Checks whether the HTTP binding can be used and reached, in stages. First it tries to register a
 * listener on the binding URL. If that fails, it asks whatever answers locally and at the public
 * root whether it is an Application Server, to tell a conflict apart from the same server already
 * listening. If registration succeeds, it sends a round-trip request first through the local base
 * address and then through the public root. The first failure decides the returned result, whose
 * flags weaken from "cannot register" to "not reachable publicly".
 */
using System;
using torrirex.appserver.cfg;

namespace torrirex.appserver.cfg.network {
  public class network_settings_tester {
    public static network_settings_testing_result test(network_settings settings) {
      // The registration URL is the full binding text. Local access is tested through the
      // binding's base address.
      var http_binding = new binding(settings.http_binding);
      string registration_url = http_binding.ToString();
      string access_url_for_local_test = http_binding.base_address.ToString();

      // A null result means the listener opened and closed without error.
      var ex = url_tester.test_registration(registration_url);
      if(ex != null) {
        // Check if the URL is used by an Application Server instance
        url_tester.appserver_info appserver_access_info;
        try {
          // check_appserver throws on any network or parse failure. The catch below treats that as
          // a non-Application Server program holding the URL.
          appserver_access_info = url_tester.check_appserver(access_url_for_local_test);
          // If the instance name differs from these settings, another instance owns the URL. If it
          // matches, the check goes on to the public root.
          if (appserver_access_info.instance_name != settings.instance_name)
            return result.cannot_be_registered(ex,
              "Access URL is used by another instance of Application Server. Please specify a different access URL.");
        }
        catch(Exception) {
          return result.cannot_be_registered(ex, "Access URL is used by another application. Please specify a different access URL.");
        }

        // Check remote Application Server
        try {
          // If the local and public answers share a hostname and instance name, a fully successful
          // result is returned, even though registration itself failed.
          var public_appserver_access_info = url_tester.check_appserver(settings.http_public_root.ToString());
          if(appserver_access_info.hostname != public_appserver_access_info.hostname)
            return result.cannot_be_registered(ex, "Access URL is used by another Application Server on different computer. Please specify a different access URL.");
          if (appserver_access_info.instance_name != public_appserver_access_info.instance_name)
            return result.cannot_be_registered(ex, "Access URL is used by another instance of Application Server. Please specify a different access URL.");

          return new result();
        }
        catch(Exception) {
          // If the public root cannot be queried, the server is still usable, so only the optional
          // (non-critical) message is set.
          return result.cannot_be_accessed_publicly(ex, "Application Server will operate but will be not accessible through access URL.\nPlease specify a different access URL.");
        }
      }


      // Reached only when registration succeeded. This round trip both listens on the registration
      // URL and sends to the access URL.
      ex = url_tester.test_access(registration_url, access_url_for_local_test);
      if(ex!=null) {
        return result.cannot_be_accessed_locally(ex, "Application Server will be not accessible through access URL. Please check your network connectivity and firewall settings.");
      }
      
      ex = url_tester.test_access(registration_url, settings.http_public_root.ToString());
      if(ex!=null) {
        return result.cannot_be_accessed_publicly(ex, "Application Server will operate but will be not accessible through access URL.\nPlease specify a different access URL.");
      }

      return new result();
    }

    /// <summary>
    /// Failures that block operation go in the critical fields. A failure that only affects public
    /// reachability goes in the optional fields.
    /// </summary>
    class result : network_settings_testing_result {
      public bool canbe_registered { get; private set; }
      public bool accressible_locally { get; private set; }
      public bool accressible_publicly { get; private set; }

      public string critical_message { get; private set; }
      public url_tester_exception_info critical_details { get; private set; }

      public string optional_message { get; private set; }
      public url_tester_exception_info optional_details { get; private set; }

      /// <summary>
      /// A success result: all flags true, empty messages, no details.
      /// </summary>
      public result() {
        canbe_registered = accressible_locally = accressible_publicly = true;
        critical_details = optional_details = null;
        critical_message = optional_message = "";
      }

      /// <summary>
      /// Cannot register implies neither kind of access. In every factory, an empty msg falls back
      /// to the exception's own message.
      /// </summary>
      public static result cannot_be_registered(url_tester_exception_info ex, string msg) {
        return new result {
          canbe_registered = false,
          accressible_locally = false,
          accressible_publicly = false,
          critical_message = string.IsNullOrEmpty(msg) ? ex.message : msg,
          critical_details = ex
        };
      }

      /// <summary>
      /// Registration succeeded but the local round trip failed, so public access is also reported
      /// as false.
      /// </summary>
      public static result cannot_be_accessed_locally(url_tester_exception_info ex, string msg) {
        return new result {
          canbe_registered = true,
          accressible_locally = false,
          accressible_publicly = false,
          critical_message = string.IsNullOrEmpty(msg) ? ex.message : msg,
          critical_details = ex
        };
      }

      /// <summary>
      /// Only public reachability failed, so the failure is recorded as optional and the critical
      /// fields keep their empty defaults.
      /// </summary>
      public static result cannot_be_accessed_publicly(url_tester_exception_info ex, string msg) {
        return new result {
          canbe_registered = true,
          accressible_locally = true,
          accressible_publicly = false,
          optional_message = string.IsNullOrEmpty(msg) ? ex.message : msg,
          optional_details = ex
        };
      }
    }

  }
}
