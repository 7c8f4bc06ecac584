/*
 * Reads and writes one encoded string value, with a way to log messages.
 */
using torrirex.utils;

namespace torrirex.appserver.cfg {
  public interface database_tag_io {
    string /*encoded*/ read();
    bool /*force_save*/ write(string encoded_value);
    void log(string message);
  }
}
