/*
 * Covers the file helpers: sanitising names, copying and reading files, relative paths, walking
 * directories, and deleting through temp_file disposal. It also checks how files_storage_interface
 * derives its standard virtual paths from two roots. Each run works in a fresh temporary directory
 * named by a GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torrirex.utils;
using torrirex.utils.interfaces;
using Xunit;

namespace torrirex.tests
{
  public class file_helpers_tests
  {
    [Fact]
    public void files_are_named_copied_read_walked_and_deleted()
    {
      // Path separators and wildcard characters are each replaced by an underscore, giving
      // "a_b_c_.txt".
      Assert.Equal("a_b_c_.txt", file_utilities_extensions.get_file_name("a/b*c?.txt", false));
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dir, "sub"));
      string file = Path.Combine(dir, "sub", "f.txt");
      File.WriteAllText(file, "hello world");
      // The directory may not exist, and the call must not throw either way.
      system.delete_directory_if_exists(Path.Combine(Path.GetTempPath(), "Temporary ASP.NET Files"));
      // Reading the last 5 bytes of "hello world" gives "world".
      Assert.Equal("world", file_utilities_extensions.copy_and_read_file_last_bytes(file, 5));
      Assert.Equal("hello world", file_utilities_extensions.copy_and_read_file(file));
      // The result is relative to dir, given with a trailing slash, and uses forward slashes.
      Assert.Equal("sub/f.txt", file_utilities_extensions.make_relative_path(file, dir + "/"));
      string cwd = Environment.CurrentDirectory;
      var seen = new List<string>();
      try
      {
        // walk is given a relative path, so the current directory is moved to the temp folder and
        // restored in finally so later code sees the original.
        Environment.CurrentDirectory = Path.GetTempPath();
        walk_directories.walk(Path.GetFileName(dir), (root, dirs, files) => seen.AddRange(files));
      }
      finally
      {
        Environment.CurrentDirectory = cwd;
      }
      // Reported file paths include the walked root as given, and only the one file exists.
      Assert.Equal(new[] { Path.Combine(Path.GetFileName(dir), "sub", "f.txt") }, seen);
      // Disposing temp_file deletes the file even when it is read-only.
      File.SetAttributes(file, FileAttributes.ReadOnly);
      using (new temp_file(file)) { }
      Assert.False(File.Exists(file));
    }

    /// <summary>
    /// Implements only the two roots, and every other path comes from members the interface
    /// supplies.
    /// </summary>
    class storage : files_storage_interface
    {
      public application_rooted_path portal_file_storage_virtual_path() { return "~/portal"; }
      public application_rooted_path database_file_storage_virtual_path() { return "~/db"; }
    }

    [Fact]
    public void storage_paths_sit_under_their_roots()
    {
      var s = new storage();
      // Mail queue and files sit under the database root, and temp files under the portal root.
      Assert.Equal("~/db/mail_queue", s.mail_queue_virtual_path().value);
      Assert.Equal("~/db/files", s.files_virtual_path().value);
      Assert.Equal("~/portal/__portal_temp_files", s.temp_virtual_path().value);
    }
  }
}
