using System;
using System.Xml.XPath;

namespace torrirex.utils.xslt
{
  /// <summary>
  /// Class with extended function for xslt templates and stylesheets.
  /// </summary>
  public class xslt_extensions
  {
    /// <summary>
    /// String replace function.
    /// </summary>
    /// <param name="str">Original string.</param>
    /// <param name="old_value">String to replace.</param>
    /// <param name="new_value">New string.</param>
    /// <returns>String with replaced value.</returns>
    public static string replace(string str, string old_value, string new_value)
    {
      // Throws on a null str or old_value, and on an empty old_value, because string.Replace does.
      return str.Replace(old_value, new_value);
    }
    
    /// <summary>
    /// Produce hiligted class with 0 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class0(bool force)
    {
      return hilight_class(force);
    }

    /// <summary>
    /// Produce hiligted class with 1 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="n1">Node.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class1(bool force, object n1)
    {
      return hilight_class(force, n1);
    }

    /// <summary>
    /// Produce hiligted class with 1 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="only_strike">Force highlite with strike.</param>
    /// <param name="n1">Node.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class1(bool force, bool only_strike, object n1)
    {
      return hilight_class(force, only_strike, n1);
    }

    /// <summary>
    /// Produce hiligted class with 2 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="n1">Node.</param>
    /// <param name="n2">Node.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class2(bool force, object n1, object n2)
    {
      return hilight_class(force, n1, n2);
    }

    /// <summary>
    /// Produce hiligted class with 2 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="proof_deleted">Is node removed.</param>
    /// <param name="n1">Node.</param>
    /// <param name="n2">Node.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class2(bool force, bool proof_deleted, object n1, object n2)
    {
      return hilight_class(force, proof_deleted, n1, n2);
    }

    /// <summary>
    /// Produce hiligted class with 2 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="proof_deleted">Is node removed.</param>
    /// <param name="n1">Node.</param>
    /// <param name="n2">Node.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_classa(bool force, bool proof_deleted, object n1, object n2)
    {
      return hilight_class(force, proof_deleted, n1, n2);
    }

    /// <summary>
    /// Produce hiligted class with 3 parameters.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="n1">Node.</param>
    /// <param name="n2">Node.</param>
    /// <param name="n3">Node.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class3(bool force, object n1, object n2, object n3)
    {
      return hilight_class(force, n1, n2, n3);
    }

    /// <summary>
    /// Produce hiligted class.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="nodes">Node array.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class(bool force, params object[] nodes)
    {
      return hilight_class(force, false, nodes);
    }
    
    /// <summary>
    /// Produce hiligted class.
    /// </summary>
    /// <param name="force">Allow highlite data.</param>
    /// <param name="proof_deleted">Is node removed.</param>
    /// <param name="nodes">Node array.</param>
    /// <returns>
    /// Class string.
    /// </returns>
    public static string hilight_class(bool force, bool proof_deleted, params object[] nodes)
    {
      if (proof_deleted)
      {
        // Deletion wins over every other check, including force, and gives strike-through only.
        return "text-decoration:line-through;";
      }

      for (int k = 0; k < nodes.Length; ++k)
      {
        if (nodes[k] is string)
        {
          string s = (string) nodes[k];
          // A string node whose value starts with "!" is treated as changed. The first matching
          // node decides the result.
          if (s.StartsWith("!"))
          {
            return "background-color:#FFFFCC;";
          }
        }
        else if (nodes[k] is XPathNodeIterator)
        {
          XPathNodeIterator i = (XPathNodeIterator) nodes[k];
          // Moves the iterator forward, so the same iterator passed again sees its next node. An
          // empty node set is skipped.
          if (!i.MoveNext())
          {
            continue;
          }
          XPathNavigator nav = i.Current;
          switch (nav.NodeType)
          {
              case XPathNodeType.Element:
                  if (nav.GetAttribute("added", "") == "1")
                  {
                      return "background-color:#FFFFCC;";
                  }
                  // "added" is checked first, so an element with both attributes set is shown as
                  // added, without strike-through.
                  if (nav.GetAttribute("removed", "") == "1")
                  {
                      return "background-color:#FFFFCC;text-decoration:line-through;";
                  }
                  break;
                  
              case XPathNodeType.Attribute:
                  string attr = i.Current.Value;
                  if (attr.StartsWith("!"))
                  {
                      return "background-color:#FFFFCC;";
                  }
                  break;
          }
        }
      }
      // force applies only when no node marked itself, so both paths return the same background.
      if (force)
      {
        return "background-color:#FFFFCC;";
      }
      // An empty string means no inline style at all.
      return "";
    }


    /// <summary>   
    /// Word wrap with splitting text. Splits text by symbols 72.
    /// </summary>
    /// <param name="text">Origin text.</param>
    /// <returns>Convert text.</returns>
    public static string wrap_text(string text)
    {
      // Uses 72 characters per line as the default width.
      return wrap_text(72, text);
    }

    /// <summary>   
    /// Word wrap with splitting text.
    /// </summary>
    /// <param name="max_length">Maximum symbols for single line.</param>
    /// <param name="text">Origin text.</param>
    /// <returns>Convert text.</returns>
    public static string wrap_text(int max_length, string text)
    {
      return string_tools.wrap_text(max_length, text);
    }
  }
}
