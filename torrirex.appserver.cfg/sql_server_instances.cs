/*
 * Starts a named SQL Server instance using connection parameters, waiting up to a timeout, and
 * reports its state.
 */
using System;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg
{

public interface sql_server_instances
{
	sql_server_state_enum start(string name, db_connection_params db_connection_params, TimeSpan wait_timeout);
}

}
