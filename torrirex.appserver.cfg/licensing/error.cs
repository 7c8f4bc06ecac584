/*
 * Defines a serializable exception hierarchy. The base type builds its message with string.Format,
 * and two subclasses pass their arguments straight through to it, so callers can catch format and
 * encoding failures separately or together.
 */
using System;

namespace torrirex.appserver.cfg.licensing
{
    [Serializable]
    public class error : Exception
    {
        /// <summary>
        /// Uses the text as given, so braces in msg need no escaping.
        /// </summary>
        public error(string msg) : base(msg)
        {
        }
        /// <summary>
        /// string.Format throws FormatException if format references an index beyond args.
        /// </summary>
        public error(string format, params object[] args) : base(string.Format(format, args))
        {
        }
        public error(Exception inner, string format, params object[] args) : base(string.Format(format, args), inner)
        {
        }
        protected error(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [System.Serializable]
    public class format_error : error
    {
        /// <summary>
        /// With no args, format still goes through string.Format, so literal braces must be
        /// doubled.
        /// </summary>
        public format_error(string format, params object[] args) : base(format, args)
        {
        }
        public format_error(Exception inner, string format, params object[] args) : base(inner, format, args)
        {
        }
        /// <summary>
        /// Chains to the base serialization constructor, so deserialized instances keep their
        /// message and inner exception.
        /// </summary>
        protected format_error(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class encoding_error : error
    {
        public encoding_error(string format, params object[] args) : base(format, args)
        {
        }
        public encoding_error(Exception inner, string format, params object[] args) : base(inner, format, args)
        {
        }
        protected encoding_error(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
