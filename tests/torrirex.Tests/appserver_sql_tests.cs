/*
 * Tests the SQL server side of the application server. It covers the repository of server records,
 * aliases and per-login passwords, and the start of a local instance's service through
 * os_service_stand_in. It also covers the database tag that ties a database to a product line, and
 * the golinks and statistics channel URLs. Registry data goes through windows_registry, and names
 * get a GUID part so leftovers from other runs never match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torrirex.appserver.cfg;
using torrirex.appserver.cfg.licensing;
using torrirex.appserver.cfg.sql;
using torrirex.appserver.defs;
using torrirex.stubs;
using torrirex.utils;
using Xunit;

namespace torrirex.tests
{
  public class appserver_sql_tests
  {
    static string unique(string prefix)
    {
      // The name is the prefix plus the first 8 hex digits of a new GUID.
      return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    [Fact]
    public void sql_server_records_aliases_and_logins()
    {
      var repo = new sql_servers_repository();
      string alias = unique("alias"), machine = unique("M");
      repo.update(new sql_server_configuration { host = alias, machine_name = machine, instance_name = "Inst", port = 1433, edition = "Standard", version = "10.0", login = "sa", password = "secret" });
      // The lookup matches the instance without regard to case ("Inst" was stored, "inst" is
      // found) and keys passwords by login. Another login on the same server gives the record with
      // a null password. An unknown host gives null, and an empty host throws.
      var found = repo.lookup(alias, "inst", "sa");
      Assert.Equal(alias, found.host);
      Assert.Equal(machine.ToLower(), found.machine_name.ToLower());
      Assert.Equal(1433, found.port);
      Assert.Equal("Standard", found.edition);
      Assert.Equal("secret", found.password);
      Assert.Null(repo.lookup(alias, "inst", "other").password);
      Assert.Null(repo.lookup(unique("nohost"), "", "sa"));
      Assert.Throws<Exception>(() => repo.lookup("", "", "sa"));
      Assert.Contains(repo.aliases(), a => a.alias_name.ToLower() == alias.ToLower());
      // A second update for the same alias and instance adds the "app" login without a
      // machine_name. remove_login then drops "sa" by machine and instance and leaves "app" in
      // place.
      repo.update(new sql_server_configuration { host = alias, instance_name = "Inst", login = "app", password = "apppw" });
      Assert.Equal("apppw", repo.lookup(alias, "Inst", "app").password);
      repo.remove_login(new sql_server_configuration { machine_name = machine, instance_name = "Inst", login = "sa" });
      Assert.Null(repo.lookup(alias, "Inst", "sa").password);
      Assert.Equal("apppw", repo.lookup(alias, "Inst", "app").password);
      var request = new sql_server_configuration { host = unique("x"), instance_name = "" };
      // For a host with no record and an empty instance, lookup must hand back the very same
      // request object.
      Assert.Same(request, repo.lookup(request));
      // find on a registry key that was never created returns false rather than throwing.
      Assert.False(new sql_servers_storage().find(new reg_key_params(new windows_registry().LocalMachine, @"Software\" + unique("none")), "sql"));
    }

    [Fact]
    public void local_sql_server_service_is_started_once()
    {
      var registry = new windows_registry();
      string instance = unique("INST");
      string service = "MSSQL$" + instance;
      // A fake service entry is written. Type 16 is the service manager's value for a service in
      // its own process, and Start 3 its value for manual start, which services_settings must
      // report under the lower-cased name.
      using (var k = new reg_key_params(registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + service).create())
      {
        k.SetValue("Type", 16);
        k.SetValue("Start", 3);
      }
      string alias = unique("local");
      var repo = new sql_servers_repository();
      // The machine name is this host's, so the instance counts as local and its service is the
      // one to start.
      repo.update(new sql_server_configuration { host = alias, machine_name = System.Net.Dns.GetHostName(), instance_name = instance });
      var services = new sql_servers_services_impl(registry, name => new os_service_stand_in(name));
      Assert.Equal(System.ServiceProcess.ServiceStartMode.Manual, services.services_settings[service.ToLower()]);
      var instances = new sql_server_instances_impl(repo, services);
      var db = new db_connection_params(alias + "\\" + instance, "db", "sa", "pw");
      Assert.Equal(sql_server_state_enum.started, instances.start("db", db, TimeSpan.FromSeconds(1)));
      Assert.Equal(System.ServiceProcess.ServiceControllerStatus.Running, new os_service_stand_in(service).status);
      // The first start finds the service stopped and gives started. The second finds it already
      // running and gives starting.
      Assert.Equal(sql_server_state_enum.starting, instances.start("db", db, TimeSpan.FromSeconds(1)));
      // An unknown host, or a service name with no registry entry, gives unknown even with a zero
      // timeout.
      Assert.Equal(sql_server_state_enum.unknown, instances.start("db", new db_connection_params(unique("nowhere"), "db", "", ""), TimeSpan.Zero));
      Assert.Equal(sql_server_state_enum.unknown, services.start("MSSQL$NOTINSTALLED", TimeSpan.Zero));
    }

    /// <summary>
    /// read throws while value is null, so a tag that cannot be read can be tested. write always
    /// succeeds, and log gathers messages for the assertions.
    /// </summary>
    class memory_tag_io : database_tag_io
    {
      public string value;
      public readonly List<string> logged = new List<string>();
      public string read() { if (value == null) throw new InvalidOperationException(); return value; }
      public bool write(string encoded_value) { value = encoded_value; return true; }
      public void log(string message) { logged.Add(message); }
    }

    [Fact]
    public void database_tag_is_written_read_and_checked()
    {
      var io = new memory_tag_io { value = "" };
      // An empty tag must be set for a real system id. After write_tag, the decoded tag holds the
      // product line "pl", and one log line shows the old and new encoded values.
      Assert.True(database_tag_utility.check_tag(io, new system_id("c", 1, "pl")).tag_must_be_set);
      Assert.True(database_tag_utility.write_tag(io, new system_id("c", 1, "pl")));
      Assert.Equal("pl", new database_tag(io.value).value);
      Assert.Equal("database tag changed. old: . new: " + io.value, io.logged.Single());
      var same = database_tag_utility.check_tag(io, new system_id("c", 1, "pl"));
      Assert.True(same.success);
      Assert.False(same.tag_must_be_set);
      // A tag for "pl" fails a system id with another product line, and the message says the
      // databases are not supported.
      var other = database_tag_utility.check_tag(io, new system_id("c", 1, "other"));
      Assert.False(other.success);
      Assert.Contains("databases are not supported by", other.message);
      // A default system_id passes a tagged database and asks for the tag to be set. It also
      // passes a tag that cannot be read, and after writing to an empty tag it asks for nothing
      // more.
      var workgroups = database_tag_utility.check_tag(io, new system_id());
      Assert.True(workgroups.success && workgroups.tag_must_be_set);
      Assert.True(database_tag_utility.check_tag(new memory_tag_io(), new system_id()).success);
      var untagged = new memory_tag_io { value = "" };
      Assert.True(database_tag_utility.write_tag(untagged, new system_id()));
      Assert.False(database_tag_utility.check_tag(untagged, new system_id()).tag_must_be_set);
      Assert.True(database_tag.create_from_plain("").empty);
    }

    /// <summary>
    /// Fixed answers feed channel_config: build_version "5.1", and not package_version, becomes the
    /// version in the stat URL.
    /// </summary>
    class appserver : appserver_configuration
    {
      public string hostname { get { return "h"; } }
      public string build_version { get { return "5.1"; } }
      public string instance_name { get { return ""; } }
      public int tcp_orb_port { get { return 7000; } }
      public string product_line { get { return "pl"; } }
      public string product_name { get { return "p"; } }
      public int instance_id { get { return 1; } }
      public string customer_id { get { return "c"; } }
      public string installation_id { get { return ""; } }
      public string package_version { get { return "5.1.2"; } }
      public string status { get { return "ok"; } }
      public bool sandbox_mode { get { return false; } }
      public string sandbox_request_url { get { return ""; } }
    }

    [Fact]
    public void golinks_and_channel_urls_carry_the_query_parameters()
    {
      string name = appserver_cfg_tests.new_instance();
      var storage = appserver_cfg_tests.storage_with(name, "Product Line", "pl", "Package Build", "5.1.2", "Statistics Address", "http://stats.example/ch");
      var golinks = new golinks_urls(storage, new store(new registry_storage(new windows_registry(), name), storage.system_id, null));
      // The path parts are joined to "help" with semicolons, and the query carries the product
      // line and package from storage, then the app and version given.
      Assert.Equal("http://www.golinks.example/go/help;a;b?product=pl&package=5.1.2&app=client&version=2",
        golinks.get("help", new[] { "a", "b" }, new torrirex.appserver.defs.golinks.application_version { app = "client", version = "2" }));
      var channel = new channel_config(new channel_storage(storage), golinks, new appserver());
      // The stat address adds the query to the seeded Statistics Address, while the feedback
      // address has no query.
      Assert.Equal("http://stats.example/ch/submit_stat?product=pl&package=5.1.2&app=appserver&platform=win&version=5.1", channel.submit_stat_address.ToString());
      Assert.Equal("http://stats.example/ch/submit_feedback", channel.submit_feedback_address.ToString());
      // The period starts at 7. 14 is stored and seen by a new channel_config, while after setting
      // 30 the period reads back as 7.
      Assert.Equal(7, channel.sending_period_days);
      channel.sending_period_days = 14;
      Assert.Equal(14, new channel_config(new channel_storage(storage), golinks, new appserver()).sending_period_days);
      channel.sending_period_days = 30;
      Assert.Equal(7, channel.sending_period_days);
      // The installation id is made once as 32 characters, and later calls return the same one.
      // Usage statistics start as not allowed.
      string id = channel.make_sure_installation_id_exists();
      Assert.Equal(32, id.Length);
      Assert.Equal(id, channel.make_sure_installation_id_exists());
      Assert.False(channel.usage_statistics_allowed);
    }
  }
}
