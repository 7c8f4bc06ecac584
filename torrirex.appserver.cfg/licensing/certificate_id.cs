/*
 * Identifies a license certificate by its system_id, issue date and version, all read from a JSON
 * object. Ordering, equality and hashing use issue date first, then system_id, then version, and
 * the ==, <, > operators go through CompareTo so that null sorts below any instance. The text form
 * joins the UTC issue date, the system_id text and the version with colons. It is built once and
 * cached, and the hash property is the Base64 of its UTF-8 bytes. previous_format_strings rebuilds
 * that text for each older product line name given by the product_line converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torrirex.json;
using torrirex.utils;

namespace torrirex.appserver.cfg.licensing {
  public sealed class certificate_id : IEquatable<certificate_id>, IComparable<certificate_id>, IComparable {
    public readonly system_id system_id;
    public readonly DateTime issue_date;
    public readonly int version;

    public string customer_id {
      get { return system_id.customer_id; }
    }

    public int instance_id {
      get { return system_id.instance_id; }
    }

    public string product_line {
      get { return system_id.product_line; }
    }

    /// <summary>
    /// Cached on first read of hash. All fields it depends on are readonly, so the cached value
    /// cannot go stale.
    /// </summary>
    string _hash;

    public string hash {
      get { return _hash ?? (_hash = make_hash()); }
    }
    
    public certificate_id(torrirex.json.jsobj js) {
      var customer = js.get<string>("customer id");
      var instance = js.get<int>("instance id");
      var product_line_1 = js.get("product line", "");
      // Falls back to the "products line" key when "product line" is missing or empty, and either
      // value then passes through convert_previous.
      var product_line = !string.IsNullOrEmpty(product_line_1) ? product_line_1 : js.get("products line", "");
      product_line = cfg.licensing.product_line.convert_previous(product_line);

      this.system_id = new system_id(customer, instance, product_line);
      // The raw value goes through convert_issue_date, so the result is always of Local kind.
      issue_date = js.get("issue date", convert_issue_date);
      version = js.get<int>("version");
    }

    string _string;

    public override string ToString() {
      return _string ?? (_string = make_string());
    }

    private string make_string() {
      return make_string(this.system_id);
    }

    private string make_string(system_id sys_id) {
      var sb = new StringBuilder();
      // FFF drops trailing zeros of the fraction: 5.500 seconds prints as 05.5, and whole seconds
      // drop the dot as well.
      sb.Append(issue_date.ToUniversalTime().ToString("yyyyMMdd HHmmss.FFF"));
      sb.Append(':');
      sb.Append(sys_id.ToString());
      sb.Append(':');
      sb.Append(version);
      return sb.ToString();
    }

    /// <summary>
    /// Yields one string per name from convert_to_previous. Each keeps this issue date, customer,
    /// instance and version but swaps the product line; the array is empty when that list is.
    /// </summary>
    public string[] previous_format_strings() {
      var res = new List<string>();
      var previous_product_lines = licensing.product_line.convert_to_previous(this.system_id.product_line);
      foreach(var product_line in previous_product_lines) {
        res.Add(make_string(new system_id(this.system_id.customer_id, this.system_id.instance_id, product_line)));
      }
      return res.ToArray();
    }

    public static bool operator ==(certificate_id l, certificate_id r) {
      if (ReferenceEquals(l, null)) return ReferenceEquals(r, null);
      return l.Equals(r);
    }

    /// <summary>
    /// A null left side is less than any non-null right side, which matches CompareTo returning 1
    /// for a null argument.
    /// </summary>
    public static bool operator <(certificate_id l, certificate_id r) {
      if (ReferenceEquals(l, null)) return !ReferenceEquals(r, null);
      return l.CompareTo(r) < 0;
    }

    public static bool operator >(certificate_id l, certificate_id r) {
      if (ReferenceEquals(l, null)) return false;
      return l.CompareTo(r) > 0;
    }

    public static bool operator !=(certificate_id l, certificate_id r) {
      return !(l == r);
    }

    /// <summary>
    /// &lt;= and &gt;= are negations of &gt; and &lt;, so they inherit the null rules; for example,
    /// null &lt;= x is true for any x.
    /// </summary>
    public static bool operator <=(certificate_id l, certificate_id r) {
      return !(l > r);
    }

    public static bool operator >=(certificate_id l, certificate_id r) {
      return !(l < r);
    }

    public int CompareTo(certificate_id other) {
      int res = 0;

      if (ReferenceEquals(this, other)) return 0;
      if (ReferenceEquals(other, null)) return 1;

      // Certificates sort chronologically first; system_id and then version only break ties.
      if ((res = issue_date.CompareTo(other.issue_date)) != 0) return res;
      if ((res = system_id.CompareTo(other.system_id)) != 0) return res;
      if ((res = version.CompareTo(other.version)) != 0) return res;

      return 0;
    }

    public int CompareTo(Object obj) {
      // An argument that is not a certificate_id becomes null and so compares as greater (1)
      // instead of throwing.
      return CompareTo(obj as certificate_id);
    }

    public bool Equals(certificate_id other) {
      // Defining equality through CompareTo keeps it consistent with ordering, and Equals(null) is
      // false.
      return CompareTo(other) == 0;
    }

    public override bool Equals(object obj) {
      return Equals(obj as certificate_id);
    }

    public override int GetHashCode() {
      // Mixes the same three fields as CompareTo, so equal certificates get equal hashes.
      int result = issue_date.GetHashCode();
      result = 29*result + system_id.GetHashCode();
      result = 29*result + version.GetHashCode();
      return result;
    }

    private string make_hash() {
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToString()));
    }

    private static DateTime convert_issue_date(object obj) {
      DateTime res;

      if (obj is DateTime) {
        res = (DateTime) obj;
      }
      else if (obj is string) {
        res = DateTime.Parse((string) obj);
      }
      else {
        throw new Exception("DateTime or string expected.");
      }

      // An Unspecified kind is taken as already local. Utc values are converted, and Local values
      // stay unchanged.
      if (res.Kind == DateTimeKind.Unspecified) {
        res = DateTime.SpecifyKind(res, DateTimeKind.Local);
      }
      else {
        res = res.ToLocalTime();
      }

      return res;
    }
  }
}
