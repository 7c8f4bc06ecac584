using System;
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
  }

  public class license_manager
  {
    /// <summary>
    /// Adds the certificates in the text to the licence store of the default instance and saves
    /// them: one status per certificate, or one error status when the text can't be read or
    /// verified.
    /// </summary>
    public static license_validation_status[] add_certificate(string certificate_text)
    {
      return run_store(certificate_text, true);
    }

    /// <summary>
    /// The same check as add_certificate, with nothing saved.
    /// </summary>
    public static license_validation_status[] validate_certificate(string certificate_text)
    {
      return run_store(certificate_text, false);
    }

    private static license_validation_status[] run_store(string certificate_text, bool save)
    {
      try
      {
        // Parsed first, so that text which is no certificate is reported as such.
        torrirex.appserver.cfg.licensing.certificate.parse(certificate_text);
        var store = new torrirex.appserver.cfg.licensing.store(
          new torrirex.appserver.cfg.licensing.registry_storage(""), new torrirex.appserver.cfg.cfg_storage("").system_id);
        var infos = store.add_certificate(certificate_text);
        if (save)
          store.save();
        var result = new license_validation_status[infos.Length];
        for (int i = 0; i < infos.Length; ++i)
          result[i] = new license_validation_status(infos[i].status_description,
            infos[i].status != torrirex.appserver.cfg.licensing.certificate_status.valid);
        return result;
      }
      catch (Exception e)
      {
        return new license_validation_status[] { new license_validation_status(e.Message, true) };
      }
    }

    enum license_type
    {
      system_id,
      server_license,
      client_license
    }
  }
}
