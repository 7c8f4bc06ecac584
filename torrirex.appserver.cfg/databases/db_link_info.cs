/*
 * Serializable value types for database link settings. A default link from make() has a null name,
 * which empty() treats as no link, and encrypted only wraps a string without changing it.
 */
namespace torrirex.appserver.cfg.databases
{
    [System.Serializable]
    public struct encrypted { 
        public encrypted(string v)
        {
            value_ = v;
        }

        public string value { get { return value_; } }

        readonly string value_;
    }

    [System.Serializable]
    public struct db_link_info
    {
        public string name; //-V3005
        public string sql_server; //-V3005
        public string sql_database; //-V3005
        public string sql_login; //-V3005
        public string sql_password; //-V3005
        
        public static db_link_info make()
        {
            return new db_link_info();
        }

        public bool empty()
        {
            return string.IsNullOrEmpty(name);
        }
    }
}
