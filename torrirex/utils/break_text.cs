/*
 * Prepares text for display by adding break points: HTML soft breaks inside long words, and
 * newlines for preformatted text. The soft-break path splits text into tokens with
 * string_tools.split_by_whitespace and cuts any token longer than max_width into max_width-sized
 * pieces joined by a word-break marker, HTML-encoding them by default. With encoding off,
 * regex-matched tags are copied through untouched and only the text between them is broken, while
 * character entities inside a long word are swapped for a one-character placeholder and restored
 * piece by piece. hardnsoftbreak_for_html also turns line endings into <BR>, and hardbreak_for_pre
 * wraps lines with newlines instead.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Generic;
using torrirex.utils.web;

namespace torrirex.utils
{
    public class break_text
    {
        /// <summary>
        /// Defaults to encoding, so the input is treated as plain text and HTML-escaped.
        /// </summary>
        public static string softbreak_for_html( string text, int max_width )
        {
            return softbreak_for_html( text, max_width, true );
        }

        public static string softbreak_for_html( string text, int max_width, bool encode )
        {
            // Null or empty input gives "&nbsp;" when encoding and "" otherwise.
            if ( string.IsNullOrEmpty( text ) )
            {
                if ( !encode )
                {
                    return "";
                }

                return "&nbsp;";
            }

            if ( encode )
            {
                StringBuilder sb = new StringBuilder();
                details.softbreak_for_html( text, max_width, true, sb );
                var c = sb.ToString();
                // When encoding, empty or whitespace-only output becomes "&nbsp;", so the result
                // is never blank.
                if ( c.Trim() == "" )
                {
                    return "&nbsp;";
                }

                return c;
            }
            else
            {
                // Without encoding the input is taken as markup: tags pass through and only the
                // text between them is broken.
                return details.softbreak_for_html_preserve_markup( text, max_width );
            }
        }
        
        public static string hardnsoftbreak_for_html( string text, int max_width )
        {
            return hardnsoftbreak_for_html( text, max_width, true );
        }

        public static string hardnsoftbreak_for_html( string text, int max_width, bool encode )
        {
            // The CRLF alternative comes first so a Windows line ending becomes one <BR>, not two;
            // the replace runs after breaking, so the inserted <BR> tags are never encoded or cut.
            return Regex.Replace( softbreak_for_html( text, max_width, encode ), @"\r\n|\r|\n", "<BR>" );
        }

        public static string hardbreak_for_pre( string text, int max_width )
        {
            StringBuilder sb = new StringBuilder();
            
            // Null or empty input is returned as is, so null stays null.
            if ( string.IsNullOrEmpty( text ) )
            {
                return text;
            }

            // Counts the characters placed on the current line since the last inserted newline.
            int _length = 0;
            foreach ( string word in string_tools.split_by_whitespace( text ) )
            {
                // For example, with max_width 20 and _length 15, a 4-char token (19) is appended;
                // an 8-char one (23) falls within the 10-column slack and is appended and then
                // ends the line; a 16-char one (31) starts a new line and sets _length to 16.
                if ( _length + word.Length < max_width )
                {
                    sb.Append( word );
                    _length += word.Length;
                }
                else if ( _length + word.Length < max_width + 10 )
                {
                    sb.Append( word );
                    sb.Append( Environment.NewLine);
                    _length = 0;
                }
                else
                {
                    sb.Append( Environment.NewLine );
                    sb.Append( word );
                    _length = word.Length;
                }
            }
            return sb.ToString();
        }

        private class details
        {
            /// <summary>
            /// Stands in for each entity while a long word is cut, so an entity counts as one
            /// column and is never split between pieces.
            /// </summary>
            private const string pseudo_wordbreak = "\u0007";

            private static accumulate<Match, List<string>> br;

            public static void softbreak_for_html( string text, int max_width, bool encode, StringBuilder sb )
            {
                if ( text == null )
                {
                    return;
                }
                if ( string.IsNullOrEmpty( text ) )
                {
                    sb.Append( text );
                    return;
                }

                foreach ( string word in string_tools.split_by_whitespace( text ) )
                {
                    // Tokens that start with a space are appended verbatim and are not encoded.
                    if ( word.StartsWith( " " ) )
                    {
                        sb.Append( word );
                        continue;
                    }

                    // soft break solid text with very long words
                    if ( word.Length > max_width )
                    {
                        if ( encode )
                        {
                            break_and_encode( sb, word, max_width );
                        }
                        else
                        {
                            break_preserve_entities( sb, word, max_width );
                        }
                    }
                    else
                    {
                        sb.Append( encode ? HttpUtility.HtmlEncode(word) : word );
                    }
                }
            }

            private static void break_preserve_entities( StringBuilder sb, string solid_text, int max_width )
            {
                // For example, "a&amp;bcdef" with max_width 3 becomes "a", placeholder, "bcdef" (7
                // chars), cut into "a&amp;b", marker, "cde", marker, "f".
                List<string> entities = get_entities_from_string( ref solid_text );
                for ( int i = 0; i < solid_text.Length; i += max_width )
                {
                    if ( i != 0 )
                    {
                        append_wbr( sb );
                    }
                    sb.Append( set_entities_for_string( solid_text.Substring( i, Math.Min( solid_text.Length - i, max_width ) ), entities ) );
                }
            }

            /// <summary>
            /// Cutting happens before encoding, so an escape made for one character is never split;
            /// "abcdefg" with max_width 3 gives "abc", marker, "def", marker, "g".
            /// </summary>
            private static void break_and_encode( StringBuilder sb, string solid_text, int max_width )
            {
                for ( int i = 0; i < solid_text.Length; i += max_width )
                {
                    if ( i != 0 )
                    {
                        append_wbr( sb );
                    }
                    sb.Append( HttpUtility.HtmlEncode( solid_text.Substring( i, Math.Min( solid_text.Length - i, max_width ) ) ) );
                }
            }
            public static string softbreak_for_html_preserve_markup( string text, int max_width )
            {
                StringBuilder sb = new StringBuilder();
                // Matches opening tags whose attributes are all quoted, and closing tags; forms
                // such as <br/> or unquoted attributes don't match and are broken as text.
                Regex r = new Regex( @"(\<\s*\w+\s*(\s*\w+\s*=\s*(('[^']*')|(""[^""]*"")))*\>)|(\<\s*/\s*\w+\s*\>)", RegexOptions.Multiline );
                int start = 0;
                foreach ( Match m in r.Matches( text ) )
                {
                    softbreak_for_html( text.Substring( start, m.Index - start ), max_width, false, sb );
                    sb.Append( m.Value );
                    start = m.Index + m.Length;
                }
                // The text after the last tag, or the whole input if there are no tags, is broken
                // the same way.
                softbreak_for_html( text.Substring( start, text.Length - start ), max_width, false, sb );

                return sb.ToString();
            }

            private static void append_wbr( StringBuilder sb )
            {
                // "&#8203;" is the zero-width space entity; otherwise the <WBR/> element is
                // emitted.
                if ( browser.is_ie_8_or_higher() )
                {
                    sb.Append( "&#8203;" );
                }
                else
                {
                    sb.Append( "<WBR/>" );
                }
            }

            public static List<string> get_entities_from_string( ref string  str )
            {
                Regex r = new Regex( @"&#?[\d\w]+;", RegexOptions.Singleline );

                // The lambda adds each match's text, so the list holds the entities in order of
                // appearance; the ref string then gets each one replaced by the placeholder.
                List<string> ret =  algorithms.fold( new accumulate<Match, List<string>>(
                 ( (List<string> accumulator, Match value) => { accumulator.Add( value.Value ); } ) ), r.Matches( str ), new List<string>() );

                str = r.Replace( str, pseudo_wordbreak );
                return ret;
            }

            public static string set_entities_for_string( string text, List<string> entities )
            {
                int j = 0;
                string result = text;
                for ( int i = 0; i < entities.Count; i++ )
                {
                    // Each pass fills the leftmost placeholder with the next entity and stops when
                    // the piece has none left.
                    int index = result.IndexOf( pseudo_wordbreak );
                    if ( index == -1 )
                    {
                        break;
                    }
                    result = result.Remove( index, 1 );
                    result = result.Insert( index, entities[i] );
                    j++;
                }
                // Dropping the used entries from the front keeps the shared list aligned with the
                // placeholders in the next piece.
                entities.RemoveRange( 0, j );
                return result;
            }
        }
    }
}
