using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;

namespace torrirex.utils
{
    public class simple_context : context_interface
    {
        public static HandleLogin login_proc;
        /// <summary>
        /// Static and mutable, so changing it changes url and app_name for every instance.
        /// </summary>
        public static Uri base_uri = new Uri("test://host");

        private IPrincipal principal_;
        private bool signed_in_from_auth_ticket_;
        private bool getting_started_window_scheduled_;

        private readonly HttpCookieCollection in_cookies_ = new HttpCookieCollection();
        private string path_ = "";
        private readonly Hashtable items_ = new Hashtable();
        private string app_name_ = "/";
        private readonly NameValueCollection query_string_ = new NameValueCollection();
        private readonly HttpCookieCollection out_cookies_ = new HttpCookieCollection();

        public Uri url
        {
            get { return new Uri(base_uri, path_); }
        }

        public string path
        {
            get { return path_; }
        }

        public CultureInfo context_culture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        public string application_path
        {
            // Takes only the last folder of the working directory: a directory ending in \site
            // gives "/site".
            get { return "/" + new DirectoryInfo(Directory.GetCurrentDirectory()).Name; }
        }

        public IHttpHandler handler
        {
            get { return new FakeHttpHandler(); }
        }

        public HttpCookieCollection in_cookies
        {
            get { return in_cookies_; }
        }

        public HttpCookieCollection out_cookies
        {
            get { return out_cookies_; }
        }

        public Encoding content_encoding
        {
            get { return Encoding.UTF8; }
        }

        public string path_with_query
        {
            // Returns the path alone; query_string is not appended.
            get { return path_; }
        }

        public void redirect(string new_location)
        {
            path_ = new_location;
            // path_ is set before the throw, so url and path already show the new location when
            // the exception is caught.
            throw new redirected_exception(new_location);
        }

        public void transfer(string pathAndQuery, bool preserveForm)
        {
            // Unlike redirect, transfer leaves path_ unchanged.
            throw new redirected_exception(pathAndQuery);
        }

        public void response_end()
        {
        }

        public bool client_connected
        {
            get { return true; }
        }

        public string user_host_address
        {
            get { return "127.0.0.1"; }
        }

        public string user_agent
        {
            get { return "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.1.4322)"; }
        }

        public IPrincipal current_principal
        {
            get { return principal_; }
            set { principal_ = value; }
        }

        public bool signed_in_from_auth_ticket
        {
            get { return signed_in_from_auth_ticket_; }
            set { signed_in_from_auth_ticket_ = value; }
        }

        public bool getting_started_window_scheduled
        {
            get { return getting_started_window_scheduled_; }
            set { getting_started_window_scheduled_ = value; }
        }

        public string app_name
        {
            get { return new Uri(base_uri, app_name_).ToString(); }
            set { app_name_ = value; }
        }

        public IDictionary items
        {
            get { return items_; }
        }

        public NameValueCollection query_string
        {
            get { return query_string_; }
        }
    }

    /// <summary>
    /// Handler that does nothing when it processes a request; the handler property returns a new
    /// one on each read.
    /// </summary>
    public class FakeHttpHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
        }

        public bool IsReusable
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Carries the target of redirect or transfer to the caller that catches it.
    /// </summary>
    public class redirected_exception : Exception
    {
        private readonly string location;

        public string Location
        {
            get { return location; }
        }

        public redirected_exception(string location)
        {
            this.location = location;
        }
    }
}
