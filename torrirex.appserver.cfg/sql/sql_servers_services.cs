/*
 * Starts a named SQL Server service, waiting up to a timeout, and reports its state.
 */
using System;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg.sql
{

public interface sql_servers_services
{
	sql_server_state_enum start(string service_name, TimeSpan timeout);
}

}
