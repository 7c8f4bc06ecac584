using System;
using System.Runtime.Serialization;

namespace torrirex.appserver.defs
{
    /// <summary>
    /// A recorded startup failure; the exception is kept as a dictionary so it serializes through
    /// DataContract.
    /// </summary>
    [Serializable]
    [KnownType(typeof(System.Collections.Generic.Dictionary<string, object>))]
    [DataContract]
    public class startup_problem
    {
        /// <summary>
        /// Dictionary is declared as a known type so the interface-typed member can be
        /// deserialized.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.IDictionary<string, object> exception;

        [DataMember]
        public string details = "";

        [DataMember]
        public string message = "";

        /// <summary>
        /// Nullable so a problem can be recorded without a timestamp.
        /// </summary>
        [DataMember]
        public DateTime? time;
    }

    /// <summary>
    /// Load result of a single plugin for a hosted database.
    /// </summary>
    [Serializable]
    [DataContract]
    public class plugin_info
    {
        /// <summary>
        ///     Path to the plugin
        /// </summary>
        [DataMember]
        public string path = "";

        /// <summary>
        ///     Status of the plugin - OK or ERROR
        /// </summary>
        [DataMember]
        public string status = "";
    }

    /// <summary>
    /// Installation outcome of a solution, with error fields filled when it failed.
    /// </summary>
    [Serializable]
    [DataContract]
    public class solution_info
    {
        /// <summary>
        ///     Title of the solution.
        /// </summary>
        [DataMember]
        public string name = "";

        /// <summary>
        ///     Status of the solution - Installed or Error.
        /// </summary>
        [DataMember]
        public string status = "";

        /// <summary>
        ///     Error operation description.
        /// </summary>
        [DataMember]
        public string error_operation = "";

        /// <summary>
        ///     Error message details.
        /// </summary>
        [DataMember]
        public string error_message_details = "";
    }
}
