using System;
using System.IO;
using torrirex.utils;
using Xunit;

namespace torrirex.tests
{
  public class shortcut_tests
  {
    [Fact]
    public void url_and_lnk_pair_is_saved_and_read_back()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      string url_path = Path.Combine(dir, "desk", "site.url");
      var url_file = new windows_internet_shortcut_file();
      var lnk_file = new windows_lnk_shortcut_file();
      new internet_shortcut_file_storage(url_file, lnk_file).save("http://host:8080/", url_path, Path.Combine(dir, "links"), "name");
      Assert.Equal("http://host:8080/", url_file.read(url_path));
      string lnk = Path.Combine(dir, "links", "name.lnk");
      Assert.True(lnk_file.exists(lnk));
      Assert.Equal(url_path, lnk_file.read(lnk).target_path);
    }
  }
}
