/*
 * Serializable record of a named database link whose password is held as the encrypted type.
 */
using System;

namespace torrirex.appserver.cfg.databases
{

[Serializable]
public struct stored_db_link_info
{
	public string name;
	public string sql_server;
	public string sql_database;
	public string sql_login;
	public encrypted sql_password;
}

}
