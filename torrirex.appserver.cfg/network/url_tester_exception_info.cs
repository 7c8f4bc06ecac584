/*
 * Turns an exception into plain fields: the type's full name, the message, the full ToString text,
 * a WebException status code, and the same data for each inner exception in turn.
 */
using System;
using System.Net;

namespace torrirex.appserver.cfg.network {
  public class url_tester_exception_info {
    public string type, message, details, code;
    public url_tester_exception_info inner;

    public static url_tester_exception_info create(Exception e) {
      return new url_tester_exception_info(e);
    }

    /// <summary>
    /// Leaves every field null.
    /// </summary>
    public url_tester_exception_info() {
    }

    internal url_tester_exception_info(Exception e) {
      type = e.GetType().FullName;
      message = e.Message;
      details = e.ToString();
      // code is empty for any exception that is not a WebException. For example, a timed-out
      // request gives "Timeout".
      code = (e is WebException) ? ((WebException)e).Status.ToString() : "";
      // Recurses down the whole InnerException chain, ending with null.
      inner = (e.InnerException != null) ? new url_tester_exception_info(e.InnerException) : null;
    }
  }
}
