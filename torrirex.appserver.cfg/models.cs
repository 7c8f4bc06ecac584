/*
 * Plain mutable data classes: the connection details of an SQL Server instance, and an alias that
 * maps a name to a machine name.
 */
namespace torrirex.appserver.cfg
{
    public class sql_server_configuration
    {
        public string host;
        public string machine_name;
        public string instance_name;
        public int port = 0;
        public string version;
        public string edition;
        public string login;
        public string password;
    }

    public class sql_server_alias
    {
        public string alias_name = "";
        public string machine_name = "";
    }
}
