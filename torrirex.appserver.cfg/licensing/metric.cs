/*
 * Holds one named licensing metric and converts its value between text and int. Two words map to
 * the top int values as sentinels, so they survive parse and format unchanged. Equality and
 * hashing both use the id and the value, so metrics can serve as dictionary keys or set members.
 */
using System;
namespace torrirex.appserver.cfg.licensing
{
    public class metric : IEquatable<metric>
    {
        public readonly string id;
        public readonly int value;

        public const string
            vt_connections = "vt connections",
            jm_connections = "jm connections",
            admin_connections = "admin connections",
            dr_storage = "dr storage",
            proof_files = "proof files",
            sql_non_express = "sql non-express",
            dto = "dto",
            processors = "processors",
            jm_billing = "jm billing",
            am_multistage = "am multistage",
            am_autorouting = "am autorouting",
            custom_branding = "custom branding"
            ;

        public const string unlimited_str = "unlimited";
        public const int unlimited = int.MaxValue;
        public const string infinite_str = "infinite";
        /// <summary>
        /// These sentinels take the top two int values, so the text 2147483646 parses as infinite
        /// and writes back as "infinite".
        /// </summary>
        public const int infinite = int.MaxValue - 1;

        public metric(string id, int value)
        {
            // The id is not checked here, so it may be null; GetHashCode and Equals accept that.
            this.id = id;
            this.value = value;
        }

        public static metric parse(string id, string value)
        {
            // Words match exactly and case-sensitively, so "Unlimited" falls through to the number
            // parse and throws.
            if (value == infinite_str)
            {
                return new metric(id, infinite);
            }
            if (value == unlimited_str)
            {
                return new metric(id, unlimited);
            }

            int n;
            // TryParse accepts surrounding whitespace and a leading sign, so " -5 " yields -5, and
            // nothing here rejects negative counts.
            if (int.TryParse(value, out n))
            {
                return new metric(id, n);
            }

            // Null, empty or out-of-range text also ends here.
            throw new FormatException(string.Format("Unrecognized metric value: \"{0}\"", value));
        }

        public override string ToString()
        {
            return format(this.value);
        }

        public static string format(int value)
        {
            if (value == infinite)
            {
                return infinite_str;
            }

            if (value == unlimited)
            {
                return unlimited_str;
            }

            // Any other number, negatives included, prints as plain digits; a parsed "007" writes
            // back as "7".
            return value.ToString();
        }

        #region eq

        public static bool operator ==(metric l, metric r)
        {
            // Two nulls are equal.
            if (object.ReferenceEquals(l, null))
            {
                return object.ReferenceEquals(r, null);
            }

            // Here l is known non-null, and Equals returns false when r is null.
            return l.Equals(r);
        }

        public static bool operator !=(metric l, metric r)
        {
            return !(l == r);
        }

        public bool Equals(metric other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            // Ids compare by exact, case-sensitive string match.
            return id == other.id && value == other.value;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a metric becomes null through the cast and so compares
            // unequal.
            return this.Equals(obj as metric);
        }

        public override int GetHashCode()
        {
            // A null id hashes like an empty one, and metrics that are equal always give the same
            // hash because both parts match.
            return (id ?? "").GetHashCode() ^ this.value.GetHashCode();
        }
        #endregion eq
    }
}
