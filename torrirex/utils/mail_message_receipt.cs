/*
 * Pairs a MailMessage with a flag that records whether it was sent.
 */
using System.Net.Mail;

namespace torrirex.utils
{
    public class mail_message_receipt
    {
        public bool was_sent;
        public MailMessage message;

        public mail_message_receipt(bool was_sent, MailMessage message)
        {
            this.was_sent = was_sent;
            this.message = message;
        }
    }
}
