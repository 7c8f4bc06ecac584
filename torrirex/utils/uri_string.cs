/*
 * Holds a URL as text and edits its query by parsing it into a name-value collection, changing
 * that, and building a new uri_string from the path plus the re-encoded query; the edit methods
 * return a new instance.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

namespace torrirex.utils
{
    [Serializable]
    public class uri_string
    {
        public string value;
        public static uri_string current()
        {
            // Works only while an ASP.NET request is handled, since it reads HttpContext.Current.
            return new uri_string(HttpContext.Current.Request.RawUrl);
        }
        public uri_string()
        {
            value = "";
        }
        public uri_string(string uri)
        {
            value = uri??"";
        }
        public uri_string(string uri, NameValueCollection parameters)
        {
            // With no keys, no "?" is added. The collections this class passes here come from
            // HttpUtility.ParseQueryString, whose ToString gives an encoded query; apostrophes are
            // then written as %27.
            string query = parameters.AllKeys.Any() ? "?" + parameters.ToString().Replace("'", "%27") : "";
            value = uri + query;
        }
        public static uri_string empty { get { return new uri_string(); } }

        public NameValueCollection get_parameters()
        {
            return HttpUtility.ParseQueryString(get_query());
        }

        public string get_query()
        {
            if (!value.Contains('?'))
            {
                return "";
            }
            // The query is the text after the first '?'.
            return value.Substring(value.IndexOf('?') + 1);
        }

        public uri_string get_path()
        {
            // Everything before the first '?', so "/list?x=1" gives "/list".
            return new uri_string(value.Split('?').First());
        }

        public bool has_parameter(string name)
        {
            // Names are matched exactly, case included.
            return get_parameters().AllKeys.Contains(name);
        }

        public uri_string add_parameter(string param_name, Object param_value)
        {
            NameValueCollection parameters = get_parameters();
            // Sets rather than appends: on "/list?sort=asc&page=1", add_parameter("page", 2) gives
            // "/list?sort=asc&page=2".
            parameters[param_name] = (param_value != null) ? param_value.ToString() : null;
            return new uri_string(get_path().ToString(), parameters); ;
        }

        public uri_string add_parameters(NameValueCollection new_parameters)
        {
            NameValueCollection parameters = get_parameters();
            foreach (string k in new_parameters.AllKeys)
            {
                parameters[k] = new_parameters[k];
            }
            return new uri_string(get_path().ToString(), parameters); ;
        }

        public uri_string remove_parameter(string param_name)
        {
            NameValueCollection parameters = get_parameters();
            parameters.Remove(param_name);
            return new uri_string(get_path().ToString(), parameters); ;
        }

        public bool is_empty()
        {
            return value.IsNullOrEmpty();
        }

        public override string ToString()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            if (obj is uri_string)
            {
                // Compares the whole text exactly, case included, in line with GetHashCode below.
                return value.Equals(((uri_string)obj).value);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
