/*
 * Maps an alias name to a machine name and gives records value semantics. CompareTo orders records
 * by alias, then by machine name, and Equals, GetHashCode and all six operators are built on it,
 * so records that are equal also sort together and hash alike. A null record sorts before any
 * non-null one.
 */
using System;

namespace torrirex.appserver.cfg.sql
{
   public sealed class alias_record :
      IEquatable<alias_record>
      , IComparable<alias_record>
      , IComparable
   {
      public string alias_name = "";
      public string machine_name = "";

      public override string ToString()
      {
         return alias_name + " -> " + machine_name;
      }

      /// <summary>
      /// Two null references are equal. A null on the left alone is unequal. A null on the right
      /// reaches CompareTo, which returns a non-zero value for it.
      /// </summary>
      public static bool operator==(alias_record l, alias_record r)
      {
         if (ReferenceEquals(l, null))
         {
            return ReferenceEquals(r, null);
         }
         return l.Equals(r);
      }

      /// <summary>
      /// When l is null, it is less than r only if r is non-null, which matches CompareTo's rule
      /// that null sorts first.
      /// </summary>
      public static bool operator<(alias_record l, alias_record r)
      {
         if (ReferenceEquals(l, null))
         {
            return !ReferenceEquals(r, null);
         }
         return l.CompareTo(r) < 0;
      }

      public static bool operator>(alias_record l, alias_record r)
      {
         if (ReferenceEquals(l, null))
         {
            return false;
         }
         return l.CompareTo(r) > 0;
      }

      public static bool operator!=(alias_record l, alias_record r)
      {
         return !(l == r);
      }

      public static bool operator<=(alias_record l, alias_record r)
      {
         return !(l > r);
      }

      public static bool operator>=(alias_record l, alias_record r)
      {
         return !(l < r);
      }

      /// <summary>
      /// Both fields must be non-null, because they are dereferenced here and in GetHashCode.
      /// string.CompareTo compares using the current culture. Example: alias "a" against alias "b"
      /// returns a negative value without looking at the machine names.
      /// </summary>
      public int CompareTo(alias_record other)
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
         if ((r = alias_name.CompareTo(other.alias_name)) != 0)
         {
            return r;
         }
         if ((r = machine_name.CompareTo(other.machine_name)) != 0)
         {
            return r;
         }
         return 0;
      }

      public int CompareTo(object obj)
      {
         return CompareTo(obj as alias_record);
      }

      public bool Equals(alias_record other)
      {
         return CompareTo(other) == 0;
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as alias_record);
      }

      /// <summary>
      /// Combines the two hashes as 29 * hash(alias) + hash(machine). Overflow wraps silently in
      /// the default unchecked context.
      /// </summary>
      public override int GetHashCode()
      {
         var r = alias_name.GetHashCode();
         r = 29 * r + machine_name.GetHashCode();
         return r;
      }
   }
}
