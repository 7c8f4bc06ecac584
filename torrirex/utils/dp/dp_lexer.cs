/*
 * Splits text into lexems one at a time: each next() call skips spaces and replaces the single
 * current lexem with a comma, a bracket or parenthesis, a text run, or eof.
 */
using System;

namespace torrirex.utils.dp
{
    public class dp_lexer
    {
        private int position_;
        private string text_;
        /// <summary>
        /// Overwritten in place by every next(); current() called before the first next() returns
        /// whatever this field starts as.
        /// </summary>
        private dp_lexem current_;

        public dp_lexer(string text)
        {
            text_ = text;
            position_ = 0;
        }

        public dp_lexem current()
        {
            return current_;
        }

        public void next()
        {
            // Only spaces are skipped, not tabs or line breaks, and only before a lexem; spaces
            // inside a text run are kept.
            while (!eof() && ch() == ' ')
                getch();
            if (eof())
            {
                current_.type = lexem_type.eof;
                return;
            }
            char c = getch();
            switch (c)
            {
                case ',':
                    current_.type = lexem_type.comma;
                    break;
                case '(':
                    current_.type = lexem_type.open_tuple;
                    current_.value = new string(c, 1);
                    break;
                case ')':
                    current_.type = lexem_type.close_tuple;
                    current_.value = new string(c, 1);
                    break;
                case '[':
                    current_.type = lexem_type.open_array;
                    current_.value = new string(c, 1);
                    break;
                case ']':
                    current_.type = lexem_type.close_array;
                    current_.value = new string(c, 1);
                    break;
                default:
                    current_.type = lexem_type.text;
                    current_.value = new string(c, 1);
                    // A text run starts with any other character and extends to the next "(,)[]{}"
                    // character, spaces included: "[a b ,c]" yields "[", "a b ", ",", "c", "]".
                    while (!eof() && "(,)[]{}".IndexOf(ch()) == -1)
                        current_.value += getch();
                    break;
            }
        }

        private bool eof()
        {
            return position_ == text_.Length;
        }

        private char getch()
        {
            return text_[position_++];
        }

        private char ch()
        {
            return text_[position_];
        }

        private void ungetch()
        {
            --position_;
        }
    }
}
