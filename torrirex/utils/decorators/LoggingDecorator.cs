using System;
using Castle.DynamicProxy;
using torrirex.utils.decorators;
using torrirex.logging;

namespace torrirex.utils.decorators
{
    public interface caching_decorator_storage_interface {
        object_method_cache_storage storage { get;}
    }

    public interface decorator_interface {
        /// <summary>
        /// Runs around one intercepted call; the interceptor is in charge of going on with the
        /// call.
        /// </summary>
        void decorate(IInvocation invocation);

        /// <summary>
        /// Sets where this decorator runs among the others on the same call.
        /// </summary>
        int order { get; }
    }

  [Flags]
  public enum LoggingMode
  {
    None = 0,
    Exeptions = 1,
    /// <summary>
    /// Exceptions and Exeptions both equal 1, so either name means the same flag.
    /// </summary>
    Exceptions = 1,

    /// <summary>
    /// <para>WARNING! Don't use it on frequently called functions. Otherwise High performance degradation will be observed!</para>
    /// </summary>
    Arguments =  2,

    /// <summary>
    /// Flags can be combined; for example Exceptions plus ReturnValue is 5.
    /// </summary>
    ReturnValue = 4
  }
}
