/*
 * Starts Windows services by name and reports whether each is started or still starting. On
 * construction it scans the services registry key once, keeping only Win32 own-process,
 * shared-process or interactive services that have a Start value, keyed by lowercased name. start
 * checks a name against that snapshot and uses _started_services to avoid starting the same
 * service twice, including from concurrent callers. It opens the service through the injected
 * delegate, starts it if needed, and then polls until it is running or the timeout passes.
 */
using System;
using System.Collections.Generic;
using torrirex.utils;
using System.Data;

using torrirex.appserver.cfg.sql;

namespace torrirex.appserver.cfg.sql {
  public class sql_servers_services_impl : sql_servers_services {
    /// <summary>
    /// The factory delegate and the registry parameter let another registry or service
    /// implementation be supplied instead of the Windows ones.
    /// </summary>
    public delegate os_service open_os_service_delegate(string service_name);

    private readonly open_os_service_delegate _open_os_service;
    private readonly IDictionary<string, System.ServiceProcess.ServiceStartMode> _services_settings;
    private readonly List<string> _started_services; 
    public IDictionary<string, System.ServiceProcess.ServiceStartMode> services_settings { get { return _services_settings; } }

    public external_logging logging { get; set; }

    public sql_servers_services_impl()
      : this(new windows_registry(), delegate(string name) { return new windows_service(name); }) {
    }

    public sql_servers_services_impl(registry registry, open_os_service_delegate open_os_service) {
      _open_os_service = open_os_service;
      _services_settings = load_services(registry);
      _started_services = new List<string>();
    }

    public sql_server_state_enum start(string service_name, TimeSpan wait_timeout) {
      System.ServiceProcess.ServiceStartMode mode;
      // The lookup uses the lowercased name. A service missing from the snapshot returns unknown
      // without being opened. _started_services stores the name exactly as passed, so its checks
      // are case-sensitive.
      if(!_services_settings.TryGetValue(service_name.ToLower(), out mode)) return sql_server_state_enum.unknown;

      // A cheap first check before the service is opened; the same check is repeated under the
      // lock below.
      lock(_started_services)
        if(_started_services.Contains(service_name))
          return sql_server_state_enum.starting;

      using (os_service service = _open_os_service(service_name)) {
        var status = service.status;
        // The check is repeated because another thread may have recorded the service while its
        // status was being read.
        lock(_started_services) {
          if(_started_services.Contains(service_name))
            return sql_server_state_enum.starting;
          // A service that is already running is recorded and returned at once, with no waiting.
          if(status==System.ServiceProcess.ServiceControllerStatus.Running) {
            _started_services.Add(service_name);
            return sql_server_state_enum.started;
          }
          if(status == System.ServiceProcess.ServiceControllerStatus.StartPending) {
            _started_services.Add(service_name);
            return sql_server_state_enum.starting;
          }

          // start runs inside the lock, so concurrent callers cannot issue a second start for the
          // same service.
          try {
            service.start();
            _started_services.Add(service_name);
          }
          catch(Exception ex) {
            // A start error is ignored if the service still ended up running or start-pending.
            // Otherwise the innermost exception's message is wrapped in a new Exception.
            if (service.status == System.ServiceProcess.ServiceControllerStatus.Running ||
                service.status == System.ServiceProcess.ServiceControllerStatus.StartPending) {
              _started_services.Add(service_name);
            }
            else {
              throw new Exception(string.Format("Service {0} starting failed. {1}", service_name, start_sql_server_failed.find_inner_exception(ex).Message));
            }
          }
        }

        // The wait runs outside the lock. If the service is still not running when the timeout
        // ends, starting is returned.
        wait_for_status(service, System.ServiceProcess.ServiceControllerStatus.Running, wait_timeout);
        return service.status == System.ServiceProcess.ServiceControllerStatus.Running ?
          sql_server_state_enum.started : sql_server_state_enum.starting;
      }
    }

    private void wait_for_status(os_service service, System.ServiceProcess.ServiceControllerStatus desired_status, TimeSpan wait_timeout) {
      // A zero or negative timeout returns at once, so start reports the status read right after
      // starting.
      if(TimeSpan.Zero >= wait_timeout)
        return;

      DateTime t = DateTime.Now;
      // Polls every 100 ms; for example, a 2-second timeout allows about 20 status reads.
      while(DateTime.Now - t < wait_timeout && service.status != desired_status)
        System.Threading.Thread.Sleep(100);
    }

    private IDictionary<string, System.ServiceProcess.ServiceStartMode> load_services(registry registry) {
      IDictionary<string, System.ServiceProcess.ServiceStartMode> result = new Dictionary<string, System.ServiceProcess.ServiceStartMode>();
      try {
        const string key_name = @"SYSTEM\CurrentControlSet\Services";
        reg_key_params key = new reg_key_params(registry.LocalMachine, key_name);
        using (var services_key = key.open()) {
          foreach (string name in services_key.GetSubKeyNames()) {
            try {
              using (registry_key service_key = services_key.OpenSubKey(name)) {
                object v = service_key.GetValue("Type", null);
                // Only integer (DWORD) Type values are used; keys with a missing or other-typed
                // value are skipped.
                int? type = v as int?;
                if (!type.HasValue) continue;

                System.ServiceProcess.ServiceType service_type = (System.ServiceProcess.ServiceType)type.Value;
                // Driver and other service types without a Win32 or interactive flag are left out.
                if ((service_type & (System.ServiceProcess.ServiceType.Win32OwnProcess |
                                    System.ServiceProcess.ServiceType.Win32ShareProcess |
                                    System.ServiceProcess.ServiceType.InteractiveProcess)
                ) == 0) continue;

                v = service_key.GetValue("Start", null);
                int? start = v as int?;
                // The raw Start value is cast directly to ServiceStartMode.
                if (start.HasValue)
                  result.Add(name.ToLower(), (System.ServiceProcess.ServiceStartMode)start.Value);
              }
            }
            catch (Exception ex) {
              // An error reading one service key is logged, when logging is set, and the scan goes
              // on with the next key.
              if (logging != null)
                logging.error(ex);
            }
          }
        }
      } catch (Exception ex) {
        // If the Services key itself cannot be opened or listed, whatever was collected so far,
        // possibly nothing, is returned.
        if (logging != null)
          logging.error(ex);
      }
      return result;
    }
  }
}
