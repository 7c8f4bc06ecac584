/*
 * Compares, reads and rewrites the database tag that records, in encoded form, the product line a
 * database is set up for. Each operation has overloads that open a SqlConnection from a connection
 * string, or wrap an open connection in database_tag_io_db, and then work on the database_tag_io
 * abstraction, where the logic lives. Errors opening the connection propagate to the caller.
 * Errors reading, writing or decoding the tag turn into a lenient result instead: a passing check,
 * a null tag, or false from a write.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace torrirex.appserver.cfg
{
	public class database_tag_utility
	{
		public static bool write_tag(string conn_string, system_id sys_id)
		{
			using (var conn = new SqlConnection(conn_string))
			{
				conn.Open();
				try
				{
					return write_tag(conn, sys_id);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static bool write_tag(IDbConnection conn, system_id sys_id)
		{
			return write_tag(new database_tag_io_db(conn), sys_id);
		}

		public static bool write_tag(database_tag_io io, system_id sys_id)
		{
			try
			{
				// If the old tag cannot be read, the log records it as empty and the write still
				// goes ahead.
				string old_tag = "";
				try
				{
					old_tag = io.read();
				}
				catch (Exception)
				{ }

				string new_tag = database_tag.encode(product_line_of(sys_id));

				bool success = io.write(new_tag);
				// The log line holds the encoded forms of both tags and is written whether or not
				// the write succeeded.
				io.log(string.Format("database tag changed. old: {0}. new: {1}", old_tag, new_tag));
				return success;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static database_tag read_tag(string conn_string)
		{
			using (var conn = new SqlConnection(conn_string))
			{
				conn.Open();
				try
				{
					var io = new database_tag_io_db(conn);

					try
					{
						return new database_tag(io.read());
					}
					catch (Exception) { }
				}
				finally
				{
					conn.Close();
				}
			}

			// Reached only when reading throws; a successful read with no stored tag returns an
			// empty tag instead.
			return null;
		}

		public static database_tag_check_result check_tag(string conn_string, system_id sys_id)
		{
			using (var conn = new SqlConnection(conn_string))
			{
				conn.Open();
				try
				{
					return check_tag(conn, sys_id);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static database_tag_check_result check_tag(IDbConnection conn, system_id sys_id)
		{
			return check_tag(new database_tag_io_db(conn), sys_id);
		}

		public static database_tag_check_result check_tag(database_tag_io io, system_id sys_id)
		{
			try
			{
				var db_tag = new database_tag(io.read());

				return check_tag(db_tag, sys_id);
			}
			catch (Exception) { }

			// A read failure is treated as a passing check that asks for no rewrite.
			return new database_tag_check_result() { success = true, message = "", tag_must_be_set = false };
		}

		public static database_tag_check_result check_tag(database_tag tag, system_id sys_id)
		{
			return check_tag(tag, product_line_of(sys_id));
		}

		/// <summary>
		/// An empty product line counts as "workgroups", both when the tag is written and when it is checked.
		/// </summary>
		private static string product_line_of(system_id sys_id)
		{
			return string.IsNullOrEmpty(sys_id.product_line) ? "workgroups" : sys_id.product_line;
		}

		private static database_tag_check_result check_tag(database_tag tag, string product_line)
		{
			bool tag_must_be_set = false;
			try
			{
				if (tag.empty)
				{
					tag_must_be_set = true;
				}
				else
				{
					// A mismatch is tolerated only when the running line is workgroups. For
					// example, running workgroups against a tag that decodes to X gives success
					// with tag_must_be_set, while running X against a workgroups tag gives
					// failure.
					if (product_line != tag.value)
					{
						return (product_line == "workgroups")
							? new database_tag_check_result() { success = true, message = string.Format("{0} databases are not supported by {1}.", licensing.product_line.product_line_name(tag.value), licensing.product_line.product_line_name(product_line)), tag_must_be_set = true }
							: new database_tag_check_result() { success = false, message = string.Format("{0} databases are not supported by {1}.", licensing.product_line.product_line_name(tag.value), licensing.product_line.product_line_name(product_line)), tag_must_be_set = false };
					}
				}
			}
			catch (Exception)
			{ }

			// Reached for an empty tag (success, rewrite needed), for a matching tag, or for a tag
			// that failed to decode, which passes without a rewrite because the tag was not empty.
			return new database_tag_check_result() { success = true, message = "", tag_must_be_set = tag_must_be_set };
		}

	}

}
