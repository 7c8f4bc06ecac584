using System;
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    /// <summary>
    /// Licensing data merged from certificates, including customer and contact details.
    /// </summary>
    public interface licensing_info_base
    {
        /// <summary>
        ///     Date of current certificate v1 or v2 issue date (installation date)
        /// </summary>
        DateTime issue_date { get; }

        /// <summary>
        ///     Certificate title (used for 'title' client settings property)
        /// </summary>
        string certificate_title { get; }

        /// <summary>
        ///     Certificate description (used for 'description' client settings property)
        /// </summary>
        string certificate_description { get; }

        /// <summary>
        /// Date of expiration of license.
        /// Could be null.
        /// </summary>
        DateTime? expiration_date { get; }

        /// <summary>
        ///     Certificate priority (used to select certificates order in log listing).
        /// </summary>
        int priority { get; }

        /// <summary>
        ///     Certificate messages.
        /// </summary>
        string[] messages { get; }

        /// <summary>
        ///     List of Apps enabled in license (e.g. mfm)
        /// </summary>
        string[] products { get; }

        /// <summary>
        ///     Unified as Certificate_Metric class {metric_name, value}.
        ///     No other concrete metrics allowed in Certificate_Metric class.
        ///     Use this collection for addressing metrics instead.
        /// </summary>
        Dictionary<string, int> metrics { get; }

        /// <summary>
        /// Compare with appserver_configuration.product_line for the running server.
        /// </summary>
        string product_line { get; }

        /// <summary>
        /// String of licensing edition (PROFI, LAN etc.)
        /// </summary>
        string product_edition { get; }

        /// <summary>
        /// Compare with appserver_configuration.instance_id for the running server.
        /// </summary>
        int system_instance_id { get; }

        string customer_id { get; }

        /// <summary>
        ///     Customer name from licensing service. Used in 'Registered to'
        ///     client settings property.
        /// </summary>
        string customer_name { get; }

        /// <summary>
        ///     Contact person first name from licensing service.
        /// </summary>
        string contact_first_name { get; }

        /// <summary>
        /// Contact person last name, as the first name comes from the licensing service.
        /// </summary>
        string contact_last_name { get; }

        string contact_email { get; }
    }

    /// <summary>
    /// Licensing data with lookup of single metrics by id.
    /// </summary>
    public interface licensing_info : licensing_info_base
    {
        /// <summary>
        /// Nullable, so a metric missing from the licence is distinct from a zero value.
        /// </summary>
        int? get_metric_value(string metric_id);
    }
}
