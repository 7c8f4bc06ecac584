/*
 * Tests the INI reader and writer, and the typed reader over its settings. Keys inside a section
 * are addressed as "section/key" and top-level keys by their bare name. store rewrites the file in
 * place, keeps comments and blank lines, drops removed keys and leaves the previous contents in a
 * ".bak" file.
 */
using System;
using System.IO;
using torrirex.config_file;
using Xunit;

namespace torrirex.tests
{
  public class config_file_tests
  {
    [Fact]
    public void ini_file_load_change_store_keeps_comments_and_backup()
    {
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
      string original = "# comment\nport = 80\n\n[net]\nhost=a\nold=1\n";
      File.WriteAllText(file, original);
      var cfg = new config_file.config_file(file);
      var settings = cfg.load();
      Assert.Equal("80", settings["port"]);
      Assert.Equal("a", settings["net/host"]);
      settings["net/host"] = "b";
      settings.remove("net/old");
      settings.add("added", "yes");
      cfg.store(settings);
      // Keys added without a section go after the existing top-level lines and before the first
      // section, and "port = 80" is rewritten without spaces.
      Assert.Equal(new[] { "# comment", "port=80", "", "added=yes", "[net]", "host=b" }, File.ReadAllLines(file));
      Assert.Equal(original, File.ReadAllText(file + ".bak"));
      // A missing file loads as empty settings instead of throwing, and an absent key reads as
      // null.
      Assert.Null(new config_file.config_file(file + ".none").load()["port"]);
      var writer = new StringWriter();
      // Storing to a caller's writer leaves it open, and the output ends with a newline.
      cfg.store(settings, null, writer);
      writer.Write("more");
      Assert.EndsWith("added=yes" + Environment.NewLine + "more", writer.ToString());
    }

    [Fact]
    public void settings_helper_reads_with_defaults()
    {
      var settings = config_file.config_file.load(new StringReader("a=On\nb=maybe\nn=12\nx=y"));
      var helper = new config_settings_helper(settings);
      // "On" reads as true, while "maybe" is no boolean and "y" is no number, so those reads
      // return their defaults.
      Assert.True(helper.read_value("a", false));
      Assert.True(helper.read_value("b", true));
      Assert.Equal(12, helper.read_value("n", 0));
      Assert.Equal(5, helper.read_value("x", 5));
      Assert.Equal("d", helper.read_value("missing", "d"));
      // A null settings object makes every read return its default.
      Assert.False(new config_settings_helper(null).read_value("a", false));
    }
  }
}
