using System;

namespace torrirex.appserver.defs.golinks
{
    /// <summary>
    /// Urls for Deployment or RM links.
    /// </summary>
    public interface urls
    {
        /// <summary>
        ///     Get a link by link id and some parameters.
        /// </summary>
        /// <param name="id">Link ID in user manager.</param>
        /// <returns>Resulted link.</returns>
        string get(string id, string[] parameters, application_version source);
    }

    /// <summary>
    /// Application version.
    /// </summary>
    [Serializable]
    public class application_version
    {
        /// <summary>
        /// Identifies the calling application, its version and platform for link resolution.
        /// </summary>
        public string app;
        public string version;
        public string platform;
    }
}
