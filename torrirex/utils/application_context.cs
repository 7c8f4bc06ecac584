/*
 * Gives the current time and a single shared application context, whose culture is read from the
 * calling thread.
 */
using System;
using System.Globalization;
using System.Threading;

namespace torrirex.utils
{
    public static class current_datetime
    {
        public static DateTime now
        {
            get { return DateTime.Now; }
        }
    }

    /// <summary>
    /// The running application's context: its culture is the current thread's.
    /// </summary>
    public class application_context
    {
        /// <summary>
        /// The one instance, created once and shared by every caller.
        /// </summary>
        private static readonly application_context current_ = new application_context();

        public static application_context current
        {
            get { return current_; }
        }

        public CultureInfo context_culture
        {
            // Read on each call, so the culture is that of the calling thread at that moment.
            get { return Thread.CurrentThread.CurrentCulture; }
        }
    }
}
