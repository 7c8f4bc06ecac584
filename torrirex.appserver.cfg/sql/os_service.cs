/*
 * Disposable handle to an operating-system service that can be started and asked for its status.
 */
using System;
using System.ServiceProcess;

namespace torrirex.appserver.cfg.sql
{

public interface os_service : IDisposable
{
	void start();
	ServiceControllerStatus status { get; }
}

}
