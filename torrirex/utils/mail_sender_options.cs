/*
 * Options for sending mail, set through chained calls: each with_ method sets one field and
 * returns the same instance. Fields not set keep their defaults (false, and the default
 * mail_send_method value).
 */
namespace torrirex.utils
{
    public class mail_sender_options
    {
        public bool move_failed_to_queue;
        public mail_send_method send_method;
        public bool skip_check_config;

        public mail_sender_options with_move_failed_to_queue(bool value)
        {
            move_failed_to_queue = value;
            return this;
        }

        public mail_sender_options with_skip_check_config(bool value)
        {
            skip_check_config = value;
            return this;
        }

        public mail_sender_options with_send_method(mail_send_method value)
        {
            send_method = value;
            return this;
        }
    }
}
