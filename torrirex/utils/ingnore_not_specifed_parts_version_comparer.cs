/*
 * Compares versions given either as version_info objects or as dotted strings, which are parsed
 * with version_info.parse. Major and minor are always compared, but a build or revision that the
 * second argument leaves out matches anything.
 */
using System;
using System.Collections;

namespace torrirex.utils
{
  public class ingnore_not_specifed_parts_version_comparer: IComparer
  {
    #region IComparer Members

    public int Compare(object x, object y)
    {
      version_info x_v = x is string ? version_info.parse((string) x) : (version_info) x;
      version_info y_v = y is string ? version_info.parse((string) y) : (version_info) y;
      int result = x_v.major.CompareTo(y_v.major);
      if (result != 0)
        return result;
      result = x_v.minor.CompareTo(y_v.minor);
      if (result != 0)
        return result;
      // Example: Compare("1.2.7", "1.2") returns 0 because y has no build, while a part missing
      // only from x is still compared against y's value.
      result = y_v.build.IsNull ? 0 : x_v.build.CompareTo(y_v.build);
      if (result != 0)
        return result;
      result = y_v.revision.IsNull ? 0 : x_v.revision.CompareTo(y_v.revision);
      if (result != 0)
        return result;
      return 0;
    }

    #endregion
  }
}
