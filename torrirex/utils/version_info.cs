/*
 * Holds a dotted version number of up to four nullable parts, which parse builds from a string and
 * which IComparable orders part by part.
 */
using System;

namespace torrirex.utils
{
  public class version_info: IComparable
  {
    public nullable_int major;
    public nullable_int minor;
    public nullable_int build;
    public nullable_int revision;

    public static version_info parse(string version)
    {
      String[] parts = version.Split('.');
      // Missing parts stay null, so "3.1" gives major 3, minor 1 and a Null build and revision.
      // Parts after the fourth are ignored, and each piece is converted by
      // values_helper.string2nullable_int.
      return new version_info
        {
          major = parts.Length > 0? values_helper.string2nullable_int(parts[0]): nullable_int.Null, 
          minor = parts.Length > 1? values_helper.string2nullable_int(parts[1]): nullable_int.Null,
          build = parts.Length > 2? values_helper.string2nullable_int(parts[2]): nullable_int.Null,
          revision = parts.Length > 3? values_helper.string2nullable_int(parts[3]): nullable_int.Null
        };
    }

    #region IComparable Members

    public int CompareTo(object obj)
    {
      version_info right = (version_info)obj;
      // Compares major, minor, build and revision in turn and returns the first non-zero result;
      // obj is cast directly to version_info.
      int result = major.CompareTo(right.major);
      if (result != 0)
        return result;
      result = minor.CompareTo(right.minor);
      if (result != 0)
        return result;
      result = build.CompareTo(right.build);
      if (result != 0)
        return result;
      result = revision.CompareTo(right.revision);
      if (result != 0)
        return result;
      return 0;
    }

    #endregion
  }
}
