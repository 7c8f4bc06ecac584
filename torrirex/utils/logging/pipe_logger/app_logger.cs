/*
 * Sends log records from one process to another over a named pipe in message mode.
 * pipe_logger_handler connects as a client and writes each record as one pipe message: XML from
 * pipe_message_serializer, encoded as UTF-16. server_logging_pipe accepts a connection and gathers
 * incoming chunks until a message is complete. It then decodes and parses the message and passes
 * it to its logging_helper. Both sides must use the same pipe name, and the server must be
 * listening before the client's connect timeout ends.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Xml.Linq;
using torrirex.logging;

namespace torrirex.utils.logging.pipe_logger
{
    public class pipe_logger_handler : IHandler
    {
        private readonly NamedPipeClientStream pipe;

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/vstudio/system.io.pipes.namedpipeserverstream.waitforconnection.aspx
        /// http://msdn.microsoft.com/en-us/library/vstudio/dd582032.aspx
        /// </summary>
        public pipe_logger_handler(string pipe_name, int timeout)
        {
            // "." means the local machine; Connect waits up to timeout milliseconds and throws
            // TimeoutException if no server accepts in time.
            pipe = new NamedPipeClientStream(".", pipe_name, PipeDirection.InOut, PipeOptions.Asynchronous);
            pipe.Connect(timeout);
            // ReadMode can only be set once the pipe is connected, so this comes after Connect.
            pipe.ReadMode = PipeTransmissionMode.Message;
            
            indent_size = 6;
        }
        
        public void log(LoggingLevel loggingLevel, string subsystem, string message)
        {

            // The message is indented by the running indent level before it is serialized.
            string message_ = this.indent_message(message, indent_);
            var pipe_message = new pipe_message_serializer.logging_message(loggingLevel, subsystem, message_);

            var data = Encoding.Unicode.GetBytes(pipe_message_serializer.message2string(pipe_message));
            // In message mode each Write is one message, which is how the server knows where one
            // record ends and the next begins.
            pipe.Write(data, 0, data.Length);
        }

        private int indent_;

        public void indent(int indent)
        {
            // Adds to the running level and clamps at zero: indent(2) then indent(-5) leaves 0,
            // not -3.
            indent_ += indent;
            if (indent_ < 0) indent_ = 0;
        }

        public int indent_size { get; set; }

        public logging_handler_formatter_interface formatter { get; set; }
        
        
        public void Dispose()
        {
            // Errors on close are swallowed so disposing a broken pipe doesn't throw.
            try
            {
                pipe.Close();
                pipe.Dispose();
            }
            catch
            {
            }
        }
    }


    public class server_logging_pipe : IDisposable
    {
        private readonly logging_helper _logger;
        private NamedPipeServerStream _server_pipe;

        public server_logging_pipe(logging_helper logger, string pipe_name)
        {
            _logger = logger;
            // Message transmission mode lets the reader use IsMessageComplete; 100 is the largest
            // number of server instances allowed for this pipe name.
            _server_pipe = new NamedPipeServerStream(pipe_name,
                                                     PipeDirection.InOut,
                                                     100,
                                                     PipeTransmissionMode.Message,
                                                     PipeOptions.Asynchronous);
            // Only one wait for a connection is started, so each instance serves the first client
            // that connects.
            _server_pipe.BeginWaitForConnection(x =>
                {
                    var ms = new MemoryStream();
                    var buff = new byte[1024];
                    try
                    {
                        // If the wait ends in an error, for example because the pipe was disposed
                        // first, the callback returns and no reading starts.
                        _server_pipe.EndWaitForConnection(x);
                    }
                    catch
                    {
                        return;
                    }
                    Action read = null;
                    (read = delegate
                                {
                                    try
                                    {
                                        if (_server_pipe.IsConnected)
                                        {
                                            _server_pipe.BeginRead(buff, 0, buff.Length, y =>
                                                                                             {
                                                                                                 try
                                                                                                 {
                                                                                                     int i = _server_pipe.EndRead(y);
                                                                                                     // A message larger than the 1024-byte buffer arrives
                                                                                                     // over several reads that build up in ms. For
                                                                                                     // example, a 3000-byte message comes as 1024, 1024
                                                                                                     // and 952 bytes, and IsMessageComplete is true only
                                                                                                     // after the third.
                                                                                                     ms.Write(buff, 0, i);

                                                                                                     if (_server_pipe.IsConnected && _server_pipe.IsMessageComplete)
                                                                                                     {
                                                                                                         ms.Seek(0, SeekOrigin.Begin);
                                                                                                         // Disposing the StreamReader also disposes ms, which
                                                                                                         // is why a new MemoryStream is made below for the
                                                                                                         // next message.
                                                                                                         using (var reader = new StreamReader(ms, Encoding.Unicode))
                                                                                                         {
                                                                                                             string message = reader.ReadToEnd();
                                                                                                             if (!message.IsNullOrEmpty())
                                                                                                             {
                                                                                                                 var log_message =
                                                                                                                     pipe_message_serializer.string2message(message);

                                                                                                                 _logger.log(log_message.level, log_message.subsystem,
                                                                                                                             log_message.message);
                                                                                                             }
                                                                                                             ms = new MemoryStream();
                                                                                                         }
                                                                                                     }
                                                                                                 }
                                                                                                 catch
                                                                                                 {
                                                                                                     // A malformed message is dropped and its buffer with it; when the pipe is closed or
                                                                                                     // disposed, read() below ends the chain.
                                                                                                     ms = new MemoryStream();
                                                                                                 }
                                                                                                 // Runs after both success and failure, so one bad
                                                                                                 // message doesn't stop the loop.
                                                                                                 read();
                                                                                             }, null);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                })();

                }, null);
        }

        public void Dispose()
        {
            _server_pipe.Dispose();
        }
    }
    /// <summary>
    /// Converts a log record to XML text and back; the level is written through the enum's
    /// ToString.
    /// </summary>
    public class pipe_message_serializer
    {
        public class logging_message
        {
            public LoggingLevel level { get; set; }
            public string subsystem { get; set; }
            public string message { get; set; }

            public logging_message(LoggingLevel level, string subsystem, string message)
            {
                this.level = level;
                this.subsystem = subsystem;
                this.message = message;
            }
        }

        public static string message2string(logging_message message)
        {
            var doc = new XDocument(new XDeclaration("1.0", "UTF-8", ""),
                new XElement("message",
                             new XAttribute("level", message.level),
                             new XAttribute("subsystem", message.subsystem),
                             new XElement("text", message.message)));
            // XDocument.ToString leaves out the XML declaration, so the text holds only the
            // message element.
            return doc.ToString();
        }
        public static logging_message string2message(string message)
        {
            // A missing message element, attribute or text element throws NullReferenceException
            // here; on the server that is caught and the message is dropped.
            var doc = XDocument.Parse(message);

            var xmessage = doc.Element("message");
            return new logging_message(
                values_helper.parse_enum(xmessage.Attribute("level").Value, LoggingLevel.Info),
                xmessage.Attribute("subsystem").Value,
                xmessage.Element("text").Value
                );
        }
    }
}
