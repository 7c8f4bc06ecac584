/*
 * Sorts one line of a settings file into a (record_type, payload) pair, testing regular
 * expressions in a fixed order: comment, blank, section header, then key=value. The payload is the
 * raw line for comments and blanks, the bracketed name for sections, and a (key, value) pair for
 * values. A line that matches none of them comes back as Blank with its text, so a rewrite copies
 * it unchanged.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace torrirex.config_file.config_file_details
{
  internal class details
  {
    public static utils.pair read_line(TextReader reader)
    {
      // A null line means end of input; returning null ends the callers' read loops.
      string line = reader.ReadLine();
      if (line != null)
      {
        if (is_comment(line))
        {
          return new utils.pair(
            record_type.Comment, line
          );
        }
        if (is_blank(line))
        {
          return new utils.pair(
            record_type.Blank, line
          );
        }
        string section = parse_section(line);
        if (section != null)
        {
            return new utils.pair(
              record_type.Section, section
            );
        }
        // The order matters: "# a=b" is a comment and "[a=b]" is a section, never a value.
        utils.pair trace = parse_trace(line);
        if (trace != null)
        {
          return new utils.pair(
            record_type.Value, trace);
        }
        return new utils.pair(
            record_type.Blank, line
        );
      }
      else
      {
        return null;
      }
    }
    public static bool is_comment(string line)
    {
      return comment_line_parser.IsMatch(line);
    }
    public static bool is_blank(string line)
    {
      return blank_line_parser.IsMatch(line);
    }
    public static utils.pair parse_trace(string line)
    {
        Match m = trace_setting_parser.Match(line);
        if (!m.Success)
            return null;
        return new utils.pair(m.Groups[1].Value, m.Groups[2].Value);
    }
    
    private static string parse_section(string line)
    {
        Match m = section_line_parser.Match(line);
        if (!m.Success)
            return null;
        return m.Groups[1].Value;
    }
    private static readonly Regex blank_line_parser = new Regex(
      "^\\s*$"
      );
    private static readonly Regex comment_line_parser = new Regex(
      "^\\s*#.*$"
      );
    /// <summary>
    /// Brackets holding no ']' with optional surrounding whitespace; "[]" gives an empty name.
    /// </summary>
    private static readonly Regex section_line_parser = new Regex(
      @"^\s*\[([^\]]*)\]\s*$"
      );
    /// <summary>
    /// The lazy groups and \s* trim both sides, and the split is at the first '=': "a = b=c" gives
    /// key "a" and value "b=c", while "=x" gives an empty key.
    /// </summary>
    private static readonly Regex trace_setting_parser = new Regex(
      @"^\s*(.*?)\s*=\s*(.*?)\s*$"
      );
  }
}
