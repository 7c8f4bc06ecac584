/*
 * Tests two things: whether an HTTP URL can be registered with HttpListener, and whether a request
 * sent to an access URL reaches a listener on a registration URL. Each test runs in a child
 * process started from this same executable. The *_out_of_process methods quote the arguments,
 * start the child with a test verb and turn its exit code into an exception_info, which is null on
 * success. Main is the child's entry point. It runs the named test; on failure it prints the
 * exception chain as JSON with exit code 1, or as plain text with exit code 2 if serialising
 * fails.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Threading;

using torrirex.json;

namespace torrirex.install.helper.bll
{
  public class url_tester
  {
    /// <summary>
    /// Holds a copy of an exception and its inner chain in public fields, so that a failure can
    /// cross the process boundary as JSON.
    /// </summary>
    public class exception_info
    {
      public string type;
      public string message;
      public string details;
      public string code;
      public exception_info inner;
      public static exception_info create(Exception e) { return new exception_info(e); }
      public exception_info()
      {
      }
      internal exception_info(Exception e) 
      {
        type = e.GetType().FullName;
        message = e.Message;
        details = e.ToString();
        // For a WebException this holds the status name, for example "ConnectFailure"; for any
        // other exception it is empty.
        code = e is WebException ? ((WebException)e).Status.ToString() : "";
        inner = null == e.InnerException ? null : new exception_info(e.InnerException);
      }
    }

    public static int Main(string[] argv)
    {
      try
      {
        // A missing argument throws IndexOutOfRangeException and an unknown verb throws
        // NotSupportedException, and both are reported through the same JSON path as a failed
        // test.
        switch (argv[0])
        {
          case "test_access":
            test_access_impl(argv[1], argv[2]);
            break;
          case "test_registration":
            test_registration_impl(argv[1]);
            break;

          default:
            throw new NotSupportedException();
        }

        return run_result.ok;
      }
      catch (Exception e)
      {
        // If serialising the failure throws, the plain-text fallback still leaves the parent with
        // a readable message.
        try
        {
          Console.WriteLine(serialize(exception_info.create(e)));
          return run_result.json_error;
        }
        catch (Exception e1) { Console.WriteLine(e1.ToString()); return run_result.text_error; }
      }
    }

    private static exception_info run_out_of_process(string arguments)
    {
      // Starts the file this class was loaded from, so the child enters Main with the verb and
      // arguments.
      ProcessStartInfo psi = new ProcessStartInfo(typeof(url_tester).Assembly.Location);
      psi.Arguments = arguments;
      psi.WindowStyle = ProcessWindowStyle.Hidden;
      psi.RedirectStandardOutput = true;
      psi.RedirectStandardError = true;
      psi.RedirectStandardInput = false;
      psi.UseShellExecute = false;
      psi.CreateNoWindow = true;
      using (Process pr = Process.Start(psi))
      {
        // Standard output is read to its end before waiting, so the child can't stall on a full
        // pipe while the parent waits for it to exit.
        string output = pr.StandardOutput.ReadToEnd();
        pr.WaitForExit();
        switch (pr.ExitCode)
        {
          case run_result.ok:
            return null;
          case run_result.json_error:
            return deserialize(output);
          case run_result.text_error:
            return new exception_info(new Exception("Internal error", new Exception(output)));
          default:
            return new exception_info(new Exception(string.Format("Exit code {0}", pr.ExitCode), new Exception(output)));
        }
      }
    }

    /// <summary>
    /// Quotes an argument so Windows command-line parsing gives it back unchanged. A run of n
    /// backslashes becomes 2n+1 before a quote and 2n before the closing quote, and null becomes
    /// "". For example, a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
    /// </summary>
    private static string quote_argument(string value)
    {
      value = value ?? string.Empty;
      StringBuilder quoted = new StringBuilder("\"");
      int backslashes = 0;
      foreach (char c in value)
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }
        quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
        backslashes = 0;
        quoted.Append(c);
      }
      quoted.Append('\\', backslashes * 2);
      quoted.Append('"');
      return quoted.ToString();
    }

    public static exception_info test_access_out_of_process(string registration_url, string access_url)
    {
      return run_out_of_process(string.Format("test_access {0} {1}", quote_argument(registration_url), quote_argument(access_url)));
    }
    public static exception_info test_registration_out_of_process(string registration_url)
    {
      return run_out_of_process(string.Format("test_registration {0}", quote_argument(registration_url)));
    }
    public static void test_access_impl(string registration_url, string access_url)
    {
      string prefix = create_prefix(registration_url);


      using (HttpListener listener = new HttpListener())
      {
        listener.Prefixes.Add(prefix);
        listener.Start();
        string received_body = string.Empty;
        Exception thread_exception = null;
        // One request is accepted on a separate thread while this thread sends the test request;
        // any error is stored and rethrown after the join.
        Thread thread = new Thread(() =>
          {
            try
            {
              HttpListenerContext context = listener.GetContext();

              using (StreamReader inputStream = new StreamReader(context.Request.InputStream))
              {
                // The buffer is sized from the declared content length, which is 4 for the UTF-8
                // "ping".
                char[] buffer = new char[context.Request.ContentLength64];
                inputStream.Read(buffer, 0, buffer.Length);
                received_body = new string(buffer);
              }
            }
            catch (Exception e)
            {
              thread_exception = e;
            }
          });

        thread.Start();

        string request_body = "ping";
        HttpWebRequest request = send_request(access_url, request_body);

        // Join returns false once thread_waiting_timeout (5000 ms) passes without the listener
        // thread finishing.
        bool joined = thread.Join(thread_waiting_timeout);
        // No response ever comes, so the request is aborted to give its connection back; a
        // process has only two to a host.
        request.Abort();
        if (!joined)
        {
          // The thread may still be blocked in GetContext, so it is aborted before the timeout is
          // reported; the using block then disposes the listener.
          thread.Abort();
          throw new TimeoutException();
        }

        if (thread_exception != null)
          throw thread_exception;

        // An exact match of the body shows that the request really reached this listener and was
        // not answered by something else at that URL.
        if (received_body != request_body)
          throw new ApplicationException("Response does not match the test request.");
      }
    }

    private static HttpWebRequest send_request(string access_url, string body)
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(access_url);

      request.Method = "POST";
      request.ContentType = "text/html; charset=utf-8";
      byte[] bytes = Encoding.UTF8.GetBytes(body);
      // The length is set before GetRequestStream, and bytes.Length counts UTF-8 bytes, not
      // characters.
      request.ContentLength = bytes.Length;

      using (Stream requestStream = request.GetRequestStream())
      {
        requestStream.Write(bytes, 0, bytes.Length);
        requestStream.Close();
      }
      // The response is never read; the caller aborts the request.
      return request;
    }

    public const int thread_waiting_timeout = 5 * 1000; // 5 s

    /// <summary>
    /// These exit codes link Main in the child with run_out_of_process in the parent, so a change
    /// must be made on both sides.
    /// </summary>
    private static class run_result
    {
      public const int ok = 0;
      public const int json_error = 1;
      public const int text_error = 2;
    }

    private static string create_prefix(string url)
    {
      return url.EndsWith("/") ? url : url + "/";
    }

    /// <summary>
    /// The test passes when Start accepts the prefix and fails with whatever Start throws;
    /// disposing the listener releases the prefix right away.
    /// </summary>
    public static void test_registration_impl(string url)
    {
      string prefix = create_prefix(url);

      using (HttpListener listener = new HttpListener())
      {
        listener.Prefixes.Add(prefix);
        listener.Start();
      }
    }

    /// <summary>
    /// The child and parent pass exception_info to each other as JSON through the serializer from
    /// torrirex.json.
    /// </summary>
    public static exception_info deserialize(string str)
    {
      return new serializer().deserialize<exception_info>(str);
    }

    public static string serialize(exception_info obj)
    {
      return new serializer().serialize(obj);
    }

  }
}
