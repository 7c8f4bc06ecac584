// Stand-in for the Windows shell link (the IShellLink COM object with IPersistFile) that writes
// .lnk files. The Windows shell is not here: this writes the target it is given into the file and
// reads it back, nothing more.
using System.IO;

namespace Shell32
{
    public class ShellLink
    {
        public string Path { get; set; }

        public void Save(string file_name)
        {
            File.WriteAllText(file_name, Path);
        }

        public static ShellLink Load(string file_name)
        {
            return new ShellLink { Path = File.ReadAllText(file_name) };
        }
    }
}
