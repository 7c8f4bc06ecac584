/*
 * Immutable value identifying a system by customer id, instance number and product line. Ordering
 * compares these fields in that order, and equality means CompareTo returns 0. The operators treat
 * null as smaller than any instance. The text form customer:instance:product is built once and
 * cached.
 */
using System;
using System.Linq;
using System.Text;
using torrirex.json;

namespace torrirex.appserver.cfg {
  public sealed class system_id : IEquatable<system_id>, IComparable<system_id>, IComparable {
    public readonly string customer_id;
    public readonly int instance_id;
    public readonly string product_line;

    /// <summary>
    /// Uses empty strings rather than null, so CompareTo, GetHashCode and ToString work on a
    /// default instance.
    /// </summary>
    public system_id() {
      customer_id = "";
      instance_id = 0;
      product_line = "";
    }

    /// <summary>
    /// Stores the values as given. Callers must pass non-null strings, because CompareTo and
    /// GetHashCode call methods on them.
    /// </summary>
    public system_id(string customer_id, int instance_id, string product_line) {
      this.customer_id = customer_id;
      this.instance_id = instance_id;
      this.product_line = product_line;
    }

    string _string;

    public override string ToString() {
      return _string ?? (_string = make_string());
    }

    /// <summary>
    /// For example, customer "C1", instance 3 and product line "P" give C1:3:P.
    /// </summary>
    private string make_string() {
      var sb = new StringBuilder();
      sb.Append(customer_id);
      sb.Append(':');
      sb.Append(instance_id);
      sb.Append(':');
      sb.Append(product_line);
      return sb.ToString();
    }

    public static bool operator ==(system_id l, system_id r) {
      if (ReferenceEquals(l, null)) return ReferenceEquals(r, null);
      return l.Equals(r);
    }

    public static bool operator <(system_id l, system_id r) {
      if (ReferenceEquals(l, null)) return !ReferenceEquals(r, null);
      return l.CompareTo(r) < 0;
    }

    public static bool operator >(system_id l, system_id r) {
      if (ReferenceEquals(l, null)) return false;
      return l.CompareTo(r) > 0;
    }

    public static bool operator !=(system_id l, system_id r) {
      return !(l == r);
    }

    public static bool operator <=(system_id l, system_id r) {
      return !(l > r);
    }

    public static bool operator >=(system_id l, system_id r) {
      return !(l < r);
    }

    public int CompareTo(system_id other) {
      if (ReferenceEquals(this, other)) return 0;
      if (ReferenceEquals(other, null)) return 1;

      int res = 0;

      // string.CompareTo is culture-sensitive, so the order of customer ids and product lines
      // follows the current culture.
      if ((res = customer_id.CompareTo(other.customer_id)) != 0) return res;
      if ((res = instance_id.CompareTo(other.instance_id)) != 0) return res;
      if ((res = product_line.CompareTo(other.product_line)) != 0) return res;

      return 0;
    }

    public int CompareTo(Object obj) {
      // A non-system_id argument becomes null and so compares as greater (1).
      return CompareTo(obj as system_id);
    }

    public bool Equals(system_id other) {
      return CompareTo(other) == 0;
    }

    public override bool Equals(object obj) {
      return Equals(obj as system_id);
    }

    public override int GetHashCode() {
      // Mixes the same three fields that CompareTo uses, multiplying by 29 between steps.
      int result = customer_id.GetHashCode();
      result = 29*result + instance_id.GetHashCode();
      result = 29*result + product_line.GetHashCode();
      return result;
    }
  }

}
