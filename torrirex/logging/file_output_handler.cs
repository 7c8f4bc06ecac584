/*
 * Writes formatted log lines to a file, appending each line and flushing it at once. The message
 * is formatted outside the lock, using the calling thread's indent depth times indent_size. The
 * writer is opened lazily on the first log call. When max_size is not -1 and the file would grow
 * past it, the file is moved to an archive name in the same directory, replacing any older
 * archive, and a new writer is opened. Any exception thrown while writing is discarded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace torrirex.logging
{
    public class file_output_handler : IHandler, IDisposable
    {
        public file_output_handler(string filename, bool show_only_message)
            : this(filename, -1, show_only_message) {}

        public file_output_handler(string filename, long max_size, bool show_only_message) {
            this.filename = filename;
            this.max_size = max_size;
            formatter = new file_output_formatter(show_only_message);
        }

        public file_output_handler(string filename, long max_size, int indent_size, bool show_only_message)
            :this(filename, max_size, show_only_message)
        {
            this.indent_size = indent_size;
        }

        void IHandler.indent(int indent) {
            // The depth is kept separately for each thread. A total below zero is clamped, so
            // depth 1 followed by indent(-3) gives 0, not -2.
            indent_.Value += indent;
            if(0 > indent_.Value) {
                indent_.Value = 0;
            }
        }

        void IHandler.log(LoggingLevel loggingLevel, 
                          string subsystem, 
                          string message) 
        {
            String msg = formatter.format_message(loggingLevel, subsystem, message, indent_.Value*indent_size); 
            
            lock(this) { 
                try {

                    if(null == writer) {
                        init_writer();
                    }

                    // Archiving happens before the write. For example, with max_size 1000, a
                    // 980-byte file and a 30-character message, 1010 exceeds 1000, so the file is
                    // archived first. The message is counted in characters, not encoded bytes.
                    if(-1 < max_size && max_size < file_output_handler_details.details.determine_file_size(filename) + msg.Length) {
                        archive_file();
                    }
                    writer.BaseStream.Seek(0, SeekOrigin.End);
                    writer.WriteLine(msg);
                    writer.Flush();
                }catch{
                }
            }            
        }

        int IHandler.indent_size {
            get {
                return indent_size;
            }
            set {
                Interlocked.Exchange(ref indent_size, value);
            }
        }

        public logging_handler_formatter_interface formatter { get; set; }

        protected void archive_file() {
            // The open handle must be released before the file can be moved.
            close();
            FileInfo current_path = new FileInfo(filename);
            string arch_path = Path.Combine(current_path.DirectoryName, file_output_handler_details.details.get_archive_filename(filename));
            if(File.Exists(arch_path)) {
                File.Delete(arch_path);
            }
            current_path.MoveTo(arch_path);
            init_writer();
        }

        private void init_writer() {
            string dir_path = Path.GetDirectoryName(filename);
            if(!string.IsNullOrEmpty(dir_path) && !Directory.Exists(dir_path)) {
                Directory.CreateDirectory(dir_path);
            }
            // FileShare.ReadWrite lets other readers and writers open the log while this handle
            // holds it.
            Stream output_stream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            writer = new StreamWriter(output_stream);
        }

        protected void close() {
            if(null != writer) {
                writer.Close();
            }
        }

        /// <summary>
        /// Each handler keeps its own nesting depth, one for each thread.
        /// </summary>
        protected readonly ThreadLocal<int> indent_ = new ThreadLocal<int>();
        protected long max_size;
        protected string filename;
        protected int indent_size = 6;
        private StreamWriter writer;

        public string path {
            get {
                return filename;
            }
        }


        #region IDisposable Members

        void IDisposable.Dispose() {
            close();
        }

        #endregion
    }
}
