
/*
 * Holds the subdirectory names used by file storage, plus extension methods that build virtual
 * paths from them on a files_storage_interface.
 */
namespace torrirex.utils.interfaces
{
  public static class files_storage
  {
    public static string mail_queue_dir = "mail_queue";
    public static string files_dir = "files";
    public static string appearance_dir = "appearance";
    public static string temp_dir = "__portal_temp_files";
  }

  public static class files_storage_interface_extensions
  {
    public static application_rooted_path mail_queue_virtual_path(this files_storage_interface storage)
    {
      // The mail queue, files and appearance directories sit under the database file storage path
      // and are joined with application_rooted_path's / operator.
      return storage.database_file_storage_virtual_path()/files_storage.mail_queue_dir;
    }

    public static application_rooted_path files_virtual_path(this files_storage_interface storage)
    {
      return storage.database_file_storage_virtual_path()/files_storage.files_dir; 
    }

    public static application_rooted_path appearance_virtual_path(this files_storage_interface storage)
    {
      return storage.database_file_storage_virtual_path()/files_storage.appearance_dir;
    }

    public static application_rooted_path temp_virtual_path(this files_storage_interface storage)
    {
      // The temp directory hangs off the portal file storage path, not the database one.
      return storage.portal_file_storage_virtual_path()/files_storage.temp_dir;
    }
  }
}
