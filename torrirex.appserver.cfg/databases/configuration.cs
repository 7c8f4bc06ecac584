/*
 * Contract for one instance's named database links, readable by name, as an array or as a
 * sequence, with add and remove by name.
 */
using System.Collections.Generic;

namespace torrirex.appserver.cfg.databases
{

public interface configuration
{
	string instance_name { get; }
	string[] names { get; }
	db_link_info[] databases { get; }
	IEnumerable<db_link_info> enumerate_databases();
	db_link_info get(string db_name);
	void add(db_link_info db);
	void remove(string db_name);
}

}
