using System;
using System.IO;
using System.Threading;

namespace torrirex.utils
{
    public class process_reader : IDisposable
    {
        Thread thread;
        TextReader stream;
        TextWriter output;
        volatile bool _stopped;

        /// <summary>
        /// Reading starts on its own thread as soon as the object is built.
        /// </summary>
        public process_reader(TextReader stream)
        {
            this.stream = stream;
            output = new StringWriter();

            thread = new Thread(ReadToEnd);
            thread.Priority = ThreadPriority.BelowNormal;
            thread.Start();
        }

        public void WaitForExit()
        {
            // Waits at most 5 seconds, then closes the stream whether or not reading has finished.
            thread.Join(5000);
            stream.Close();
        }

        // The reading thread may still be writing after WaitForExit, so the writer is locked.
        public string Output { get { lock (output) return output.ToString(); } }

        private void ReadToEnd()
        {
            string s;
            // Ends at the end of the stream, or at the first line read after stop().
            while (!_stopped && (s = stream.ReadLine()) != null)
            {
                // StringWriter ends every line with Environment.NewLine, whatever the source used.
                lock (output) output.WriteLine(s);
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // The reading thread is aborted before the stream is closed.
            thread.Abort();
            WaitForExit();
        }

        #endregion

        public void stop()
        {
            _stopped = true;
        }
    }
}
