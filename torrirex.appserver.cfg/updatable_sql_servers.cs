/*
 * Write side of SQL Server configurations: store a configuration or remove its login.
 */
namespace torrirex.appserver.cfg
{

public interface updatable_sql_servers
{
	void update(sql_server_configuration config);
	void remove_login(sql_server_configuration config);
}

}
