/*
 * Tests licence certificates from end to end. Certificates are built from value dictionaries and
 * signed, formatted into text blocks and parsed back, and validated against a system id into
 * status flags. certificate_info summarises them, a registry-backed store keeps them, and the
 * installer's license_manager checks them. Every verifier here uses a key other than the signer's,
 * so signature_problem is set on every certificate. The tests therefore check the extra flags,
 * merged metrics, and the fact that no certificate becomes active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torrirex.appserver.cfg;
using torrirex.appserver.cfg.licensing;
using torrirex.install.helper.bll;
using torrirex.utils;
using Xunit;

namespace torrirex.tests
{
  public class licensing_tests
  {
    /// <summary>
    /// The signing key is created once for the class, so every certificate in these tests shares
    /// it.
    /// </summary>
    static readonly signature_creator signer = new crypto_signature_creator(crypto_key.create());
    // Not the signer's key: every certificate made here is refused.
    static readonly signature_verifier other_key = new crypto_signature_verifier(crypto_key.create());

    /// <summary>
    /// Builds the fields a certificate reads. Its two licences give different values for the same
    /// metrics so the merge rules show. The expiration section is added only when a date is given.
    /// </summary>
    static Dictionary<string, object> values(string customer, string product_line, int version, DateTime? expires)
    {
      var v = new Dictionary<string, object>
      {
        { "customer id", customer }, { "instance id", 2 }, { "version", version }, { "product line", product_line },
        { "issue date", new DateTime(2024, 3, 5, 0, 0, 0, DateTimeKind.Utc) }, { "customer name", "Acme" },
        { "products", new[] { "a", "b" } },
        { "licenses", new object[] {
          new Dictionary<string, object> { { "description", "base" }, { "metrics", new Dictionary<string, object> { { "vt connections", 10 }, { "dto", 5 } } } },
          new Dictionary<string, object> { { "description", "extra" }, { "metrics", new Dictionary<string, object> { { "vt connections", "unlimited" }, { "dto", 3 } } } } } },
      };
      if (expires != null)
        v["expiration"] = new Dictionary<string, object> { { "date", expires.Value }, { "id", "trial" } };
      return v;
    }

    [Fact]
    public void certificates_format_and_parse_back_equal()
    {
      var a = new certificate(values("c7", "pl", 163, null), signer);
      var b = new certificate(values("c8", "pl", 163, null), signer);
      string text = certificate.format(a, b);
      Assert.StartsWith("----- BEGIN ObvaZo License Certificate -----", text);
      var parsed = certificate.parse("some mail text\n" + text + "\nsignature");
      // Text around the blocks is skipped, and the certificates come back equal to the originals
      // and in order.
      Assert.Equal(new[] { a, b }, parsed);
      Assert.Equal("c8", parsed[1].customer_id);
      // A certificate's text still parses after its newlines are removed.
      Assert.Equal(a, certificate.parse(a.certificate_text.Replace("\n", ""))[0]);
      // Blank text or text with no block throws format_error. A block whose body has characters
      // outside the encoding throws encoding_error.
      Assert.Throws<format_error>(() => certificate.parse("  "));
      Assert.Throws<format_error>(() => certificate.parse("no certificate here"));
      Assert.Throws<encoding_error>(() => certificate.parse("-- BEGIN --\nab$c*def\n-- END --"));
    }

    [Fact]
    public void verifier_refuses_with_the_flags_earned()
    {
      var verifier = new certificate_verifier(new system_id("c7", 2, "pl"), other_key);
      // Matching customer and product line with version 163 adds no flag beyond the signature
      // problem.
      Assert.Equal(certificate_status.signature_problem, verifier.validate(new certificate(values("c7", "pl", 163, null), signer)));
      Assert.Equal(certificate_status.signature_problem | certificate_status.customer_mismatch | certificate_status.product_line_mismatch | certificate_status.newer,
        verifier.validate(new certificate(values("c9", "other", 164, null), signer)));
      Assert.Equal(certificate_status.signature_problem | certificate_status.older,
        new certificate_verifier(new system_id(), other_key).validate(new certificate(values("c9", "x", 150, null), signer)));
      var no_customer = values("c7", "pl", 163, null);
      no_customer.Remove("customer id");
      // A certificate without a customer id raises no customer mismatch.
      Assert.Equal(certificate_status.signature_problem, verifier.validate(new certificate(no_customer, signer)));
      var expired = new certificate_info(new certificate(values("c7", "pl", 163, DateTime.Now.AddDays(-1)), signer), certificate_status.signature_problem, null, new registry_storage(new windows_registry(), ""));
      // A past expiration date adds expired. status_description still reports the certificate as
      // invalid because signature_problem is also set.
      Assert.Equal(certificate_status.signature_problem | certificate_status.expired, expired.status);
      Assert.Equal("This is not a valid ObvaZo license certificate.", expired.status_description);
      Assert.Equal("This is an expired ObvaZo license certificate.", certificate_info.describe_status(certificate_status.expired));
      byte[] plain = signer.create_signature("plain data");
      // A signature made with one key fails under the other.
      Assert.False(other_key.verify_signature("plain data", plain));
    }

    [Fact]
    public void metrics_are_merged_across_licences()
    {
      var info = new certificate_info(new certificate(values("c7", "pl", 163, null), signer), certificate_status.signature_problem, null, new registry_storage(new windows_registry(), ""));
      // "vt connections" merges 10 and "unlimited" to unlimited, and "dto" merges 5 and 3 to 3.
      Assert.Equal(metric.unlimited, info.metrics["vt connections"]);
      Assert.Equal(3, info.metrics["dto"]);
      Assert.Equal(new[] { "a", "b" }, info.products);
      Assert.Equal("Acme", info.customer_name);
      Assert.Equal(metric.infinite, metric.parse("x", "infinite").value);
      // metric.parse accepts "infinite" but rejects "Unlimited" with a capital U. Metrics with
      // equal values but different names are not equal.
      Assert.Throws<FormatException>(() => metric.parse("x", "Unlimited"));
      Assert.NotEqual(new metric(metric.vt_connections, 5), new metric(metric.dto, 5));
      // Returns entries of the second list missing from the first, compared without regard to
      // case: "a" matches "A", so only "c" is left.
      Assert.Equal(new[] { "c" }, verify_utility.get_invalid_products(new[] { "A", "b" }, new[] { "a", "c" }));
    }

    [Fact]
    public void store_adds_saves_loads_and_removes_without_activating()
    {
      string name = appserver_cfg_tests.new_instance();
      var storage = new registry_storage(new windows_registry(), name);
      var s = new store(storage, new system_id("c7", 2, "pl"), other_key);
      // A later issue date and a future expiry make this certificate differ from the first.
      var later = values("c7", "pl", 163, DateTime.Now.AddDays(30));
      later["issue date"] = new DateTime(2024, 4, 1, 0, 0, 0, DateTimeKind.Utc);
      var text = certificate.format(new certificate(values("c7", "pl", 163, null), signer), new certificate(later, signer));
      // add_certificate returns one info per certificate in the text, and none becomes active
      // because every signature fails.
      var infos = s.add_certificate(text);
      Assert.Equal(2, infos.Length);
      Assert.All(infos, i => Assert.Equal(certificate_status.signature_problem, i.status));
      Assert.Equal(certificate_status.signature_problem, s.validate_certificate(text));
      Assert.Empty(s.active_certificates);
      Assert.Equal("", s.customer_name ?? "");
      s.save();
      // A new store over the same storage loads both saved certificates, still inactive.
      var reloaded = new store(storage, new system_id("c7", 2, "pl"), other_key);
      reloaded.load();
      Assert.Equal(2, reloaded.certificates.Length);
      Assert.Empty(reloaded.active_certificates);
      Assert.True(reloaded.remove_certificate(infos[0].id));
      // Removing the same id a second time returns false.
      Assert.False(reloaded.remove_certificate(infos[0].id));
      reloaded.save();
      // A third store loads only the remaining certificate, and the default system id does not
      // affect loading.
      var again = new store(storage, new system_id(), other_key);
      again.load();
      Assert.Single(again.certificates);
      Assert.Equal(infos[1].id, again.certificates[0].id);
    }

    [Fact]
    public void installer_licence_check_reports_each_error()
    {
      string text = certificate.format(new certificate(values("c7", "pl", 163, null), signer));
      // validate_certificate and add_certificate each give one error status with a message for
      // this certificate.
      foreach (var statuses in new[] { license_manager.validate_certificate(text), license_manager.add_certificate(text) })
      {
        var status = Assert.Single(statuses);
        Assert.True(status.is_error);
        Assert.False(string.IsNullOrEmpty(status.message));
      }
      var not_one = Assert.Single(license_manager.validate_certificate("not a certificate"));
      Assert.True(not_one.is_error);
      // Text with no certificate gives one error with a fixed format message.
      Assert.Equal("Incorrect certificate format.", not_one.message);
    }
  }
}
