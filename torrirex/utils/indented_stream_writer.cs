using System.IO;
using System.Text;

namespace torrirex.utils
{
  public class indented_stream_writer: TextWriter
  {
    public indented_stream_writer(TextWriter w)
    {
      w_ = w;
      indent = true;
    }
    /// <summary>
    /// Only the single-char overload is overridden. TextWriter sends string writes through
    /// Write(char), so every line that is not empty gets the four-space prefix.
    /// </summary>
    public override void Write(char value)
    {
      if( indent && value != '\n' && value != '\r' )
      {
        // The indent is written lazily at the first character of each line, so an empty line
        // gets none and trailing newlines don't leave dangling spaces.
        w_.Write( "    " );
        indent = false;
      }
      if( value == '\n' )
      {
        // A "\r\n" pair still works, since '\r' passes through and '\n' sets the flag.
        w_.Write('\n');
        indent = true;
      }
      else
      {
        w_.Write( value );
      }
    }
    public override Encoding Encoding
    {
      get
      {
        return w_.Encoding;
      }
    }
    
    private TextWriter w_;
    private bool indent;
  }
}
