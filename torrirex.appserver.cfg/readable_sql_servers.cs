/*
 * Read-only lookup of SQL Server configurations, by an existing configuration or by host, instance
 * and login, plus their aliases.
 */
using System.Collections.Generic;

namespace torrirex.appserver.cfg
{

public interface readable_sql_servers
{
	sql_server_configuration lookup(sql_server_configuration config);
	sql_server_configuration lookup(string host, string instance_name, string login);
	IEnumerable<sql_server_alias> aliases();
}

}
