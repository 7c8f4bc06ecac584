/*
 * Exercises the application server's shared definitions. These are two static context registries
 * fed by resolver delegates, and a provider that leaves its realm when disposed. It also covers
 * connection parameters that hide the password, and data contracts that survive a
 * DataContractSerializer round trip. The two registries differ: operation_context keeps every
 * resolver, while content_encoding_operation_context keeps only the latest.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using torrirex.appserver.defs;
using Xunit;

namespace torrirex.tests
{
  public class defs_tests
  {
    /// <summary>
    /// Minimal context whose only varying field is name, so the test can tell instances apart.
    /// </summary>
    class context : operation_context
    {
      public string name;
      public override int user_id { get { return 1; } }
      public override string user_name { get { return name; } }
      public override bool administrative { get { return false; } }
      public override string session_token { get { return ""; } }
    }

    [Fact]
    public void operation_context_takes_the_first_resolver_that_answers()
    {
      var first = new context { name = "first" };
      operation_context.resolver none = () => null;
      operation_context.resolver one = () => first;
      // The resolver that returns null is skipped, so "one" is the first to answer. The "second"
      // context is never reached, and registering "one" again does not change the result.
      operation_context.init(none);
      operation_context.init(one);
      operation_context.init(() => new context { name = "second" });
      operation_context.init(one);
      Assert.Same(first, operation_context.current);
    }

    class encoding_context : content_encoding_operation_context
    {
      public override bool is_sender_accept_encoding { get { return true; } }
      public override bool is_encoding_allowed { get; set; }
    }

    [Fact]
    public void content_encoding_context_keeps_only_the_last_resolver()
    {
      var a = new encoding_context();
      var b = new encoding_context();
      content_encoding_operation_context.init(() => a);
      // Here each init replaces the previous resolver, so current comes from b.
      content_encoding_operation_context.init(() => b);
      Assert.Same(b, content_encoding_operation_context.current);
    }

    /// <summary>
    /// Realm double that records registered providers in a list. The before and after variants
    /// insert at the list index of the provider with the given id.
    /// </summary>
    class realm : authentication_realm
    {
      public readonly List<authentication_provider> providers = new List<authentication_provider>();
      public void register_provider(authentication_provider provider, string auth_scheme) { providers.Add(provider); }
      public void register_provider_before(string provider_id, authentication_provider provider, string auth_scheme) { providers.Insert(providers.FindIndex(p => p.id == provider_id), provider); }
      public void register_provider_after(string provider_id, authentication_provider provider, string auth_scheme) { providers.Insert(providers.FindIndex(p => p.id == provider_id) + 1, provider); }
      public void unregister_provider(authentication_provider provider) { providers.Remove(provider); }
      public bool? authenticate(ref string auth_scheme, ref IDictionary<string, string> credentials, ref authentication_result auth_result) { return null; }
      public string forgot_password(IDictionary<string, string> credentials) { return null; }
    }

    class provider : authentication_provider
    {
      public provider(authentication_realm realm) : base(realm) { }
      public override bool? authenticate(ref string auth_scheme, ref IDictionary<string, string> credentials, ref authentication_result auth_result) { return true; }
      public override string forgot_password(IDictionary<string, string> credentials) { return ""; }
      public override string id { get { return "p"; } }
    }

    [Fact]
    public void disposed_provider_leaves_its_realm()
    {
      var r = new realm();
      var p = new provider(r);
      r.register_provider(p, "Basic");
      // Dispose removes the provider from the realm it was constructed with.
      p.Dispose();
      Assert.Empty(r.providers);
      // A provider built with no realm can still be disposed without throwing.
      new provider(null).Dispose();
    }

    [Fact]
    public void connection_params_print_without_password_and_contracts_serialize()
    {
      var conn = new db_connection_params("srv1", "main", "sa", "secret");
      // ToString prints "user @ server;database" and leaves the password out.
      Assert.Equal("sa @ srv1;main", conn.ToString());
      var info = new database_info { name = "db", db_connection_params = conn,
        startup_problems = new[] { new startup_problem { exception = new Dictionary<string, object> { { "m", "x" } } } } };
      var s = new DataContractSerializer(typeof(database_info));
      var stream = new MemoryStream();
      s.WriteObject(stream, info);
      stream.Position = 0;
      var back = (database_info)s.ReadObject(stream);
      // After the round trip the user name and password are absent and only server and database
      // remain. The startup problem's exception dictionary comes back intact.
      Assert.Equal(" @ srv1;main", back.db_connection_params.ToString());
      Assert.Null(back.db_connection_params.password);
      Assert.Equal("x", back.startup_problems[0].exception["m"]);
    }
  }
}
