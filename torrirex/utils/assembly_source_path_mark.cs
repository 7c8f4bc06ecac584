/*
 * Resolves a build-time source directory for an assembly. find_source_path looks up a class named
 * source_path in the given assembly and creates it; that class derives from
 * assembly_source_path_mark, whose constructor reads BuildInfo.BuildPath. BuildPath takes the
 * directory from the debug file name of the stack frame two levels up, and caches the result in a
 * static field.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace torrirex.utils
{
    public class assembly_source_path_mark
    {
        public string path;

        public assembly_source_path_mark(string relative_path_from_mark_to_assemble_source_dir)
        {
            path=BuildInfo.BuildPath;
        }

        /// <summary>
        /// The assembly must define a global type named source_path with a parameterless
        /// constructor, like the one declared below. Otherwise GetType returns null and
        /// CreateInstance throws.
        /// </summary>
        public static string find_source_path(Assembly assembly)
        {
            Type source_path_type = assembly.GetType("source_path");
            assembly_source_path_mark mark =
                (assembly_source_path_mark) Activator.CreateInstance(source_path_type);
            return mark.path;
        }
    }


    public static class BuildInfo
    {
        private static string sBuildPath;

        /// <summary>
        /// After the first successful computation the cached value is returned to every caller,
        /// whichever assembly asks.
        /// </summary>
        public static string BuildPath
        {
            get
            {
                if (!string.IsNullOrEmpty(sBuildPath))
                    return sBuildPath;

                // Frame 0 is this getter and frame 1 is the assembly_source_path_mark constructor,
                // so frame 2 is the derived constructor whose source file gives the path.
                StackFrame frame = new StackFrame(2, true);
                string file_name = frame.GetFileName();
                if (!string.IsNullOrEmpty(file_name))
                {
                    // Only backslashes are treated as separators. A name without one is stored
                    // whole; with no file information the current directory is used.
                    int pos = file_name.LastIndexOf("\\");
                    if (pos == -1)
                        sBuildPath = file_name;
                    else
                        sBuildPath = file_name.Substring(0, pos);
                }
                else
                {
                    sBuildPath = Environment.CurrentDirectory;
                }
                return sBuildPath;
            }
        }
    }
}


public class source_path : torrirex.utils.assembly_source_path_mark
{
    public source_path()
        :base("")
    
    {        
    }
}
