/*
 * Supplies application-rooted virtual paths for portal-level and database-level file storage.
 */
namespace torrirex.utils.interfaces {
  public interface files_storage_interface {

    application_rooted_path portal_file_storage_virtual_path();

    application_rooted_path database_file_storage_virtual_path();
  }
}
