/*
 * Loads embedded manifest resources from an assembly as bytes or text. Names are either full
 * manifest names or relative names prefixed with the assembly's simple name, and overloads without
 * an assembly use the calling assembly. load_string_from also takes a "name, assembly" form, and
 * load_string_debug_only reads the matching file from the source tree instead of the embedded
 * copy.
 */
using System.IO;
using System.Reflection;

namespace torrirex.utils
{
  /// <summary>
  /// Utility class for load embedded resources by assemblies.
  /// </summary>
  public class resource_reader
  {
    /// <summary>
    /// Load embedded resource by full name.
    /// </summary>
    /// <param name="assembly">
    /// Assembly which is loaded.
    /// </param>
    /// <param name="full_resource_name">
    /// Full resource name.
    /// </param>
    /// <returns>
    /// resource content as bytes array.
    /// </returns>
    protected static byte[] load_bytes_(Assembly assembly, string full_resource_name)
    {
      // A name not found in the assembly yields a null stream, and the method then returns null
      // instead of a buffer.
      Stream data_stream = assembly.GetManifestResourceStream(full_resource_name);
      if (data_stream == null) return null;
      // The buffer is sized to the stream's full length and filled with a single Read call.
      byte[] result = new byte[data_stream.Length];
      data_stream.Read(result, 0, result.Length);
      data_stream.Dispose();
      return result;
    }

    public static byte[] load_bytes_fullname(Assembly assembly, string resource_name)
    {
      return load_bytes_(assembly, resource_name);
    }

    public static byte[] load_bytes(Assembly assembly, string resource_name)
    {
      // Prefixes the assembly's simple name, e.g. "utils.x.xml" in assembly "torrirex" becomes
      // "torrirex.utils.x.xml".
      return load_bytes_(assembly, assembly.GetName().Name + "." + resource_name);
    }

    /// <summary>
    /// GetCallingAssembly here resolves to the assembly of the code calling this overload, so
    /// resource names are looked up there and not in this utility's assembly.
    /// </summary>
    public static byte[] load_bytes_fullname(string resource_name)
    {
      return load_bytes_fullname(Assembly.GetCallingAssembly(), resource_name);
    }

    protected static string load_string_(Assembly assembly, string full_resource_name)
    {
      Stream data_stream = assembly.GetManifestResourceStream(full_resource_name);
      StreamReader reader = new StreamReader(data_stream);
      string result = reader.ReadToEnd();
      reader.Dispose();

      return result;
    }

    public static string load_string_fullname(Assembly assembly, string resource_name)
    {
      return load_string_(assembly, resource_name);
    }

    public static string load_string(Assembly assembly, string resource_name)
    {
      // The name gets the same simple-name prefix as in load_bytes.
      string full_resource_name = assembly.GetName().Name + "." + resource_name;
      return load_string_(assembly, full_resource_name);
    }

    public static string load_string_fullname(string resource_name)
    {
      return load_string_fullname(Assembly.GetCallingAssembly(), resource_name);
    }
    public static string load_string_debug(Assembly assembly_from, string relative_resource_name, string debug_path)
    {
      return load_string_from(relative_resource_name, assembly_from);
    }
    /// <summary>
    /// Only absolute_resource_name is resolved, through load_string_from with the calling assembly.
    /// </summary>
    public static string load_string_debug(string relative_resource_name, string absolute_resource_name)
    {
      return load_string_from(absolute_resource_name, Assembly.GetCallingAssembly());
    }
    private static string _load_debug(string relative_resource_name)
    {
      // Frame 2 is two calls above this method, and its file name is available only when debug
      // symbols are present; without them the method returns null.
      string trace_file_name = new System.Diagnostics.StackFrame(2, true).GetFileName();
      if (!string.IsNullOrEmpty(trace_file_name))
      {
        string source_file_dir = Path.GetDirectoryName(trace_file_name);
        string debug_resource_name = Path.Combine(source_file_dir, relative_resource_name);
        if (File.Exists(debug_resource_name))
        {
          string result;
          using (StreamReader reader = new StreamReader(debug_resource_name))
          {
            result = reader.ReadToEnd();
          }
          return result;
        }
      }
      return null;
    }

    public static string load_string(string resource_name)
    {
      return load_string_from(resource_name, Assembly.GetCallingAssembly());
    }

    public static string load_string_from(string resource_name, Assembly assembly_from_created)
    {
      // For "a.b.txt, lib" the text before the first comma, trimmed, is loaded as a full name from
      // the assembly "lib", and any further comma parts are ignored; a name without a comma is
      // prefixed with assembly_from_created's name.
      string[] parts = resource_name.Split(',');
      if (parts.Length <= 1)
        return load_string(assembly_from_created, resource_name);
      else
        return load_string_fullname(Assembly.Load(parts[1].Trim()), parts[0].Trim());
    }

    public static string load_string_debug_only(Assembly assembly, string relative_resource_name)
    {
      string source_path = assembly_source_path_mark.find_source_path(assembly);
      // Dots in the name before its extension become backslashes, so "views.page.xml" maps to
      // "views\page.xml" under the source path.
      string relative_file_path = Path.GetFileNameWithoutExtension(relative_resource_name).Replace(".", "\\") + Path.GetExtension(relative_resource_name);
      string full_file_path = Path.Combine(source_path, relative_file_path);
      // When no such file exists on disk, the method returns null.
      if (!File.Exists(full_file_path)) return null;
      string result;
      using (StreamReader reader = new StreamReader(full_file_path))
      {
        result = reader.ReadToEnd();
      }
      return result;
    }
  }
}
