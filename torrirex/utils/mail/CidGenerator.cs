/*
 * Contracts for creating content IDs and for loading an embedded mail image from an application
 * path.
 */
namespace torrirex.utils.mail {
  public interface cid_generator_interface {
    string make_cid();
  }

  public interface cid_reader_interface {
    MailEmbeddedImage read_cid(application_rooted_path path);
  }
}
