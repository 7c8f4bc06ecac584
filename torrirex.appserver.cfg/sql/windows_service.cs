/*
 * Wraps a ServiceController for one named Windows service, exposing its status and a start call;
 * Dispose releases the controller and may be called more than once.
 */
using System.ServiceProcess;

namespace torrirex.appserver.cfg.sql {
    public class windows_service : os_service, System.IDisposable
    {
        public windows_service(string name)
        {
            _controller = new ServiceController(name);
        }
        public void Dispose()
        {
            if (_controller == null)
                return;
            _controller.Dispose();
            _controller = null;
        }
        public ServiceControllerStatus status { get { return _controller.Status; } }
        public void start() { _controller.Start(); }
        ServiceController _controller;
    }
}
