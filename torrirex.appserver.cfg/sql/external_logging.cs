/*
 * Logging sink at info, warning and error levels; errors may also be given as exceptions.
 */
using System;

namespace torrirex.appserver.cfg.sql
{

public interface external_logging
{
	void info(string msg);
	void warning(string msg);
	void error(string msg);
	void error(Exception exception);
}

}
