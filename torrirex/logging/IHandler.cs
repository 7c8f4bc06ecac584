using System;

namespace torrirex.logging {
	/// <summary>
	/// An <code>Handler</code> publishes a stream of log Records to
	/// external sink.
	/// </summary>
	public interface IHandler: IDisposable {
		/// <summary>
		/// Called by file_output_unique_handler only while it holds the shared mutex.
		/// </summary>
		void log(LoggingLevel loggingLevel, string subsystem, string message);

		void indent(int indent);
		int indent_size { get; set; }
		logging_handler_formatter_interface formatter { get; set; }
	}
}
