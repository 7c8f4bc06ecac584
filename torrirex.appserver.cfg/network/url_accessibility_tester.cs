/*
 * Checks that an access URL really reaches this machine. It opens a listener on the registration
 * URL, POSTs the body "ping" to the access URL, and waits up to five seconds for the listener to
 * receive it. It then compares the received body with the one sent. Dispose closes the listener.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace torrirex.appserver.cfg.network {
  class url_accessibility_tester : IDisposable {
    http_listener_wrapper _listener;
    readonly TimeSpan _response_waiting_timeout;

    public url_accessibility_tester(string registration_url) {
      _listener = new http_listener_wrapper(registration_url,true);
      _response_waiting_timeout = TimeSpan.FromSeconds(5);
    }

    public void test(string access_url) {
      string body = "ping";
      HttpWebRequest request = send_request(access_url,body);
      try {
        // A false result means no request reached the listener within five seconds.
        if(!_listener.wait_response(_response_waiting_timeout))
          throw new TimeoutException();
      }
      finally {
        // The response is not read, so the request is aborted to give its connection back; a
        // process has only two to a host.
        request.Abort();
      }
      // If a different body arrived, something other than this test reached the listener, so the
      // URL is treated as not reaching it.
      if(_listener.last_received_body != body) throw new ApplicationException("Response does not match the test request.");
    }

    HttpWebRequest send_request(string access_url, string body) {
      HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(access_url);
      request.Method = "POST";
      request.ContentType = "text/html; charset=utf-8";
      // Keep-alive is off so the connection is not kept around after the test.
      request.KeepAlive = false;
      var data = Encoding.UTF8.GetBytes(body);
      request.ContentLength = data.Length;
      using (Stream s = request.GetRequestStream()) {
        s.Write(data,0,data.Length);
        s.Close();
      }
      return request;
    }

    public void Dispose() {
      // Dispose is safe to call more than once; the listener is released only the first time.
      if(_listener==null) return;

      _listener.Dispose();
      _listener = null;
    }
  }
}
