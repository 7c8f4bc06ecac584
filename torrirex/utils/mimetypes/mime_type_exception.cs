/*
 * Exception for MIME detection errors, with a fixed default message when the caller supplies none.
 */
using System;

namespace torrirex.utils.mimetypes
{
    public class mime_type_exception : ApplicationException
    {
        public mime_type_exception()
            :base("Mime detection exception")
        {
            
        }
        public mime_type_exception(string str_msg):base(str_msg)
        {
            
        }
    }
}
