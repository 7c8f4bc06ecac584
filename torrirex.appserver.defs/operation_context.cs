/*
 * Gives access to the current operation's user id, user name, administrative flag and session
 * token through a static list of resolvers. init adds a resolver, and current asks each resolver
 * in the order they were added. It returns the first non-null answer, or null when none answers or
 * none is registered.
 */
using System;
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    public abstract class operation_context
    {
        public delegate operation_context resolver();

        public abstract int user_id { get; }

        public abstract string user_name { get; }

        public abstract bool administrative { get; }

        public abstract string session_token { get; }

        public static operation_context current
        {
            get { return resolve(); }
        }

        public static void init(resolver resolver)
        {
            lock (_resolvers)
            {
                // IndexOf compares delegates by equality, so a second delegate to the same method
                // and target is not added.
                if (_resolvers.IndexOf(resolver) < 0)
                    _resolvers.Add(resolver);
            }
        }

        private static operation_context resolve()
        {
            // The lock is held while resolvers run, so a resolver that calls init on another
            // thread waits until the lookup finishes.
            lock (_resolvers)
            {
                foreach (var r in _resolvers)
                {
                    var result = r();
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        private static readonly List<resolver> _resolvers = new List<resolver>();
    }
}
