/*
 * Serializable records for desktop client applications: a status enum, an info record with
 * platform, version, title, download address and size, a file record that adds a path, a
 * distribution name and a disposable flag, and query parameters.
 */
using System;

namespace torrirex.appserver.defs
{
    [Serializable]
    public enum desktop_client_status_enum
    {
        available = 0,
        downloadable = 1,
        downloading = 2,
        not_available = 3
    }

    [Serializable]
    public class desktop_client_info
    {
        /// <summary>
        /// When left unset, status is available, because that member has the value 0.
        /// </summary>
        public desktop_client_status_enum status;
        public string platform = "";
        public string version = "";
        public string title = "";
        public string download_address = "";
        public string size = "";
    }

    [Serializable]
    public class desktop_client_file
    {
        public bool disposable;
        public desktop_client_info info = new desktop_client_info();
        public string file_path = "";
        public string distribution_name = "";
    }

    [Serializable]
    public class desktop_clients_parameters
    {
        /// <summary>
        /// Database with mentioned invite devices.
        /// </summary>
        public string database = "";

        /// <summary>
        /// ExternalId for auto subscribe.
        /// </summary>
        public string invite_id = "";
    }
}
