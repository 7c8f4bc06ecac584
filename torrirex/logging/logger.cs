/*
 * Filters log messages by per-subsystem trace flags and forwards the ones that pass to every
 * registered handler. Handlers live in a list guarded by handlers_lock_, and each call works on a
 * copy taken under that lock, so handlers run with no lock held. Trace flags live in a settings
 * table guarded by traces_lock_. set_traces merges or replaces that table and recomputes the
 * cached "All" and "All_specified_app" flags that need_logging falls back on. It then raises
 * traces_was_changed.
 */
using System;
using System.Collections.Generic;

namespace torrirex.logging
{
    public class logger : ILogger, IDisposable
    {
        /// <summary>
        /// The trace table starts empty, so until set_traces runs both cached flags are false and
        /// only Fatal or internal messages pass.
        /// </summary>
        public logger()
        {
            _handlers = new List<IHandler>();
            traces = new config_file.config_settings();
        }

        #region ILogger implementation

        /// <summary>
        /// Filtering happens once per message before dispatch, so a handler never sees a message
        /// whose subsystem is switched off.
        /// </summary>
        public void log(LoggingLevel logging_level, string subsystem, string message)
        {
            if (need_logging(logging_level, subsystem))
            {
                var handlers = this.handlers_snapshot();
                foreach(var handler in handlers)
                {
                    handler.log(logging_level, subsystem, message);    
                }
            }
        }

        /// <summary>
        /// Indentation changes are not filtered by trace flags; every handler in the snapshot
        /// receives them.
        /// </summary>
        public void indent(int indent)
        {
            var handlers = this.handlers_snapshot();
            foreach(var handler in handlers)
            {
                handler.indent(indent);
            }
        }

        #endregion

        /// <summary>
        /// The copy is taken under the lock and the handlers are then called outside it. A handler
        /// that adds or removes handlers while a message is being dispatched changes the live list,
        /// not the array being iterated.
        /// </summary>
        IHandler[]  handlers_snapshot()
        {
            var handles = new List<IHandler>();
            lock (handlers_lock_)
            {
                foreach (var handle in _handlers)
                {
                    handles.Add(handle);
                }
            }
            return handles.ToArray();
        }

        public void add_handler(IHandler handler)
        {
            lock (handlers_lock_)
            {
                _handlers.Add(handler);
            }
        }

        public void remove_handler(IHandler handler)
        {
            lock (handlers_lock_)
            {
                _handlers.Remove(handler);
            }
        }
        
        /// <summary>
        /// Exposes the live list itself rather than a snapshot, so reading it does not take
        /// handlers_lock_.
        /// </summary>
        public List<IHandler> handlers
        {
            get { return _handlers; }
        }

        public void set_traces(config_file.config_settings_interface dictionary)
        {
            set_traces(dictionary, true);
        }

        /// <summary>
        /// The heading is logged before the lock is taken, and the lines for each flag are logged
        /// while it is held.
        /// </summary>
        public void dump_traces()
        {
            log(LoggingLevel.Info, internal_subsystem, "installed trace flags:");
            lock (traces_lock_)
            {
                do_dump_traces(traces);
                    
            }
        }

        /// <summary>
        /// Keys are sorted so that each dump lists the flags alphabetically, whatever order the
        /// dictionary holds them in.
        /// </summary>
        public void do_dump_traces(config_file.config_settings_interface dictionary)
        {
            List<string> keys = new List<string>(dictionary.keys);
            keys.Sort();
            foreach (string subsystem in keys)
            {
                log(LoggingLevel.Info, internal_subsystem, 
                    string.Format("   {0} = {1} ", subsystem, dictionary[subsystem]));                
            }
        }

        /// <summary>
        /// The incoming dictionary is dumped before any change is made, so the log shows what was
        /// requested even when values are skipped below.
        /// </summary>
        public void set_traces(config_file.config_settings_interface dictionary, bool clean_old_traces)
        {
            log(LoggingLevel.Info, internal_subsystem, "set trace flags: ");

            do_dump_traces(dictionary);
            
            lock (traces_lock_)
            {
                // With clean_old_traces false the new entries are merged over the existing ones,
                // and flags not named in the dictionary keep their values.
                if (clean_old_traces)
                {
                    traces.Clear();
                }
                foreach (string subsystem in dictionary.keys)
                {
                    // Null or empty values are skipped, so they never overwrite or erase a flag
                    // already in the table.
                    if(!string.IsNullOrEmpty(dictionary[subsystem]))
                        traces[subsystem] = dictionary[subsystem];
                }
                // Both cached flags are recomputed from the merged table, not from the argument,
                // so a merge that does not mention "All" keeps the earlier value.
                all_flag_ = config_file.bool_.parse(traces["All"], false);
                default_app_specific_flag_ =
                    config_file.bool_.parse(traces["All_specified_app"], false);

            }

            // The event fires after traces_lock_ is released, so subscribers may call get_traces
            // or need_logging without waiting on this call.
            if(traces_was_changed != null)
                traces_was_changed(this, new EventArgs());
        }

        /// <summary>
        /// Returns a clone, so callers can change their copy without affecting the live flags.
        /// </summary>
        config_file.config_settings_interface ILogger.get_traces()
        {
            lock (traces_lock_)
            {
                return (config_file.config_settings) traces.Clone();
            }
        }

        /// <summary>
        /// Decision order is Fatal, then the internal subsystem, then an explicit flag for the
        /// subsystem, then the defaults. For example, with flags {All=true, net=false},
        /// need_logging(Info, "net") is false and need_logging(Info, "db") is true. If
        /// All_specified_app were also true, "db" would be decided by default_trace_flag_value
        /// instead.
        /// </summary>
        public bool need_logging(LoggingLevel log_level, string subsystem)
        {
            if (log_level == LoggingLevel.Fatal)
                return true;

            if (subsystem == internal_subsystem)
                return true;

            string flag = null;
            lock (traces_lock_)
            {
                flag = traces[subsystem];
            }
            if (flag == null)
            {
                if (!default_app_specific_flag_)
                    return all_flag_;
                else
                    return default_trace_flag_value(subsystem);
            }
            else
                return config_file.bool_.parse(flag, false);
        }

        /// <summary>
        /// Consults only the subsystem's own entry and ignores Fatal, the internal subsystem, "All"
        /// and the overridable default.
        /// </summary>
        public bool need_logging_exact(string subsystem)
        {
            string flag = null;
            lock (traces_lock_)
            {
                flag = traces[subsystem];
            }
            return config_file.bool_.parse(flag, false);
        }

        /// <summary>
        /// Used only for overriding, returns all_trace_flag always 
        /// </summary>
        /// <param name="trace_flag"></param>
        /// <returns></returns>
        public virtual bool default_trace_flag_value(string trace_flag)
        {
            return all_flag_;
        }

        /// <summary>
        /// Gives subclasses that override default_trace_flag_value access to the cached "All"
        /// value.
        /// </summary>
        protected bool all_trace_flag
        {
            get { return all_flag_; }
        }

        public bool test_need_logging(LoggingLevel log_level, string subsystem)
        {
            return need_logging(log_level, subsystem);
        }

        /// <summary>
        /// Disposes each handler but leaves them in the list.
        /// </summary>
        public void Dispose()
        {
            foreach(var handler in _handlers)
            {
                handler.Dispose();
            }
        }

        public event EventHandler traces_was_changed;

        #region private members

        /// <summary>
        /// Messages from this subsystem bypass flag lookup in need_logging, so the logger's own
        /// reports about trace flags are always emitted.
        /// </summary>
        private const string internal_subsystem = "logger_internal";
        private readonly object handlers_lock_ = new object();
        private readonly object traces_lock_ = new object();
        private readonly List<IHandler> _handlers;

        private readonly config_file.config_settings traces;

        private bool all_flag_;
        private bool default_app_specific_flag_;

        #endregion
    }
}
