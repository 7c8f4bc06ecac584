/*
 * Visits a directory tree depth-first, passing each directory with its immediate subdirectories
 * and files to the visitor before descending into those subdirectories.
 */
using System.IO;

namespace torrirex.utils
{
    public class walk_directories
    {
        public delegate void directory_visitor(string root, string[] directories, string[] files);

        public static void walk(string root, directory_visitor visitor)
        {
            string[] directories = Directory.GetDirectories(root);
            string[] files = Directory.GetFiles(root);
            visitor(root, directories, files);
            foreach (string dir in directories)
            {
                walk(dir, visitor);
            }
        }
    }
}
