using System;
using Microsoft.Win32;
using torrirex.utils;
using Xunit;

namespace torrirex.tests
{
  public class registry_tests
  {
    [Fact]
    public void keys_are_created_read_and_deleted()
    {
      var root = new reg_key_params(new windows_registry().LocalMachine, @"Software\torrirex_tests\" + Guid.NewGuid().ToString("N"));
      Assert.Null(root.subkey("a").open());
      using (var k = root.subkey("a").create())
      {
        k.SetValue("s", "text");
        k.SetValue("n", 5);
        k.SetValue("b", new byte[] { 1, 2 }, RegistryValueKind.Binary);
      }
      using (var k = root.subkey("a").open())
      {
        Assert.Equal("text", k.GetValue("s"));
        Assert.Equal(5, k.GetValue("n"));
        Assert.Equal(new byte[] { 1, 2 }, k.GetValue("b"));
        Assert.Equal("d", k.GetValue("missing", "d"));
        Assert.Equal(RegistryValueKind.DWord, k.GetValueKind("n"));
      }
      using (var k = root.subkey("a").open(true))
        k.DeleteValue("s");
      using (var k = root.open())
        Assert.Equal(new[] { "a" }, k.GetSubKeyNames());
      root.delete_tree();
      Assert.Null(root.open());
    }
  }
}
