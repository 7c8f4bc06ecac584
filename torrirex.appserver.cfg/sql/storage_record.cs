/*
 * Describes a SQL Server instance on a machine, with its port, version, edition and a token
 * dictionary, and gives records value semantics. CompareTo orders by machine name, instance name,
 * port, version and edition, in that order. Equals, GetHashCode and the operators rest on it,
 * while tokens take no part in equality or hashing. key gives a lookup string that omits the
 * instance when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace torrirex.appserver.cfg.sql
{
   public sealed class storage_record :
      IEquatable<storage_record>
      , IComparable<storage_record>
      , IComparable
   {
      public string machine_name = "";
      public string instance_name = "";
      public int port;
      public string version = "";
      public string edition = "";
      /// <summary>
      /// Tokens are neither compared nor hashed, so two records that differ only in tokens are
      /// equal.
      /// </summary>
      public IDictionary<string, string> tokens = new Dictionary<string, string>();

      private string _string;

      public string key
      {
         get { return make_key(machine_name, instance_name); }
      }

      /// <summary>
      /// Example: ("host", "inst") gives "host:inst", while ("host", "") or a null instance gives
      /// "host".
      /// </summary>
      public static string make_key(string machine_name, string instance_name)
      {
         if (!string.IsNullOrEmpty(instance_name))
         {
            return machine_name + ":" + instance_name;
         }
         return machine_name;
      }

      /// <summary>
      /// The text is built on the first call and cached, so later changes to machine_name or
      /// instance_name are not shown. Unlike key, it always contains a colon, e.g. "host:" for an
      /// empty instance.
      /// </summary>
      public override string ToString()
      {
         return _string ?? (_string = make_string());
      }

      private string make_string()
      {
         var sb = new StringBuilder();
         sb.Append(machine_name);
         sb.Append(':');
         sb.Append(instance_name);
         return sb.ToString();
      }

      public static bool operator==(storage_record l, storage_record r)
      {
         if (ReferenceEquals(l, null))
         {
            return ReferenceEquals(r, null);
         }
         return l.Equals(r);
      }

      public static bool operator<(storage_record l, storage_record r)
      {
         if (ReferenceEquals(l, null))
         {
            return !ReferenceEquals(r, null);
         }
         return l.CompareTo(r) < 0;
      }

      public static bool operator>(storage_record l, storage_record r)
      {
         if (ReferenceEquals(l, null))
         {
            return false;
         }
         return l.CompareTo(r) > 0;
      }

      public static bool operator!=(storage_record l, storage_record r)
      {
         return !(l == r);
      }

      public static bool operator<=(storage_record l, storage_record r)
      {
         return !(l > r);
      }

      public static bool operator>=(storage_record l, storage_record r)
      {
         return !(l < r);
      }

      /// <summary>
      /// All string fields must be non-null, because they are dereferenced here and in GetHashCode.
      /// A null other makes this record compare greater. Ports compare numerically, so 1433 sorts
      /// before 14330 by value.
      /// </summary>
      public int CompareTo(storage_record other)
      {
         if (ReferenceEquals(this, other))
         {
            return 0;
         }
         if (ReferenceEquals(other, null))
         {
            return 1;
         }
         int r;
         if ((r = machine_name.CompareTo(other.machine_name)) != 0)
         {
            return r;
         }
         if ((r = instance_name.CompareTo(other.instance_name)) != 0)
         {
            return r;
         }
         if ((r = port.CompareTo(other.port)) != 0)
         {
            return r;
         }
         if ((r = version.CompareTo(other.version)) != 0)
         {
            return r;
         }
         if ((r = edition.CompareTo(other.edition)) != 0)
         {
            return r;
         }
         return 0;
      }

      public int CompareTo(object obj)
      {
         return CompareTo(obj as storage_record);
      }

      public bool Equals(storage_record other)
      {
         return CompareTo(other) == 0;
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as storage_record);
      }

      /// <summary>
      /// Folds the five hashes as r = 29 * r + next, wrapping on overflow. Because every compared
      /// field is hashed, equal records always produce the same hash.
      /// </summary>
      public override int GetHashCode()
      {
         var r = machine_name.GetHashCode();
         r = 29 * r + instance_name.GetHashCode();
         r = 29 * r + port.GetHashCode();
         r = 29 * r + version.GetHashCode();
         r = 29 * r + edition.GetHashCode();
         return r;
      }
   }
}
