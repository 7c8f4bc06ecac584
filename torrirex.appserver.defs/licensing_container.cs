/*
 * Holds licensing data, both with and without expiring certificates. It reports installation dates
 * of expiring certificates, and validates and adds certificate text.
 */
using System;

namespace torrirex.appserver.defs
{
    public interface licensing_container
    {
        licensing_info licensing_data { get; }

        /// <summary>
        ///     Licensing data excluding certificates which have expiration date.
        /// </summary>
        licensing_info non_expiring_licensing_info { get; }

        DateTime expiring_certificate_installation_date();

        DateTime expiring_certificate_installation_date(string expiration_id, int waiting_repiod);

        string validate_certificate(string certificate_text);

        void add_certificate(string certificate_text);
    }
}
