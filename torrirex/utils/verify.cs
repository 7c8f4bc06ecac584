using System;
using System.Linq;
using JetBrains.Annotations;

namespace torrirex.utils
{
  /// <summary>
  /// 
  ///   For verification entities consistency utility class.
  ///  
  ///   The parameters verifier class.
  /// </summary>
  public static class verify
  {
    /// <summary>
    /// Verify nullability of object
    /// </summary>
    /// <param name="value">Value to verify</param>
    /// <param name="message">Exception message</param>
    /// <param name="parameters">Parameters use for formatting message</param>
    [AssertionMethod]
    public static void not_null([AssertionCondition(AssertionConditionType.IS_NOT_NULL)]object value, [NotNull] string message, params object[] parameters)
    {
      // Fails with InvalidOperationException rather than ArgumentException, so it suits state
      // checks, not argument checks.
      that(value != null, message, parameters);
    }

    /// <summary>
    /// Verify if condition is true
    /// </summary>
    /// <param name="condition">Condition value</param>
    /// <param name="message">Exception message</param>
    /// <param name="parameters">Parameters use for formatting message</param>
    [AssertionMethod]
    public static void that([AssertionCondition(AssertionConditionType.IS_TRUE)]bool condition, [NotNull] string message, params object[] parameters)
    {
      // The message is formatted only on failure, so passing parameters costs nothing when the
      // condition holds.
      if (!condition)
        throw new InvalidOperationException(format(message, parameters));
    }

    /// <summary>
    /// The argument_not_null.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="argument_name">
    /// The argument_name.
    /// </param>
    /// <typeparam name="T">
    /// The .NET type.
    /// </typeparam>
    /// <returns>
    /// The T Type.
    /// </returns>
    [AssertionMethod]
    public static T argument_not_null<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] T value, [InvokerParameterName] string argument_name) where T: class
    {
      // The argument name is passed twice: once as the exception's ParamName and once as the {0}
      // value of the default message.
      return argument_not_null(value, argument_name, "Argument {0} cannot be null.", argument_name);
    }

    /// <summary>
    /// The argument_not_null.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="argument_name">
    /// The argument_name.
    /// </param>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <param name="parameters">
    /// The parameters.
    /// </param>
    /// <typeparam name="T">
    /// The .NET type.
    /// </typeparam>
    /// <returns>
    /// The T Type.
    /// </returns>
    [AssertionMethod]
    public static T argument_not_null<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] T value, [InvokerParameterName] string argument_name, [NotNull] string message, params object[] parameters) where T: class
    {
      // Returns the checked value so callers can validate and assign in one expression.
      argument(value != null, argument_name, message, parameters);
      return value;
    }

    /// <summary>
    /// The argument_not_empty.
    /// </summary>
    /// <param name="str">
    /// The str.
    /// </param>
    /// <param name="argument_name">
    /// The argument_name.
    /// </param>
    [AssertionMethod]
    public static void argument_not_empty([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string str, [InvokerParameterName] string argument_name)
    {
      // Null and "" both fail here; a string of only whitespace passes.
      argument_not_empty(str, argument_name, "Argument {0} cannot be null or empty.", argument_name);
    }

    /// <summary>
    /// The argument_not_empty.
    /// </summary>
    /// <param name="str">
    /// The str.
    /// </param>
    /// <param name="argument_name">
    /// The argument_name.
    /// </param>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <param name="parameters">
    /// The parameters.
    /// </param>
    [AssertionMethod]
    public static void argument_not_empty([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string str, [InvokerParameterName] string argument_name, [NotNull] string message, params object[] parameters)
    {
      argument(!string.IsNullOrEmpty(str), argument_name, message, parameters);
    }

    /// <summary>
    /// The argument.
    /// </summary>
    /// <param name="condition">
    /// The condition.
    /// </param>
    /// <param name="argument_name">
    /// The argument_name.
    /// </param>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <param name="parameters">
    /// The parameters.
    /// </param>
    [AssertionMethod]
    public static void argument([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, [InvokerParameterName] string argument_name, [NotNull] string message, params object[] parameters)
    {
      // Throws ArgumentException with argument_name as ParamName, so callers can tell which
      // argument failed.
      if (!condition)
        throw new ArgumentException(format(message, parameters), argument_name);
    }

    /// <summary>
    /// The format.
    /// </summary>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <param name="parameters">
    /// The parameters.
    /// </param>
    /// <returns>
    /// The System.String.
    /// </returns>
    private static string format(string message, object[] parameters)
    {
      // With no parameters the message is returned as is, so braces in it need no escaping. Once
      // any parameter is given, string.Format runs and stray braces throw FormatException.
      if (!parameters.Any())
        return message;
      return string.Format(message, parameters);
    }
  }
}
