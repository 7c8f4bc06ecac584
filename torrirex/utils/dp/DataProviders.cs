/*
 * Defines the token kinds and token struct for lexing tuple, dictionary and array text, plus a
 * hook for custom value formatting.
 */
using System;

namespace torrirex.utils.dp {
  public enum lexem_type {
    comma,
    open_tuple,
    open_dictionary,
    close_tuple,
    close_dictionary,
    open_array,
    close_array,
    text,
    eof
  };

  public struct dp_lexem {
    public lexem_type type;
    public String value;
  }

  public interface custom_formater {
    bool can_format(object o);

    String format(object o);
  }

}
