/*
 * Decides whether a SQL Server named in connection parameters runs on this machine and, if so,
 * starts its Windows service. start splits the server into an alias and an instance and resolves
 * the alias to a machine name through the registry's alias records. It then compares that name
 * with the local names collected once in the constructor. Only when they match is the service
 * started through the sql_servers_services object; otherwise the state is reported as unknown. Any
 * failure is rethrown as start_sql_server_failed.
 */
using System;
using System.Collections.Generic;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg.sql
{
   public class sql_server_instances_impl: MarshalByRefObject, sql_server_instances
   {
      /// <summary>
      /// The default wiring uses sql_servers_services_impl, so the logging setter can reach it.
      /// </summary>
      public sql_server_instances_impl(sql_servers sql_servers): this(sql_servers, new sql_servers_services_impl())
      {}

      public sql_server_instances_impl(
         sql_servers sql_servers_registry
         , sql_servers_services servers_services
         )
      {
         // _services must be assigned before the logging assignment below, because the setter
         // reads it to forward the logger.
         _sql_servers_registry = sql_servers_registry;
         _services = servers_services;
         _local_machine_names = get_local_machine_names();
         logging = new nop_external_logging();
      }

      public sql_server_state_enum start(string name, db_connection_params db_connection_params, TimeSpan wait_timeout)
      {
         try
         {
            // Every exception from do_start is wrapped with the server and database in its
            // message, including one caused by a null server name.
            return do_start(db_connection_params, wait_timeout);
         }
         catch (Exception e)
         {
            throw new start_sql_server_failed(
               string.Format(
                  "Local SQL Server {0} for the database {1} starting failed."
                  , db_connection_params.server
                  , db_connection_params.database)
               , e);
         }
      }

      private sql_server_state_enum do_start(db_connection_params db_connection_params, TimeSpan wait_timeout)
      {
         var instance = db_connection_params.server;
         var database = db_connection_params.database;
         string alias;
         string instance_name;
         split_alias_instance(instance, out alias, out instance_name);
         var machine_name = find_machine_name_by_alias(alias);
         if (string.IsNullOrEmpty(machine_name))
         {
            logging.warning(string.Format(
               "WARNING: alias {0} of SQL server {1} for {2} database is not found in ObvaZo\\SQL database."
               , alias
               , instance
               , database));
            return sql_server_state_enum.unknown;
         }
         if (!_local_machine_names.Contains(machine_name))
         {
            return sql_server_state_enum.unknown;
         }
         logging.info(string.Format("Starting Local SQL Server {0} for {1} database ({2} secs timeout) ..."
            , instance
            , database
            , wait_timeout.TotalSeconds));
         // A default instance runs as the service MSSQLServer, and a named one as MSSQL$ plus its
         // name. For example, server "host\SQLEXPRESS" gives the service "MSSQL$SQLEXPRESS".
         var service_name = string.IsNullOrEmpty(instance_name) ? "MSSQLServer" : "MSSQL$" + instance_name;
         return _services.start(service_name, wait_timeout);
      }

      private void split_alias_instance(string name, out string alias, out string instance)
      {
         // Only the first two parts are used, so "a\b\c" yields alias "a" and instance "b". A name
         // with no backslash has an empty instance.
         var instance_parts = name.Split('\\');
         alias = instance_parts[0] ?? "";
         instance = instance_parts.Length > 1 ? (instance_parts[1] ?? "") : "";
      }

      /// <summary>
      /// Names are lowercased to match the lowercased result of find_machine_name_by_alias.
      /// Failures are swallowed, so the list may be empty, and then no server counts as local.
      /// </summary>
      private List<string> get_local_machine_names()
      {
         var names = new List<string>();
         try
         {
            names.Add(System.Net.Dns.GetHostName().ToLower());
         }
         catch {}
         try
         {
            var machine_name = System.Environment.MachineName.ToLower();
            if (!names.Contains(machine_name))
               names.Add(machine_name);
         }
         catch {}
         return names;
      }

      private string find_machine_name_by_alias(string alias)
      {
         foreach (var server in _sql_servers_registry.aliases())
         {
            // The alias match ignores case. The first matching record wins, and "" means that none
            // was found.
            if (string.Compare(alias, server.alias_name, true) == 0)
            {
               return server.machine_name.ToLower();
            }
         }
         return "";
      }

      public external_logging logging
      {
         get { return _logging; }
         set
         {
            _logging = value;
            // Only the concrete sql_servers_services_impl receives the logger; other
            // implementations keep their own.
            var services_impl = _services as sql_servers_services_impl;
            if (services_impl != null)
            {
               services_impl.logging = value;
            }
         }
      }

      private readonly sql_servers _sql_servers_registry;
      private readonly sql_servers_services _services;
      private readonly List<string> _local_machine_names;
      private external_logging _logging;

      public override object InitializeLifetimeService()
      {
         return null; // Returning null designates an infinite non-expiring lease.
      }
   }
}
