/*
 * Turns marked-up log text into a tree of text pieces, nested blocks and delimiter markers. The
 * block-open, block-close and delimiter characters are given by the caller.
 * message_markup_formatter returns an empty string for every input.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace torrirex.utils.logging.formatters
{
    public class message_markup_formatter
    {
        public string format(string message)
        {
            return "";
        }
    }

    /// <summary>
    /// parse stores the text and cursor in fields, so one instance can handle one string at a time;
    /// each parse call resets both.
    /// </summary>
    class message_parser
    {
        private readonly char _open_block_char;
        private readonly char _close_block_char;
        private readonly char _delimiter_char;
        private string _text;
        private int _pos;

        public message_parser(char open_block_char, char close_block_char, char delimiter_char)
        {
            _open_block_char = open_block_char;
            _close_block_char = close_block_char;
            _delimiter_char = delimiter_char;
        }
    

        public message_dom parse(string text)
        {
            _text = text;
            _pos = 0;
            // An empty string gives an empty message_dom instead of a parse.
            if(eof())
                return new message_dom();

            return parse();
        }
        bool eof()
        {
            return _pos >= _text.Length;
        }
        char getch()
        {
            return _text[_pos++];
        }
        char peekch()
        {
            return _text[_pos];
        }
        /// <summary>
        /// At top level only open blocks are handled as markup; a stray close or delimiter char
        /// is kept as text.
        /// </summary>
        message_dom parse()
        {
            var dom = new List<object>();
            while (!eof())
            {
                if(peekch()==_open_block_char)
                {
                    dom.Add(parse_block());
                }
                else
                {
                    string text = parse_text();
                    // When parse_text stops at once on a close or delimiter char, that single char
                    // is taken as text. With '[', ']' and '|', "a]b" gives "a", "]" and "b".
                    dom.Add(text.Length > 0 ? text : getch().ToString());
                }
            }
            return new message_dom(dom);
        }

        string parse_text()
        {
            var data = new StringBuilder();
            while (!eof())
            {
                // Stops at any of the three markup chars, so the caller decides what each one
                // means; the char is left unread.
                if (peekch()._in_(_open_block_char, _close_block_char, _delimiter_char))
                    break;
                data.Append(getch());
            }
            return data.ToString();
        }
        /// <summary>
        /// Called with the cursor on the open char. Nested blocks recurse, each delimiter adds the
        /// message_dom.comma marker, and the close char ends the block. With '[', ']' and '|',
        /// "[x|[y]]" gives a block holding "x", comma and a block with "y".
        /// </summary>
        message_dom parse_block()
        {
            getch(); // skip block char
            var dom = new List<object>();
            while(!eof())
            {
                char c = peekch();
                if(c==_open_block_char)
                {
                    dom.Add(parse_block());
                }
                else if(c==_delimiter_char)
                {
                    dom.Add(message_dom.comma);
                    getch();
                }
                else if(c==_close_block_char)
                {
                    getch();
                    return new message_dom(dom);
                }
                else
                {
                    dom.Add(parse_text());
                }
            }

            // Reached only when the input ends before the block's close char, so a block left
            // open, such as "[abc", throws.
            throw new Exception(string_tools.format("Unexpected input '{0}' in parse_block", eof() ? ' ' : peekch()));
        }
    }
}
