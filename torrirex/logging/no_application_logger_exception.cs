/*
 * Exception carrying a fixed message saying that the application logger must be created in the
 * application's subsystem_factory.
 */
using System;

namespace torrirex.logging {
	public  class no_application_logger_exception : ApplicationException {
		public no_application_logger_exception()
			: base("Cannot create application logger. Application logger needs to be created in the application's subsystem_factory") {	
		}
	}
}
