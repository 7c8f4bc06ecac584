/*
 * An attribute that also acts as a Castle DynamicProxy decorator around an intercepted call. When
 * the mode has the Arguments flag, it formats each parameter name with its value and runs Proceed
 * inside a logger_start_end_helper that logs the call and then its return value. Otherwise it only
 * proceeds. Any exception, including one raised while building the argument text, is logged when
 * the Exeptions flag is set and is always rethrown.
 */
using System;
using System.Reflection;

using Castle.DynamicProxy;

using torrirex.logging;

namespace torrirex.utils.decorators {
	/// <summary>
	/// LoggerDecorator provides ability to log methods execution
	/// </summary>
	public class logger_decorator : Attribute, decorator_interface {
	
		readonly int _order;

		readonly string _subsystem;

		readonly LoggingMode _mode;

		ILogger _logger;


		/// <summary>
		/// Logs method name and arguments.
		/// </summary>
		/// <param name="subsystem">Application subsystem</param>
		public logger_decorator(string subsystem) : this(subsystem, LoggingMode.Arguments) {
		}


		/// <summary>
		/// Logs method name.
		/// </summary>
		/// <param name="subsystem">Application subsystem</param>
		/// <param name="mode">Logging mode specification</param>
		public logger_decorator(string subsystem, LoggingMode mode) : this(100, subsystem, mode, application.logger) {
		}


		/// <summary>
		/// The shorter constructors arrive here with order 100 and application.logger, which is
		/// read when the attribute instance is built.
		/// </summary>
		public logger_decorator(int order, string subsystem, LoggingMode mode, ILogger logger) {
			_order = order;
			_subsystem = subsystem;
			_mode = mode;
			_logger = logger;
		}


		#region StandardDecoratorInterface Members

		public void decorate(IInvocation invocation) {
			try {
				if (masks.is_set(_mode, LoggingMode.Arguments)) {
					// Parameters are indexed in step with invocation.Arguments; for (int a, string
					// b) called with 1 and "x", the text is ‹a: 1⌐b: x⌐›, with a separator after
					// every argument.
					ParameterInfo[] parameters = invocation.MethodInvocationTarget.GetParameters();
					var sb = new System.Text.StringBuilder();
					sb.Append('‹');
					for (var i = 0; i < parameters.Length; i++) {
						ParameterInfo pi = parameters[i];
						sb.AppendFormat("{0}: {1}", pi.Name, invocation.Arguments[i]);
						sb.Append('⌐');
					}
					sb.Append('›');
					var args_str = sb.ToString();

					// The completion message is a lambda, so ReturnValue is read only after
					// Proceed has run.
					using (
						new logger_start_end_helper(
							_logger,
							_subsystem, 
							string_tools.format("{0}.{1}({2})",
								 invocation.MethodInvocationTarget.DeclaringType.Name,
								                                         invocation.Method.Name, args_str),
							() => { return string_tools.format("... done. ({0} -> {1}) ", invocation.Method.Name,
							                                   repr.to_string(invocation.ReturnValue)
										); },
							1,
							true)
						) {
						invocation.Proceed();
					}
				} else {
					//just execute method
					invocation.Proceed();
				}
			} catch (Exception ex) {
				if (masks.is_set(_mode, LoggingMode.Exeptions)) {
					new logging_helper(_subsystem, _logger).exception(ex);
				} 
				// A bare throw keeps the original stack trace for callers.
				throw;
			}
		}


		public int order {
			get { return _order; }
		}


		#endregion
	}
}
