/*
 * Exception thrown when starting a local SQL Server fails. find_inner_exception follows
 * InnerException links to the deepest cause and returns it, or returns e itself when it has none;
 * e must be non-null.
 */
using System;
using System.Runtime.Serialization;

namespace torrirex.appserver.cfg.sql
{
    [Serializable]
    public class start_sql_server_failed : torrirex.appserver.defs.appserver_exception
    {

        public start_sql_server_failed(string msg) : base(msg) { }
        public start_sql_server_failed(string msg, Exception inner) : base(msg, inner) { }
        protected start_sql_server_failed(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static Exception find_inner_exception(Exception e)
        {
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e;
        }
    }
}
