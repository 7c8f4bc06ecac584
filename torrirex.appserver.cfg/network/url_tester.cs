/*
 * Static network probes with optional tracing to a log file. test_registration opens and closes an
 * HTTP listener on a URL. test_access runs a full round trip through url_accessibility_tester.
 * Both report failure as url_tester_exception_info and success as null. check_appserver instead
 * GETs the "~ws/" endpoint under a URL, deserializes the JSON reply and rethrows any error after
 * logging it.
 */
using System;
using System.Net;
using System.IO;

using torrirex.appserver.cfg.network;
using torrirex.utils;

namespace torrirex.appserver.cfg.network {
  public class url_tester {

    /// <summary>
    /// Overloads without a log path pass null, which turns tracing off.
    /// </summary>
    public static url_tester_exception_info test_registration(string url) {
      return test_registration(url,null);
    }

    public static url_tester_exception_info test_registration(string url, string log_path) {
      try {
        log(log_path,string.Format(@"
Started: test_registration
  url: {0}",url));
        // The listener is opened and disposed at once; this only proves the URL can be registered.
        using (http_listener_wrapper test = new http_listener_wrapper(url)) {
          test.open();
        }
        log(log_path,@"
Done");
        return null;
      }
      catch (Exception ex) {
        log(log_path,string.Format(@"
FAILED: {0}",ex));
        return url_tester_exception_info.create(ex);
      }
    }

    public class appserver_info {
      public string hostname { get; set; }
      public string build_version { get; set; }
      public string status { get; set; }
      public string instance_name { get; set; }
      public int tcp_orb_port { get; set; }
    }

    public struct json_response {
      public appserver_info appserver;
    }

    public static appserver_info check_appserver(string url) {
      // The default timeout is 3000 ms, because HttpWebRequest.Timeout is in milliseconds.
      return check_appserver(url,3000);
    }

    public static appserver_info check_appserver(string url, int timeout) {
      return check_appserver(url,timeout,null);
    }

    public static appserver_info check_appserver(string url, int timeout, string log_path) {
      log(log_path,string.Format(@"
Started: check_appserver
  url: {0}
  timeout: {1}",url,timeout));
      // The status endpoint is "~ws/" appended to the given base URL.
      string ws_url = uri_utility.combine(url,"~ws/");
      HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ws_url);
      request.Method = "GET";
      request.ContentType = "application/json; charset=utf-8";
      request.Accept = "application/json; charset=utf-8";
      request.Timeout = timeout;
      request.KeepAlive = false;

      string req_info = string.Format(@"
  {0} {1}",request.Method,ws_url);
      // Request headers are collected only for the trace; the strings are built even when logging
      // is off.
      foreach(string h in request.Headers.Keys) {
        req_info += string.Format(@"
    {0}: {1}",h,request.Headers[h]);
      }
      log(log_path,req_info);

      try
      {
          // GetResponse throws a WebException on error status codes and on timeout. The catch
          // below logs it and rethrows, so callers must handle it.
          using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
          {
              string resp_info = string.Format(@"
  -> {0} '{1}'", (int)response.StatusCode, response.StatusDescription);
              foreach (string h in response.Headers.Keys)
              {
                  resp_info += string.Format(@"
    {0}: {1}", h, response.Headers[h]);
              }
              log(log_path, resp_info);
              using (Stream data = response.GetResponseStream())
              using (StreamReader reader = new StreamReader(data))
              {
                  string response_text = reader.ReadToEnd();
                  log(log_path, "\n    " + response_text);

                  json.serializer serializer = new torrirex.json.serializer();
                  // Create the result object from the returned JSON
                  var json_out = serializer.deserialize<json_response>(response_text);

                  log(log_path, @"
Done");
                  // The JSON is expected to hold an "appserver" object. If it does not, the
                  // returned value can be null.
                  return json_out.appserver;
              }

          }
      }
      catch (Exception ex)
      {
          log(log_path, string.Format(@"
FAILED: {0}", ex));
          throw;
      }
    }

    public static url_tester_exception_info test_access(string registration_url, string access_url) {
      return test_access(registration_url, access_url, null);
    }

    public static url_tester_exception_info test_access(string registration_url, string access_url, string log_path) {
      try {
        log(log_path, string.Format(@"
Started: test_access
  registration_url: {0}
  access_url: {1}", registration_url, access_url));
        using (url_accessibility_tester test = new url_accessibility_tester(registration_url)) {
          test.test(access_url);
        }
        log(log_path, @"
Done");
        return null;
      }
      catch (Exception ex) {
        log(log_path, string.Format(@"
FAILED: {0}", ex));
        return url_tester_exception_info.create(ex);
      }
    }

    /// <summary>
    /// With a null or empty path nothing is written. Write errors are swallowed, so tracing can
    /// never make a probe fail.
    /// </summary>
    private static void log(string log_path, string msg) {
      if(string.IsNullOrEmpty(log_path)) return;

      try {
        file_utilities.write_file_content(log_path,msg + "\n", true);
      }
      catch(Exception) {
      }

    }

  }
}
