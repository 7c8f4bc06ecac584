/*
 * Mail contract: a message is built from a template name and a dictionary of values and exposes
 * addresses, subject, text and HTML bodies, and named parts. It is sent through mail, which also
 * reports whether sending is enabled.
 */
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    public interface mail_message
    {
        string to { get; set; }
        string from { get; set; }
        string subject { get; set; }
        string body_text { get; set; }
        string body_html { get; set; }
        string this[string name] { get; set; }
        string evaluate_part(string name);
        IDictionary<string, object> values { get; }
        string template { get; set; }
    }

    public interface mail
    {
        bool enabled { get; }

        mail_message new_message(string template_name, IDictionary<string, object> values);

        void send(mail_message mm);
    }
}
