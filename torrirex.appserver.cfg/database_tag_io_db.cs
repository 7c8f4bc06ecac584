/*
 * Reads, writes and logs the database tag through SQL Server, on a connection the caller has
 * already opened. The tag lives in a system registry under the name database.tag and is reached
 * through stored procedures. Writes and log entries each run in their own transaction on that
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace torrirex.appserver.cfg
{
	public class database_tag_io_db : database_tag_io
	{
		private readonly IDbConnection _conn;
		public database_tag_io_db(IDbConnection conn)
		{
			_conn = conn;
		}

		public string read()
		{
			var cmd_text = @"declare @out as varchar(8000)
exec sp_core_get_system_registry_string @aName='database.tag', @aValue=@out output, @aDefault=null
select @out as 'tag'";

			// The connection must be a SqlConnection here; the command runs without a transaction.
			var cmd = new SqlCommand(cmd_text, _conn as SqlConnection);
			var r = cmd.ExecuteReader();
			try
			{
				// No stored tag comes back as NULL, which reads as "".
				return r != null && r.Read() ? (r[0] as string ?? "") : "";
			}
			finally
			{
				if (r != null)
					r.Close();
			}
		}

		public bool write(string encoded_value)
		{
			try
			{
				// If anything fails before Commit, disposing the uncommitted transaction rolls it
				// back, and false is returned instead of an exception.
				using (var tx = _conn.BeginTransaction())
				{
					string query_text = "exec sp_core_set_system_registry_string @aName='database.tag', @aValue=@value";
					var cmd = new SqlCommand(query_text, tx.Connection as SqlConnection, tx as SqlTransaction);
					cmd.Parameters.AddWithValue("@value", encoded_value ?? "");

					cmd.ExecuteNonQuery();

					tx.Commit();

					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void log(string message)
		{
			try
			{
				using (var tx = _conn.BeginTransaction())
				{
					// Adds one history row per row of database_state, stamped with the server time
					// and this message. Failures are ignored, so logging never interrupts the tag
					// update.
					string query_text = @"insert into database_state_history (application_family, state, last_table, version, timestamp, message, engine_info ) 
  select application_family, state, last_table, version, getdate(), @message, 'torrirex.appserver.cfg' from database_state";
					var cmd = new SqlCommand(query_text, tx.Connection as SqlConnection, tx as SqlTransaction);
					cmd.Parameters.AddWithValue("@message", message ?? "");

					cmd.ExecuteNonQuery();

					tx.Commit();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
