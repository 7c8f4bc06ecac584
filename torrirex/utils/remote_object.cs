/*
 * Adapts a logger for use across .NET Remoting boundaries. The base class returns a null lifetime
 * lease so that proxies to these objects do not expire. remote_logger forwards every ILogger call
 * to a wrapped implementation and treats a null implementation as a silent logger. It also
 * re-raises the wrapped logger's traces_was_changed with itself as sender. remote_eventlog_logger
 * adds the event-data log overload on top of the same wrapping.
 */
using System;
using System.Collections.Generic;

namespace torrirex.utils
{
    public class marshal_by_ref_object_infinite_life_time : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // A null lease from InitializeLifetimeService makes the remoting infrastructure keep
            // the object alive indefinitely.
            return null;
        }
    }

    public class remote_logger : marshal_by_ref_object_infinite_life_time, torrirex.logging.ILogger, IDisposable
    {
        private readonly torrirex.logging.ILogger impl_;

        public remote_logger(torrirex.logging.ILogger impl)
        {
            // With null, impl_ stays null and no event subscription is made. Every member then
            // does nothing, returns false, returns an empty list or returns null.
            if (impl == null)
                return;
            impl_ = impl;
            // This subscription keeps the wrapper reachable from the wrapped logger until Dispose
            // removes it.
            impl_.traces_was_changed += impl_traces_was_changed;
        }

        public void log( torrirex.logging.LoggingLevel loggingLevel, string subsystem, string message )
		{
		    if(impl_ != null)
		    {
                impl_.log(loggingLevel, subsystem, message);
			}
		}

		public void indent( int indent )
		{
            if (impl_ != null)
            {
                impl_.indent(indent);
			}
		}

		public void add_handler( torrirex.logging.IHandler handler )
		{
            if (impl_ != null)
            {
                impl_.add_handler(handler);
			}
		}

		public void remove_handler( torrirex.logging.IHandler handler )
		{
            if (impl_ != null)
            {
                impl_.remove_handler(handler);
			}
		}

        public List<torrirex.logging.IHandler> handlers
        {
            get
            {
                if (impl_ == null)
                    return new List<torrirex.logging.IHandler>();
                return impl_.handlers;
            }
        }

		public void set_traces( torrirex.config_file.config_settings_interface dictionary )
		{
            if (impl_ != null)
            {
                impl_.set_traces(dictionary);
			}
		}

		public void set_traces( torrirex.config_file.config_settings_interface dictionary, bool clean_old_traces )
		{
            if (impl_ != null)
            {
                impl_.set_traces(dictionary, clean_old_traces);
			}
		}

		public torrirex.config_file.config_settings_interface get_traces()
		{
			if( impl_ == null )
                return null;
            return impl_.get_traces();
		}

		public bool need_logging( torrirex.logging.LoggingLevel logging_level, string subsystem )
		{
            // Returns false when there is no wrapped logger, so callers skip building messages.
            return impl_ != null && impl_.need_logging(logging_level, subsystem);
		}

		public bool need_logging_exact( string subsystem )
		{
            return impl_ != null && impl_.need_logging_exact(subsystem);
		}

        private void impl_traces_was_changed(object sender, EventArgs args)
        {
            if (_traces_was_changed != null)
            {
                // Listeners see this wrapper as the sender, not the wrapped logger, and receive
                // new empty event args.
                _traces_was_changed(this, new EventArgs());
            }
        }

        event EventHandler _traces_was_changed;

        /// <summary>
        /// Explicit accessors over the private field, so impl_traces_was_changed is the only place
        /// that raises it.
        /// </summary>
        public event EventHandler traces_was_changed
        {
            add
            {
                _traces_was_changed += value;
            }
            remove
            {
                _traces_was_changed -= value;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Unsubscribing is the only cleanup here; the wrapped logger itself is not disposed.
        /// </summary>
        public void Dispose()
        {
            if (impl_ != null)
            {
                impl_.traces_was_changed -= impl_traces_was_changed;
            }
        }

        #endregion
    }
}

namespace torrirex.logging
{
	/// <summary>
	/// remote wrapper for torrirex.logging.eventlog_logger
	/// for more information see torrirex.logging.eventlog_logger, torrirex.utils.remote_logger
	/// </summary>
    public class remote_eventlog_logger : torrirex.utils.remote_logger, torrirex.logging.eventlog_logger
	{
        private readonly torrirex.logging.eventlog_logger _impl;

        /// <summary>
        /// The same object is passed to the base as its ILogger and kept here for the event-data
        /// overload.
        /// </summary>
        public remote_eventlog_logger(torrirex.logging.eventlog_logger impl)
            : base(impl)
		{
			_impl = impl;
		}

        public void log(torrirex.logging.LoggingLevel loggingLevel, string subsystem, string message, byte[] event_data)
		{
			if( _impl != null )
                _impl.log(loggingLevel, subsystem, message, event_data);
		}
	}
}
