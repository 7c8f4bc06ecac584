/*
 * Finds which products in a list do not appear, ignoring case, in an allowed list.
 */
using System.Collections.Generic;
using System.Linq;

namespace torrirex.appserver.cfg.licensing {
  public static class verify_utility {
    /// <summary>
    /// Keeps the order and any duplicates of actual_products. Example: products {"A"} and
    /// actual_products {"a","B"} give {"B"}. If both arrays are empty, the result is empty.
    /// </summary>
    public static string[] get_invalid_products(string[] products, string[] actual_products) {
      List<string> result = new List<string>();
      foreach (string p in actual_products)
        if (!find_icase(products, p))
          result.Add(p);
      return result.ToArray();
    }

    private static bool find_icase(string[] values, string v) {
      foreach (string p in values)
        if (string.Compare(p, v, true) == 0)
          return true;
      return false;
    }
  }
}
