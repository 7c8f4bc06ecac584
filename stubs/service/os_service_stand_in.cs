// Stand-in for a Windows service behind the service manager, which is not here (ServiceController
// throws on Linux). Handed in through sql_servers_services_impl's open_os_service_delegate: a
// service is stopped until started, then running, and keeps that state by name in this process.
using System.Collections.Generic;
using System.ServiceProcess;
using torrirex.appserver.cfg.sql;

namespace torrirex.stubs
{
    public class os_service_stand_in : os_service
    {
        private static readonly Dictionary<string, ServiceControllerStatus> statuses = new Dictionary<string, ServiceControllerStatus>();
        private readonly string name_;

        public os_service_stand_in(string name)
        {
            name_ = name;
        }

        public ServiceControllerStatus status
        {
            get
            {
                lock (statuses)
                {
                    ServiceControllerStatus s;
                    return statuses.TryGetValue(name_, out s) ? s : ServiceControllerStatus.Stopped;
                }
            }
        }

        public void start()
        {
            lock (statuses)
                statuses[name_] = ServiceControllerStatus.Running;
        }

        public void Dispose() { }
    }
}
