/*
 * Listens on one HttpListener prefix, takes requests one after another, stores the latest request
 * body and signals an event for each one. open starts the listener and queues an asynchronous
 * BeginGetContext. Each callback reads the body, stores it, sets the event and closes the response
 * empty, then queues the next receive in its finally block. wait_response blocks until a body
 * arrives or the timeout passes. close and Dispose set the event and abort the listener. Dispose
 * tolerates repeated calls, while close throws when the listener is already closed.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using torrirex.utils;

namespace torrirex.appserver.cfg.network {
  internal class http_listener_wrapper : IDisposable {
    private HttpListener _listener;
    private readonly string _prefix;
    /// <summary>
    /// Static, so it is shared by every instance. It is incremented atomically to tag each
    /// BeginGetContext with a state such as request_1 or request_2.
    /// </summary>
    private static int request_handler_id = 0;

    private string _last_received_body;

    public string last_received_body {
      get {
        lock (_last_received_body_lock) {
          return _last_received_body;
        }
      }
      set {
        lock(_last_received_body_lock) {
          _last_received_body = value;
        }
      }
    }
    /// <summary>
    /// Auto-reset, so each Set releases one waiter and then clears the event.
    /// </summary>
    readonly AutoResetEvent _last_received_event;
    readonly object _last_received_body_lock = new object();

    public http_listener_wrapper(string prefix)
      : this(prefix, false) {
    }

    public http_listener_wrapper(string prefix, bool open) {
      // HttpListener prefixes must end in a slash.
      _prefix = uri_utility.ensure_end_slash(prefix);
      // Created signalled, but open resets it, so after open a wait blocks until a request or a
      // close.
      _last_received_event = new AutoResetEvent(true);

      if (open) this.open();
    }

    public void Dispose() {
      close(true);
    }

    public void open() {
      if (_listener != null)
        throw new ApplicationException(string.Format("{0} is already opened.", _prefix));

      _last_received_event.Reset();

      _listener = start_listener();

      // Returns false only when BeginGetContext threw. _listener stays assigned in that case.
      if (!setup_next_request_receiver())
        throw new ApplicationException(string.Format("open {0} failed.", _prefix));
    }

    /// <returns>false if time is gone</returns>
    public bool wait_response(TimeSpan waiting_timeout) {
      // A successful wait clears the event, so the next call waits for a further request.
      return _last_received_event.WaitOne(waiting_timeout, false);
    }

    private HttpListener start_listener() {
      var listener = new HttpListener();
      listener.Prefixes.Add(_prefix);
      listener.Start();

      return listener;
    }

    public void close() {
      close(false);
    }

    private void close(bool disposing) {
      if (_listener == null) {
        if (!disposing)
          throw new Exception(string.Format("listener {0} is already closed.", _prefix));
        
        return;
      }

      try {
        // Setting the event first releases any thread in wait_response, and that thread gets true
        // even though no request came.
        _last_received_event.Set();

        _listener.Abort();
      }
      catch (Exception) {
        // just ignore 
      }
      finally {
        // Running in finally, this nulls _listener even if Abort throws, so a later close sees the
        // listener as closed.
        _listener.Close();
        _listener = null;
      }
    }

    private bool setup_next_request_receiver() {
      try {
        // When the listener is gone or stopped, nothing is queued and the method still reports
        // success.
        if (_listener != null && _listener.IsListening) {
          _listener.BeginGetContext(receive_request, "request_" + Interlocked.Increment(ref request_handler_id));
        }
        return true;
      }
      catch (ObjectDisposedException) {
      }
      catch (HttpListenerException) {
      }
      catch (InvalidOperationException) {
      }
      catch (ThreadAbortException) {
      }
      catch (Exception) {
      }

      return false;
    }

    private void receive_request(IAsyncResult result) {
      if (_listener == null)
        // do nothing because object is disposed
        return;

      try {
        if (_listener == null)
          // do nothing because object is disposed
          return;

        var context = _listener.EndGetContext(result);

        // Checked again because close may run on another thread while EndGetContext is in
        // progress.
        if (_listener == null)
          // do nothing because object is disposed
          return;

        using (var reader = new StreamReader(context.Request.InputStream)) {
          last_received_body = reader.ReadToEnd();
          // Set comes after the body is stored, so a released waiter reads the new value.
          _last_received_event.Set();
        }
        // An empty answer lets the client go.
        context.Response.Close();

      }
      catch (ObjectDisposedException) {
      }
      catch (HttpListenerException) {
      }
      catch (InvalidOperationException) {
      }
      catch (ThreadAbortException) {
      }
      catch (Exception) {
      }
      finally {
        // Re-arms after every callback, including failed ones. Once the listener is closed this
        // does nothing.
        setup_next_request_receiver();
      }
    }
  }
}
