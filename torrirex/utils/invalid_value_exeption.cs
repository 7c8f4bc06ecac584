using System;

namespace torrirex.utils
{
  /// <summary>
  /// Exception class signalizes about invalid value.
  /// </summary>
  public class invalid_value_exeption : ApplicationException
  {
    /// <summary>
    /// Only the message constructor exists, so no inner exception can be attached.
    /// </summary>
    public invalid_value_exeption(string message)
      : base(message)
    {
    }
  }
}
