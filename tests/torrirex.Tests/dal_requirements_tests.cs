/*
 * Checks the SQL Server requirement rules against a fake database facet whose properties are set
 * directly. do_check_requirements checks the server version, then the compatibility level, then
 * whether the login owns the database, and stops at the first failure. A version failure throws
 * its own exception type, which carries the matching line from server_full_version and a message
 * listing the supported versions. do_check_version can also be called alone on a Version.
 */
using System;
using torrirex.dal.requirements;
using Xunit;

namespace torrirex.tests
{
  public class dal_requirements_tests
  {
    /// <summary>
    /// Test double for the facet: each property is set by the test, and Dispose does nothing.
    /// </summary>
    class database : sql_server_database_facet
    {
      public string server_full_version { get; set; }
      public string server_version { get; set; }
      public int compatibility_level { get; set; }
      public string user_name { get; set; }
      public void Dispose() { }
    }

    static database good()
    {
      // Version 10.0.1600.22, level 80 and owner "dbo" pass every check, and each test changes one
      // field from this starting point.
      return new database { server_full_version = "Microsoft SQL Server 2008 (RTM) - 10.0.1600.22\n\tCopyright", server_version = "10.0.1600.22", compatibility_level = 80, user_name = "dbo" };
    }

    [Fact]
    public void supported_database_passes()
    {
      sql_server_checks.do_check_requirements(good());
    }

    [Fact]
    public void unsupported_version_names_the_server_and_the_supported_list()
    {
      var db = good();
      db.server_version = "9.00.1399";
      // The line naming the server sits between other lines and has surrounding spaces. The next
      // assertion expects just that line, trimmed.
      db.server_full_version = "header\n  Microsoft SQL Server 2005 - 9.00.1399  \nfooter";
      var e = Assert.Throws<sql_server_version_unsupported_exception>(() => sql_server_checks.do_check_requirements(db));
      Assert.Equal("Microsoft SQL Server 2005 - 9.00.1399", e.found_version);
      Assert.Contains("Supported versions are: Microsoft SQL Server 2005 (SP2), Microsoft SQL Server 2008 or later.", e.Message);
      db.server_version = null;
      // A null server_version also fails the server check on its own.
      Assert.Throws<sql_server_version_unsupported_exception>(() => sql_server_checks.do_check_server_requirements(db));
    }

    [Fact]
    public void version_table_rules()
    {
      // 9.00.3042 passes but 8.0.2039 fails. Within major version 10, 10.0.1599 fails, while 10.50
      // and 11 pass.
      Assert.True(sql_server_checks.do_check_version(new Version("9.00.3042")));
      Assert.False(sql_server_checks.do_check_version(new Version("10.0.1599")));
      Assert.True(sql_server_checks.do_check_version(new Version("10.50.1600")));
      Assert.True(sql_server_checks.do_check_version(new Version("11.0.1")));
      Assert.False(sql_server_checks.do_check_version(new Version("8.0.2039")));
    }

    [Fact]
    public void level_and_owner_are_checked_in_order()
    {
      var db = good();
      db.compatibility_level = 90;
      db.user_name = "guest";
      // Level 90 is refused even though the owner is also wrong, which shows the level is checked
      // before the owner. The message includes the current level.
      Assert.Contains("Current database compatibility level is 90", Assert.Throws<sql_server_checks_exception>(() => sql_server_checks.do_check_requirements(db)).Message);
      db.compatibility_level = 80;
      Assert.Equal("The specified SQL login is not a database owner", Assert.Throws<sql_server_checks_exception>(() => sql_server_checks.do_check_requirements(db)).Message);
    }
  }
}
