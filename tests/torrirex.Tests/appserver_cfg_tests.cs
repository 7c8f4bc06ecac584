/*
 * Tests the application server's configuration against a real registry and local HTTP ports. Each
 * test makes a fresh instance name, so its registry values start empty and never meet another
 * test's. It seeds values with storage_with, then runs the instance, network, database-link and
 * legacy-migration code and checks what comes back. new_instance and storage_with are internal,
 * and appserver_sql_tests reuses them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using torrirex.appserver.cfg;
using torrirex.appserver.cfg.databases;
using torrirex.appserver.cfg.databases.legacy;
using torrirex.appserver.cfg.network;
using torrirex.appserver.cfg.network.legacy;
using torrirex.utils;
using Xunit;

namespace torrirex.tests
{
  public class appserver_cfg_tests
  {
    /// <summary>
    /// The name is "t" plus the first 10 hex digits of a new GUID, so it is always 11 characters
    /// long.
    /// </summary>
    internal static string new_instance()
    {
      return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
    }

    /// <summary>
    /// The values are read as name, value pairs: values[0] is cast to string as a registry value
    /// name and values[1] is its data. An odd count throws IndexOutOfRangeException on the last
    /// name. The root key is created if needed and disposed after the writes.
    /// </summary>
    internal static cfg_storage storage_with(string instance, params object[] values)
    {
      var storage = new cfg_storage(new windows_registry(), instance);
      using (var k = storage.root_key.create())
        for (int i = 0; i < values.Length; i += 2)
          k.SetValue((string)values[i], values[i + 1]);
      return storage;
    }

    [Fact]
    public void instance_configuration_reads_its_registry_values()
    {
      string name = new_instance();
      var config = new instance_config(name);
      // Nothing has been written under the fresh instance yet, so exists must be false before
      // storage_with creates its key.
      Assert.False(config.exists());
      storage_with(name, "Product Name", "Server", "Package Build", "1.2.3", "Customer ID", "c7", "System ID", 2, "Product Line", "pl", "Sandbox", 1, "Sandbox Request URL", "http://sb/");
      config = new instance_config(name);
      Assert.True(config.exists());
      Assert.Equal("Server", config.product_name);
      // The expected text joins Customer ID, System ID and Product Line with colons: "c7", 2 and
      // "pl" give "c7:2:pl". Sandbox 1 reads as true.
      Assert.Equal("c7:2:pl", config.system_id.ToString());
      Assert.True(config.sandbox_mode);
      // validate_throw must pass with these seeded values. to_log must name the package, the
      // quoted instance and the sandbox URL.
      config.load();
      config.validate_throw();
      string log = config.to_log();
      Assert.Contains("Package: 1.2.3", log);
      Assert.Contains("Instance Name: '" + name + "'", log);
      Assert.Contains("Running in sandbox mode. Sandbox requests URL: http://sb/", log);
    }

    [Fact]
    public void network_settings_save_load_and_default()
    {
      string name = new_instance();
      // Only Product Line is seeded, so the defaults come from the instance name (in the binding
      // path) and from the lower-cased machine name (in the public root host).
      var storage = storage_with(name, "Product Line", "pl");
      var defaults = new network_config(storage);
      Assert.Equal("http://+:80/" + name, defaults.http_binding.ToString());
      Assert.Equal(net_utils.default_machine_name().ToLower(), defaults.http_public_root.Host);
      Assert.False(defaults.has_full_network_settings());
      // save writes the deployment page shortcut to this path, and the shortcut must read back as
      // the http_public_root.
      string shortcut = Path.Combine(Path.GetTempPath(), name, "deploy.url");
      storage.deployment_page_shortcut_path = shortcut;
      defaults.http_public_root = new Uri("http://host.example:8080/x");
      defaults.https_public_root = new Uri("https://host.example/x");
      // The binding is given with "*" but must load back with "+" as its host.
      defaults.http_binding = binding.Parse("http://*:8080/x/");
      defaults.tcp_orb_port = 7100;
      defaults.save();
      var loaded = new network_config(storage);
      // load returns true here because save has stored the settings. has_full_network_settings
      // turns true only after that, not on the defaults.
      Assert.True(loaded.load());
      Assert.Equal(7100, loaded.tcp_orb_port);
      Assert.Equal("http://+:8080/x/", loaded.http_binding.ToString());
      Assert.Equal(new Uri("http://host.example:8080/x"), loaded.http_public_root);
      Assert.True(loaded.has_full_network_settings());
      // A network_config copied from the loaded one must carry the https root as well.
      Assert.Equal(new Uri("https://host.example/x"), new network_config(loaded).https_public_root);
      Assert.Equal("http://host.example:8080/x", new windows_internet_shortcut_file().read(shortcut));
    }

    [Fact]
    public void binding_parse_and_validation_rules()
    {
      // %20 in the path is unescaped to a space. The path keeps its trailing slash but drops the
      // leading one. uri("c") resolves against localhost, not the host specifier "server".
      var b = binding.Parse("https://server:8443/a%20b/");
      Assert.Equal("https", b.scheme);
      Assert.Equal("server", b.host_specifier);
      Assert.Equal("a b/", b.path);
      Assert.Equal(new Uri("https://localhost:8443/a b/c"), b.uri("c"));
      // An empty string gives an empty binding whose ToString is empty, while an unclosed IPv6
      // bracket throws UriFormatException.
      Assert.True(binding.Parse("").is_empty());
      Assert.Equal("", binding.Parse("").ToString());
      Assert.Throws<UriFormatException>(() => binding.Parse("http://[bad"));
      var config = new network_config(storage_with(new_instance()));
      // The validator must reject both the "ftp" scheme and port 70000, which lies past the 65535
      // limit of TCP ports, each with ArgumentOutOfRangeException.
      config.http_binding = new binding("ftp", "+", 21, "x");
      Assert.Throws<ArgumentOutOfRangeException>(() => new validator(config).validate_throw());
      config.http_binding = new binding("http", "+", 70000, "x");
      Assert.Throws<ArgumentOutOfRangeException>(() => new validator(config).validate_throw());
    }

    [Fact]
    public void reachability_on_a_loopback_port()
    {
      int port = install_helper_tests.free_port();
      string url = string.Format("http://localhost:{0}/r/", port);
      // While the test has no listener open on the port, both testers return null, which is their
      // result for no error.
      Assert.Null(url_tester.test_registration(url));
      Assert.Null(url_tester.test_access(url, url));
      // http_listener_wrapper is built by its full name through reflection, with the url and true.
      // The request inside the using block must get a response within 5 seconds while the wrapper
      // is alive.
      using ((IDisposable)Activator.CreateInstance(typeof(url_tester).Assembly.GetType("torrirex.appserver.cfg.network.http_listener_wrapper"), url, true))
      {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Timeout = 5000;
        using (request.GetResponse()) { }
      }
      // A url on a second free port, where the test opens no listener, must make test_access
      // return an error.
      var refused = url_tester.test_access(url, string.Format("http://localhost:{0}/r/", install_helper_tests.free_port()));
      Assert.NotNull(refused);
      var config = new network_config(storage_with(new_instance()));
      config.http_binding = new binding("http", "+", port, "r/");
      config.http_public_root = new Uri(url);
      var result = network_settings_tester.test(config);
      // All three flags must be true for a "+" binding on the port whose public root is the same
      // url. Both messages are joined into the failure text.
      Assert.True(result.canbe_registered && result.accressible_locally && result.accressible_publicly, result.critical_message + result.optional_message);
    }

    [Fact]
    public void appserver_check_reads_the_ws_answer()
    {
      int port = install_helper_tests.free_port();
      using (var listener = new HttpListener())
      {
        listener.Prefixes.Add(string.Format("http://localhost:{0}/app/", port));
        listener.Start();
        // The thread serves exactly one request with a fixed JSON body. It checks the path after
        // it has replied, and check_appserver is expected to ask for "~ws/" under the given root.
        var server = new Thread(() =>
        {
          var ctx = listener.GetContext();
          byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"appserver\":{\"hostname\":\"h1\",\"instance_name\":\"main\",\"tcp_orb_port\":7000}}");
          ctx.Response.ContentType = "application/json";
          ctx.Response.OutputStream.Write(body, 0, body.Length);
          ctx.Response.Close();
          Assert.Equal("/app/~ws/", ctx.Request.Url.AbsolutePath);
        });
        server.Start();
        var info = url_tester.check_appserver(string.Format("http://localhost:{0}/app/", port));
        // Join waits until the thread has served the request, and only then are the parsed fields
        // checked.
        server.Join();
        Assert.Equal("h1", info.hostname);
        Assert.Equal("main", info.instance_name);
        Assert.Equal(7000, info.tcp_orb_port);
      }
    }

    [Fact]
    public void database_links_are_added_renamed_read_and_removed()
    {
      // Link names are matched without regard to case. "Main" is listed, it is found as "MAIN"
      // after update renames it, and adding "main" again throws. The stored format holds the
      // password encrypted, and decrypt gives "pw" back.
      var dbs = new config(storage_with(new_instance()));
      dbs.add(new db_link_info { name = "Main", sql_server = @"srv\inst", sql_database = "db", sql_login = "sa", sql_password = "pw" });
      Assert.Equal("main", dbs.names.Single().ToLower());
      Assert.Equal("pw", dbs.get("Main").sql_password);
      var stored = dbs.get_stored_format("Main");
      Assert.NotEqual("pw", stored.sql_password.value);
      Assert.Equal("pw", dbs.decrypt(stored).sql_password);
      stored.name = "MAIN";
      dbs.update("Main", stored);
      Assert.Equal("pw", dbs.get("MAIN").sql_password);
      // xUnit's Throws matches the exact type, so these calls must throw System.Exception itself
      // and not a subclass.
      Assert.Throws<Exception>(() => dbs.add(new db_link_info { name = "main", sql_server = "s", sql_database = "d", sql_login = "l", sql_password = "p" }));
      Assert.Single(dbs.databases);
      dbs.remove("MAIN");
      Assert.Empty(dbs.names);
      Assert.Throws<Exception>(() => dbs.get("MAIN"));
    }

    [Fact]
    public void corrupted_password_is_reported()
    {
      var encrypter = new db_link_encrypter();
      var stored = encrypter.encrypt(new db_link_info { name = "n", sql_server = "s", sql_database = "d", sql_login = "l", sql_password = "p" });
      // Changing the login after encryption must make decrypt throw, so the stored password is
      // bound to the link's login.
      stored.sql_login = "other";
      Assert.Throws<torrirex.utils.encryption.encrypter_exception>(() => encrypter.decrypt(stored));
    }

    /// <summary>
    /// The writer is disposed before ToArray, which a MemoryStream still answers after it is
    /// closed. Ints are written little-endian.
    /// </summary>
    static byte[] legacy(Action<BinaryWriter> write)
    {
      var ms = new MemoryStream();
      using (var w = new BinaryWriter(ms))
        write(w);
      return ms.ToArray();
    }

    /// <summary>
    /// Each string is written as a 4-byte length followed by its Mac Roman bytes. This differs from
    /// BinaryWriter.Write(string), which writes a 7-bit encoded length and UTF-8.
    /// </summary>
    static void legacy_string(BinaryWriter w, string s)
    {
      byte[] b = new mac_roman_encoding().GetBytes(s);
      w.Write(b.Length);
      w.Write(b);
    }

    [Fact]
    public void legacy_links_and_port_are_migrated()
    {
      string name = new_instance();
      var storage = storage_with(name);
      // The legacy password is RC4 data keyed with server, database and login joined by colons in
      // ASCII, here "srv:db:sa".
      byte[] password = torrirex.crypto.cli.arc4.encrypt(System.Text.Encoding.ASCII.GetBytes("srv:db:sa"), System.Text.Encoding.ASCII.GetBytes("pw"));
      byte[] links = legacy(w =>
      {
        // The blob holds three leading ints, then name, server, database and login as
        // length-prefixed strings, and then the password's length and bytes. The updater must turn
        // it into a link named Main with password "pw".
        w.Write(0x23232323); w.Write(2); w.Write(1);
        legacy_string(w, "Main"); legacy_string(w, "srv"); legacy_string(w, "db"); legacy_string(w, "sa");
        w.Write(password.Length); w.Write(password);
      });
      using (var k = storage.root_key.create())
        k.SetValue("db_links_2550", links, RegistryValueKind.Binary);
      byte[] profile = legacy(w =>
      {
        // Four leading bytes come first, then the domain in Mac Roman, which carries the non-ASCII
        // "ö", then port 7010 as an int. load_previous must find that port past the string.
        w.Write((byte)0); w.Write((byte)1); w.Write((byte)0); w.Write((byte)1);
        legacy_string(w, "Dömain");
        w.Write(7010);
      });
      using (var k = storage.private_root_key.create())
        k.SetValue("ORB NT Profile Kernel", profile, RegistryValueKind.Binary);

      new databases_cfg_storage_updater(storage).update_from_previous();
      var link = new config(storage).get("Main");
      Assert.Equal("srv", link.sql_server);
      Assert.Equal("pw", link.sql_password);

      var network = new network_cfg_updater(storage);
      Assert.Equal(7010, network.load_previous());
      network.update_from_previous();
      var loaded = new network_config(storage);
      loaded.load();
      Assert.Equal(7010, loaded.tcp_orb_port);
    }

    [Fact]
    public void app_config_is_stored_beside_the_program()
    {
      // A fresh folder gives an empty instance. Loading from dir plus "program.exe" must find what
      // update wrote under dir, so only the folder part of the path decides where the file lives.
      string dir = Path.Combine(Path.GetTempPath(), new_instance()) + "/";
      Assert.Equal("", app_config.load(dir).instance);
      app_config.update(dir, new app_config("second"));
      Assert.Equal("second", app_config.load(dir + "program.exe").instance);
    }
  }
}
