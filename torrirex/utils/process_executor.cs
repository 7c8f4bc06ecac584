/*
 * Starts a program without a shell or a window and captures both of its output streams. It returns
 * the exit code, whether the program was killed for running past its timeout, and the captured
 * text, all in process_result.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace torrirex.utils
{
    public class process_info
    {
        public process_info(string file_name, string arguments, string working_directory)
        {
            FileName = file_name;
            Arguments = arguments;
            WorkingDirectory = working_directory;
        }

        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        /// <summary>
        /// Zero means no limit.
        /// </summary>
        public TimeSpan TimeOut { get; set; }
    }

    public class process_result
    {
        public int ExitCode { get; set; }
        public bool TimedOut { get; set; }
        public string StandardOutput { get; set; }
        public string StandardError { get; set; }
    }

    /// <summary>
    /// Runs a program without a window and collects its output; a program that outlives its
    /// timeout is killed.
    /// </summary>
    public class process_executor
    {
        public process_result Execute(process_info info)
        {
            var psi = new ProcessStartInfo(info.FileName, info.Arguments ?? "")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (!string.IsNullOrEmpty(info.WorkingDirectory))
                psi.WorkingDirectory = info.WorkingDirectory;
            using (var process = Process.Start(psi))
            {
                // Both streams are drained in the background before any wait, so a child that
                // fills one pipe cannot block while the parent waits on the other or on its exit.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                var result = new process_result();
                // A zero or negative TimeOut skips the timed wait; otherwise it is truncated to
                // milliseconds, so 1.5 s becomes 1500.
                if (info.TimeOut > TimeSpan.Zero && !process.WaitForExit((int)info.TimeOut.TotalMilliseconds))
                {
                    process.Kill();
                    result.TimedOut = true;
                }
                // Waiting again after Kill makes ExitCode readable and lets the streams close, so
                // the read tasks can finish.
                process.WaitForExit();
                result.ExitCode = process.ExitCode;
                // Result blocks until the stream has reached its end.
                result.StandardOutput = output.Result;
                result.StandardError = error.Result;
                return result;
            }
        }
    }
}
