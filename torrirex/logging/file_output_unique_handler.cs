/*
 * Wraps a file_output_handler so that logging, indenting and indent_size access are serialized
 * through a named system mutex, which any process opening the same name shares. Each guarded call
 * waits up to five seconds for the mutex. If the wait times out, the operation is silently
 * skipped. The formatter property goes straight to the inner handler without the mutex. Dispose
 * disposes the inner handler before closing the mutex.
 */
using System;
using System.Threading;


namespace torrirex.logging {
	/// <summary>
	/// file_output_unique_handler guarantees atomic output to a single file.
	/// Access to the instances of resource file_output_handler is serialized with the named mutex.
	/// </summary>
	public class file_output_unique_handler : IHandler {
		[ThreadStatic]
		readonly IHandler impl_;
		readonly string mutex_name_;
		readonly Mutex mutex_;

		/// <summary>
		/// Appends a suffix to the caller's name, so "app" becomes "app_mx".
		/// </summary>
		static string make_mutex_name(string s) {
			return string.Format("{0}_mx", s);
		}


		public file_output_unique_handler(string mutex_name, string filename)
			: this(mutex_name, filename, -1) {
		}


		public file_output_unique_handler(string mutex_name, string filename, long max_size) {
			mutex_name_ = make_mutex_name(mutex_name);
			// Passing false means this handle does not own the mutex on creation, so the first log
			// call must acquire it like any other caller.
			mutex_ = new Mutex(false, mutex_name_);
			impl_ = new file_output_handler(filename, max_size, false);
		}


		public file_output_unique_handler(string mutex_name, string filename, long max_size, int indent_size) {
			mutex_name_ = make_mutex_name(mutex_name);
			mutex_ = new Mutex(false, mutex_name_);
			impl_ = new file_output_handler(filename, max_size, indent_size, false);
		}


		#region IHandler Members

		void IHandler.log(LoggingLevel loggingLevel, string subsystem, string message) {
			if (acquire_mutex()) {
				try {
					impl_.log(loggingLevel, subsystem, message);

				} finally {
					release_mutex();
				}
			}			
		}


		void IHandler.indent(int indent) {
			if (acquire_mutex()) {
				try {
					impl_.indent(indent);

				} finally {
					release_mutex();
				}
			}			
		}


		int IHandler.indent_size {
			get {
				// Stays 0 when the mutex cannot be acquired within the timeout.
				var v = 0;
				if (acquire_mutex()) {
					try {
						v = impl_.indent_size;

					} finally {
						release_mutex();
					}
				}				
				
				return v;
			}
		  set {
				if (acquire_mutex()) {
					try {
						impl_.indent_size = value;

					} finally {
						release_mutex();
					}
				}
			}
		}


		public logging_handler_formatter_interface formatter {
			get { return impl_.formatter; }
			set { impl_.formatter = value; }
		}


		#endregion


		#region IDisposable Members

		void IDisposable.Dispose() {
			impl_.Dispose();
			mutex_.Close();
		}

		#endregion


		private bool acquire_mutex() {
			// Blocks for at most five seconds; on timeout the callers skip their work rather than
			// writing unsynchronized.
			if (mutex_.WaitOne(TimeSpan.FromSeconds(5), false)) {
				return true;
			}

			return false;
		}


		private void release_mutex() {
			mutex_.ReleaseMutex();
		}
	}
}
