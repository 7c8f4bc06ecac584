/*
 * Tests web helpers inside a real ASP.NET request. host copies the test folder's files into a
 * temporary site's bin folder, writes a web.config that turns timings on, creates the application
 * host once and keeps it; run_request is then called across the application domain boundary.
 * run_request sets HttpContext.Current to a request whose User-Agent header is chosen by the
 * caller, runs the cache, request cache, timing and browser helpers, returns their results as
 * strings and clears the context afterwards. The last test covers uri_string and simple_context,
 * which need no host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using torrirex.utils;
using torrirex.utils.web;
using Xunit;

namespace torrirex.tests
{
  /// <summary>
  /// Runs code inside an ASP.NET application domain that Mono's System.Web hosting creates, in a
  /// request of its own.
  /// </summary>
  public class web_host : MarshalByRefObject
  {
    /// <summary>
    /// A fixed name provider: each key name is "db1", the separator and the base name, which is
    /// what encode_key is expected to produce for app_cache keys.
    /// </summary>
    class names : base_name_provider_interface
    {
      public void assert_multidb_usage() { }
      public application_rooted_path get_main_config() { return "~/main.config"; }
      public bool is_multi_db_support_enabled() { return true; }
      public bool is_sandbox_support_enabled() { return false; }
      public string get_primary_host_name() { return "host"; }
      public string get_key_name(string base_key_name) { return get_key_name(base_key_name, "."); }
      public string get_key_name(string base_key_name, string separator) { return "db1" + separator + base_key_name; }
      public string get_key_name_with_app_name(string base_key_name) { return base_key_name; }
      public string get_key_name_with_app_name(string base_key_name, string separator) { return base_key_name; }
    }

    public string[] run_request(string page, string query, string user_agent)
    {
      var writer = new StringWriter();
      var request = new agent_request(page, query, writer, user_agent);
      HttpContext.Current = new HttpContext(request);
      try
      {
        var results = new List<string>();
        var cache = new app_cache(new names());
        // Both an add and an insert with an extra argument of 5; both keys are expected in
        // get_all_keys.
        cache.add("k", "v");
        cache.insert("k2", 2, 5);
        results.Add((string)cache["k"]);
        results.Add(string.Join(",", cache.get_all_keys()) + " " + cache.encode_key("k"));
        // After k is removed, an entry is put straight into the ASP.NET cache so the test can
        // check that clear leaves keys it does not own.
        cache.remove("k");
        HttpContext.Current.Cache.Insert("other", 1);
        cache.clear();
        // Expected "removed True True": k and k2 are gone while "other" survives clear.
        results.Add((cache["k"] == null ? "removed" : "kept") + " " + (cache["k2"] == null) + " " + (HttpContext.Current.Cache["other"] != null));
        var request_cache = new request_cache();
        request_cache.add("r", 1);
        // insert replaces the value that add stored, so r reads 2.
        request_cache.insert("r", 2);
        results.Add(request_cache["r"].ToString());
        // With enable_timings and timings_for_all_requests set in web.config, the report is
        // expected to list "part".
        HttpContext.Current.add_timing("part");
        results.Add(HttpContext.Current.get_timings_report() ?? "no report");
        // The user agent claims MSIE 7.0, so is_ie is expected true with major version 7.
        results.Add(browser.is_ie().ToString() + " " + browser.get_ie_major_version());
        results.Add(HttpContext.Current.Request.Url.ToString());
        return results.ToArray();
      }
      finally
      {
        // Cleared in finally so that a failed step leaves no context on the thread.
        HttpContext.Current = null;
      }
    }

    class agent_request : SimpleWorkerRequest
    {
      private readonly string user_agent_;
      public agent_request(string page, string query, TextWriter output, string user_agent) : base(page, query, output)
      {
        user_agent_ = user_agent;
      }
      public override string GetKnownRequestHeader(int index)
      {
        // Only the User-Agent header is replaced; all others come from SimpleWorkerRequest.
        return index == HeaderUserAgent ? user_agent_ : base.GetKnownRequestHeader(index);
      }
    }
  }

  public class web_helpers_tests
  {
    /// <summary>
    /// One host per test run, reused by later calls; its site folder is not removed.
    /// </summary>
    static web_host host_;

    internal static web_host host()
    {
      if (host_ != null)
        return host_;
      string dir = Path.Combine(Path.GetTempPath(), "torrirex_web_" + Guid.NewGuid().ToString("N"));
      string bin = Path.Combine(dir, "bin");
      Directory.CreateDirectory(bin);
      // Copies each file next to the test assembly so that the new application domain can load the
      // tests and torrirex libraries from bin.
      foreach (string f in Directory.GetFiles(Path.GetDirectoryName(typeof(web_host).Assembly.Location)))
        File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
      File.WriteAllText(Path.Combine(dir, "web.config"),
        "<configuration><appSettings><add key=\"enable_timings\" value=\"True\"/><add key=\"timings_for_all_requests\" value=\"True\"/></appSettings></configuration>");
      // Returns a proxy to a web_host living in the new domain; deriving from MarshalByRefObject
      // is what lets calls cross into it.
      return host_ = (web_host)ApplicationHost.CreateApplicationHost(typeof(web_host), "/", dir);
    }

    [Fact]
    public void helpers_work_inside_an_asp_net_request()
    {
      string[] r = host().run_request("page.aspx", "a=1", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)");
      Assert.Equal("v", r[0]);
      Assert.Contains("k2", r[1]);
      // encode_key joins "db1", app_cache.separator and the key, using the name provider's prefix.
      Assert.EndsWith(" db1" + app_cache.separator + "k", r[1]);
      Assert.Equal("removed True True", r[2]);
      Assert.Equal("2", r[3]);
      Assert.Contains("Timings:", r[4]);
      Assert.Contains("part: ", r[4]);
      Assert.Equal("True 7", r[5]);
      Assert.EndsWith("/page.aspx?a=1", r[6]);
    }

    [Fact]
    public void uri_strings_and_the_simple_context()
    {
      // add_parameter URL-encodes the value, so the apostrophe becomes %27.
      var uri = new uri_string("/a/page.aspx?x=1").add_parameter("y", "it's");
      Assert.Equal("/a/page.aspx?x=1&y=it%27s", uri.value);
      Assert.True(uri.has_parameter("x"));
      Assert.Equal("/a/page.aspx", uri.get_path().value);
      // A second ? inside a parameter value does not disturb the parsing of x.
      Assert.Equal("1", new uri_string("/a?x=1&back=/b?y=2").get_parameters()["x"]);
      var context = new simple_context();
      var redirected = Assert.Throws<redirected_exception>(() => context.redirect("next.aspx"));
      Assert.Equal("next.aspx", redirected.Location);
      Assert.Equal(new Uri("test://host/next.aspx"), context.url);
    }
  }
}
