/*
 * Read-only key-value pair contract, with both the key and the value typed as object.
 */
using System;

namespace torrirex.utils.model {
  public interface key_value_pair {
    Object Key { get;}
    Object Value { get;}
  }

}
