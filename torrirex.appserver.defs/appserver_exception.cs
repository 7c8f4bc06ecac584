using System;
using System.Runtime.Serialization;

namespace torrirex.appserver.defs
{
    /// <summary>
    /// Base of the exceptions the application server reports; serializable so it can cross a
    /// remoting boundary.
    /// </summary>
    [Serializable]
    public class appserver_exception : Exception
    {
        public appserver_exception(string message) : base(message) { }
        public appserver_exception(string message, Exception inner) : base(message, inner) { }
        protected appserver_exception(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
