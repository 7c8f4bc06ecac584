/*
 * Decorates a TextWriter so that each line written through it starts with a fixed prefix. Only
 * Write(char) is overridden; the other Write overloads reach it through TextWriter's default
 * per-character routing.
 */
using System;
using System.Text;
using System.IO;

namespace torrirex.utils
{
    /// <summary>
    /// This writer prephix each line with specified prefix.
    /// </summary>
    public class prefixed_writer : TextWriter
    {
        TextWriter w_ ;
        bool insert_prefix_ ;
        String prefix_ ;

        public prefixed_writer(TextWriter w, String prefix)
        {
            w_ = w;
            insert_prefix_ = true;
            prefix_ = prefix;
        }


        /// <summary>
        /// The prefix is written lazily, before the first character of a line, so a trailing
        /// newline leaves no dangling prefix. Example: "a\nb\n" comes out as prefix, a, \n, prefix,
        /// b, \n.
        /// </summary>
        public override void Write(char value)
        {
            if (insert_prefix_)
            {
                w_.Write(prefix_);
                insert_prefix_ = false;
            }
            if (value == '\n')
            {
                w_.Write('\n');
                insert_prefix_ = true;
            }
            else
            {
                w_.Write(value);
            }
        }

        public override Encoding Encoding
        {
            get
            {
                return w_.Encoding;
            }
        }
    }
}
