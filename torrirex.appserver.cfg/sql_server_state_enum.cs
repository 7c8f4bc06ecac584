/*
 * State reported for a SQL Server after a start request.
 */
namespace torrirex.appserver.cfg
{
	public enum sql_server_state_enum
	{
		started,
		starting,
		unknown
	}
}
