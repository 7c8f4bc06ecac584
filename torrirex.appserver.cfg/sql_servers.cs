namespace torrirex.appserver.cfg
{

/// <summary>
/// The SQL Server records and aliases, read and written.
/// </summary>
public interface sql_servers : readable_sql_servers, updatable_sql_servers
{
}

}
