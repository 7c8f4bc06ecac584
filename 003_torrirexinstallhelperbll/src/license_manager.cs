using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Management;

using torrirex.json;

namespace torrirex.install.helper.bll
{
  /// <summary>
  /// A default instance has a null message and is_error false.
  /// </summary>
  public struct license_validation_status
  {
    public string message;
    public bool is_error;
    public license_validation_status(string message, bool is_error)
    {
      this.message = message;
      this.is_error = is_error;
    }
  };

  public class license_manager
  {
    public static license_validation_status[] add_certificate(string certificate_text)
    {
      return new license_validation_status[] { };
    }

    public static license_validation_status[] validate_certificate(string certificate_text)
    {
      // The single entry holds default values.
      license_validation_status[] result = new license_validation_status[1];

      return result;
    }

    enum license_type
    {
      system_id,
      server_license,
      client_license
    }
  }
}
