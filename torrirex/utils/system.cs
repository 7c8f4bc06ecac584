/*
 * Runs external processes and copies or deletes files and directory trees. The exec overloads log
 * the command and delegate to process_executor, returning its exit code and throwing
 * TimeoutException when that run timed out. simple_execute starts a Process itself, collects
 * stdout and stderr lines asynchronously, waits up to a timeout and kills the process if it is
 * still running, and check_throw turns such a result into exceptions. The copy and delete helpers
 * walk directory trees recursively, overwriting files on copy and clearing read-only attributes
 * before deleting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using torrirex.logging;

namespace torrirex.utils 
{
    public class system
    {
        #region Logging

        private static logging_helper logger_ = new logging_helper("system", application.logger);

        #endregion

        #region exe processes management

        /// <summary>
        /// Result of simple_execute; the defaults, exited false and exit_code -1, are what a killed
        /// process reports, together with whatever output was collected.
        /// </summary>
        public class execution_result
        {
            public bool exited = false;
            public int exit_code = -1;
            public string stderr = "";
            public string stdout = "";
        }

        /// <summary>
        /// Execute process and wait for its termination.
        /// </summary>
        /// <param name="command">executable file path</param>
        /// <param name="arguments">cmd-line arguments</param>
        /// <returns>return code of the process</returns>
        public static int exec(string command, string arguments)
        {
            return exec(command,arguments, null);
        }

        public static int exec(string command, string arguments, string working_directory)
        {
            // Every exec overload funnels into exec(process_info, out, out); those without a
            // timeout argument pass TimeSpan.Zero.
            return exec(command, arguments, working_directory, TimeSpan.Zero);
        }

        public static int exec(string command, string arguments, string working_directory, TimeSpan timeout)
        {
            return exec(new process_info(command, arguments, working_directory) {TimeOut = timeout});
        }
        
        public static int exec(process_info p_info)
        {
            string std_out, std_error;
            return exec(p_info, out std_out, out std_error);
        }

        public static int exec(string command, string arguments, string working_directory, out string std_output, out string std_error)
        {
            return exec(new process_info(command, arguments, working_directory){TimeOut = TimeSpan.Zero}, out std_output, out std_error);
        }
        
        public static int exec(string command, string arguments, out string std_output, out string std_error)
        {
            return exec(new process_info(command, arguments, null){TimeOut = TimeSpan.Zero}, out std_output, out std_error);
        }
        
        /// <summary>
        /// Both outputs are assigned before the timeout check, and a timed-out run throws instead
        /// of returning its exit code.
        /// </summary>
        public static int exec(process_info p_info, out string std_output, out string std_error)
        {
            logger_.info("exec: ");
            logger_.info("   command: " + p_info.FileName);
            logger_.info("   arguments: " + p_info.Arguments);
            

            process_result res = (new process_executor()).Execute(p_info);
            std_error = res.StandardError;
            std_output = res.StandardOutput;

            logger_.info(string.Format("  exit code: {0}; timed out: {1} ", res.ExitCode, res.TimedOut));
            
            if (res.TimedOut)
            {
                throw new TimeoutException(string.Format("Exception of {0} was trminated due timeout.", p_info.FileName));
            }

            return res.ExitCode;
        }

        public static void copy_directory(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            // Existing files in dst are overwritten, and each subdirectory is recreated under dst
            // with the same name, depth first.
            foreach (string f in Directory.GetFiles(src))
            {
                File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
            }
            foreach (string d in Directory.GetDirectories(src))
            {
                copy_directory(d, Path.Combine(dst, Path.GetFileName(d)));
            }
        }

        public static void copy_directory(string src, string dst, string[] search_patterns)
        {
            // Supplies File.Copy with overwrite as the copy function; the other overload accepts
            // any function taking source, destination and the overwrite flag.
            copy_directory(src, dst, search_patterns, File.Copy);
        }

        public static void copy_directory(string src, string dst, string[] search_patterns, Action<string, string, bool> file_copy_function)
        {
            Directory.CreateDirectory(dst);
            foreach (string f in get_files(src, search_patterns))
            {
                file_copy_function(f, Path.Combine(dst, Path.GetFileName(f)), true);
            }
            // Every subdirectory is walked whatever the patterns, so directories without matching
            // files are still created, empty.
            foreach (string d in Directory.GetDirectories(src))
            {
                copy_directory(d, Path.Combine(dst, Path.GetFileName(d)), search_patterns, file_copy_function);
            }
        }

        /// <summary>
        /// Concatenates Directory.GetFiles for each pattern in pattern order; a file matching two
        /// patterns appears twice and is then copied twice, the second copy overwriting the first.
        /// </summary>
        private static List<string> get_files(string path, IEnumerable<string> patterns)
        {
            List<string> files = new List<string>();
            foreach (string p in patterns)
            {
                files.AddRange(Directory.GetFiles(path,p));
            }
            return files;
        }

        /// <summary>
        /// Its signature fits the callback of walk_directories.walk; only the files argument is
        /// used, and each file loses its read-only flag while its other attributes are kept.
        /// </summary>
        private static void remove_readonly_attribute(string root, string[] directories, string[] files)
        {
            foreach (string f in files)
            {
                // The names from walk_directories already start with the root.
                File.SetAttributes(f, File.GetAttributes(f) & ~FileAttributes.ReadOnly);
            }
        }

        public static void delete_file(string path)
        {
            if (File.Exists(path))
            {
                // File.Delete refuses read-only files, so the flag is cleared first; a missing
                // path is ignored.
                if (masks.is_set(File.GetAttributes(path), FileAttributes.ReadOnly))
                {
                    File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                }
                File.Delete(path);
            }
        }

        public static void delete_directory(string path)
        {
            if (Directory.Exists(path))
            {
                // A recursive Directory.Delete fails on read-only files, so every file under the
                // tree is made writable first.
                walk_directories.walk(path, remove_readonly_attribute);
                Directory.Delete(path, true);
            }
        }

        public static void delete_directory_if_exists(string path)
        {
            // delete_directory and delete_file already check existence, so these wrappers behave
            // the same and do nothing for a missing path.
            if(Directory.Exists(path))
            {
                delete_directory(path);    
            }
        }

        public static void delete_file_if_exists(string path)
        {
            if (File.Exists(path))
            {
                delete_file(path);
            }
            
        }

        public static execution_result simple_execute(
            string exe_path
            , string working_dir
            , IEnumerable<string> cmd_args
            , TimeSpan timeout
            ) 
        {
            // No priority is passed, so the child keeps its default priority class.
            return simple_execute(exe_path, working_dir, cmd_args, timeout, null);
        }
        
        public static execution_result simple_execute(
            string exe_path
            , string working_dir
            , IEnumerable<string> cmd_args
            , TimeSpan timeout
            , ProcessPriorityClass? priority
            )

        {
            logging_helper sub_logger = new logging_helper("system.utils.details", application.logger);
            List<string> stdout_lines = new List<string>();
            List<string> stderr_lines = new List<string>();
            
            // Standard output and error are read through the async line events into two lists;
            // each lambda binds its stream to its own list.
            using (Process p = new Process())
            {
                p.StartInfo.FileName = exe_path;
                p.StartInfo.WorkingDirectory = working_dir;
                p.StartInfo.Arguments = make_args_line(cmd_args);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.OutputDataReceived += (o, e) => on_data_received(o, e, stdout_lines);
                p.ErrorDataReceived += (o, e) => on_data_received(o, e, stderr_lines);
                
                // Start must come before setting PriorityClass and calling the Begin read methods,
                // since both need a running process.
                p.Start();
                try
                {
                    if(priority != null)
                    {
                        p.PriorityClass = (ProcessPriorityClass) priority;
                    }
                    p.BeginErrorReadLine();
                    p.BeginOutputReadLine();

                    sub_logger.info(
                        "started process PID:{0} ({1} {2}, timeout:{3}ms) ..."
                        , p.Id
                        , Path.Combine(working_dir, exe_path)
                        , p.StartInfo.Arguments
                        , timeout.TotalMilliseconds
                    );

                    // A negative timeout means waiting without limit, e.g. -1 ms becomes
                    // int.MaxValue ms. A 1.5 s timeout waits 1500 ms, and TimeSpan.Zero checks
                    // once, so a process still running is killed at once.
                    int ms = (int)timeout.TotalMilliseconds;
                    ms = (ms >= 0) ? ms : int.MaxValue;

                    bool exited = p.WaitForExit(ms);

                    if (exited)
                    {
                        // WaitForExit with a timeout does not wait for the asynchronous readers;
                        // without one it does, so the output is complete.
                        p.WaitForExit();
                        sub_logger.info("process {0} successed.", p.Id);
                        // Lines are joined with a newline and no trailing one, so lines a and b
                        // give a, newline, b.
                        return new execution_result()
                        {
                            exited = true
                            , exit_code = p.ExitCode
                            , stdout = string.Join("\n", stdout_lines.ToArray())
                            , stderr = string.Join("\n", stderr_lines.ToArray())
                        };
                    }

                    // Reached only when the wait ran out: the process is killed and the partial
                    // output returned with exited false.
                    return close_immediately(sub_logger, p, stdout_lines, stderr_lines);
                }
                catch (ThreadAbortException) {
                    // On thread abort the process is killed as well and the abort continues; the
                    // finally block still closes the handle.
                    close_immediately(sub_logger, p, stdout_lines, stderr_lines);
                    throw;
                }
                finally
                {
                    // The id is read before Close, because Id can no longer be read once the
                    // process handle is released.
                    int pid = p.Id;
                    sub_logger.info("close process {0} ...", pid);
                    p.Close();
                    sub_logger.info("process {0} closed successfully.", pid);
                }
            }
        }

        private static execution_result close_immediately(
            logging_helper logger
            , Process proc
            , List<string> stdout_lines
            , List<string> stderr_lines
            )
        {
            logger.info("process {0} timeout (will be killed).", proc.Id);
            // try_kill swallows errors from Kill, so a process that exited in the meantime raises
            // nothing here.
            try_kill(proc);

            return new execution_result()
            {
                stdout = string.Join("\n", stdout_lines.ToArray())
                , stderr = string.Join("\n", stderr_lines.ToArray())
            };
        }

        public static execution_result simple_execute(string exe_path, IEnumerable<string> cmd_args, TimeSpan timeout)
        {
            // The working directory is the executable's folder with surrounding quotes trimmed;
            // for a bare file name it is empty.
            string working_dir = strip_quotes(Path.GetDirectoryName(exe_path));
            return simple_execute(exe_path, working_dir, cmd_args, timeout);
        }

        public static void check_throw(execution_result result, string exe_path, TimeSpan timeout)
        {
            // A run that did not exit in time throws TimeoutException reporting the timeout in
            // seconds.
            if (!result.exited)
            {
                throw new TimeoutException(
                    string.Format("The process {0} has been killed because it was timed out ({1} secs)."
                        , exe_path
                        , timeout.TotalSeconds
                        )
                    );
            }

            // Only a nonzero exit code together with non-empty stderr throws, with stderr as the
            // message; a nonzero code with empty stderr, or stderr output with code 0, passes.
            if (!string.IsNullOrEmpty(result.stderr) && result.exit_code != 0)
            {
                throw new Exception(result.stderr);
            }
        }

        #region private
        private static ProcessStartInfo create_startinfo(
            string exe_path
            , string working_path
            , IEnumerable<string> cmd_args
            )
        {
            // Unlike simple_execute, this redirects stdout only, leaving stderr on the parent's
            // stream, and trims quotes from the working path.
            return new ProcessStartInfo()
                                       {
                                           CreateNoWindow = true,
                                           FileName = exe_path,
                                           WindowStyle = ProcessWindowStyle.Hidden,
                                           Arguments = make_args_line(cmd_args),
                                           WorkingDirectory = strip_quotes(working_path),
                                           UseShellExecute = false,
                                           RedirectStandardInput = false,
                                           RedirectStandardOutput = true,
                                           RedirectStandardError = false
                                       };
        }

        private static void on_data_received(
            object sender
            , DataReceivedEventArgs e
            , ICollection<string> result
            )
        {
            // The async readers signal end of stream with null Data, which is skipped, so the
            // lists hold only real lines.
            if (e != null && e.Data != null)
            {
                result.Add(e.Data);
            }
        }

        /// <summary>
        /// Any exception from Kill is ignored, for example when the process has already exited.
        /// </summary>
        private static void try_kill(Process p)
        {
            try
            {
                p.Kill();
            }
            catch
            {
            }
        }

        private static string make_args_line(IEnumerable<string> cmd_args)
        {
            List<string> args = new List<string>();
            foreach (string arg in cmd_args)
            {
                // An argument containing a space is wrapped in quotes unless already quoted, so -o
                // and my file give -o "my file"; other arguments are passed as written.
                args.Add(arg.Contains(" ") && !quoted(arg)? string.Format("\"{0}\"", arg): arg);
            }

            return string.Join(" ", args.ToArray());
        }

        private static string strip_quotes(string filename)
        {
            if (filename == null)
            {
                return null;
            }
            
            // Trims every leading and trailing double quote, not just one pair; null stays null.
            return filename.Trim('\"');
        }

        private static bool quoted(string a)
        {
            // Surrounding whitespace is ignored, and a lone quote character counts as quoted since
            // it both starts and ends with one.
            string arg = a.Trim();
            return (arg.StartsWith("\"") && arg.EndsWith("\"")); 
        }

        #endregion

        private static Process start(string exe_path, IEnumerable<string> arguments)
        {
            // The working directory is the executable's folder; Process.Start can return null,
            // which becomes an exception naming the file.
            string working_path = Path.GetDirectoryName(exe_path);
            var p = Process.Start(create_startinfo(exe_path, working_path, arguments));
            if (p == null) throw new Exception(string.Format("Cannot start '{0}'.", exe_path));
            return p;
        }

        /// <summary>
        /// Reads stdout line by line until the process exits, then appends the rest with ReadToEnd
        /// and returns the joined text and exit code. Elapsed time is checked only between lines
        /// and never on the first pass, since current starts equal to start; a negative timeout
        /// means no limit. On timeout it returns false with exit_code -1 and empty stdout, dropping
        /// the lines read.
        /// </summary>
        private static bool wait_for_exit(Process p, int timeout_milliseconds, out int exit_code, out string stdout)
        {
            exit_code = -1;
            stdout = "";
            List<string> stdout_list = new List<string>();

            DateTime start = DateTime.Now;
            DateTime current = start;

            do
            {
                
                stdout_list.Add(p.StandardOutput.ReadLine());
                if (timeout_milliseconds >= 0)
                {
                    if ((current - start).TotalMilliseconds > timeout_milliseconds)
                    {
                        return false;
                    }
                }

                current = DateTime.Now;
            } while (!p.HasExited);

            stdout_list.Add(p.StandardOutput.ReadToEnd());
            
            exit_code = p.ExitCode;
            stdout = string.Join("\n", stdout_list.ToArray());
            return true;
        }

        #endregion
    }

}
