/*
 * Parses a license certificate's JSON values into a read-only view and works out its final status,
 * including expiry. The constructor reads the customer and certificate text fields, computes the
 * expiration date from a term and/or a fixed date, and marks the status expired once that date has
 * passed. It then consults a persistent store of expiration dates keyed by expiration id, so a
 * certificate that shares an id with an earlier one cannot extend it or start again before a
 * waiting period has passed. Licenses come from the "licenses" array and their metrics are merged
 * into one dictionary; JSON errors during parsing are rethrown as format_error.
 */
using System;
using System.Collections.Generic;
using torrirex.json;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg.licensing {
public class certificate_info : licensing_info, licensing_info_base
{
    public readonly certificate_status status;
    public string status_description { get { return describe_status(status); } }
    public readonly certificate_id id;

    public int system_instance_id { get { return id.instance_id; } }
    public string customer_id { get { return id.customer_id; } }
    public int instance_id { get { return id.instance_id; } }
    public DateTime issue_date { get { return id.issue_date; } }
    public string product_line { get { return id.product_line; } }
    public int version { get { return id.version; } }
    public string product_edition { get; private set; }
    public string customer_name { get; private set; }
    public string contact_first_name { get; private set; }
    public string contact_last_name { get; private set; }
    public string contact_email { get; private set; }
    public string certificate_title { get; private set; }
    public string certificate_description { get; private set; }
    public DateTime installation_date;
    public DateTime last_installation_date;
    public readonly license[] licenses;
    public DateTime? expiration_date { get { return _expiration_date; } }
    public string expiration_id { get { return _expiration_id; } }
    public int expiration_waiting_period { get { return _expiration_waiting_period; } }
    public int priority { get { return _priority; } }
    public string[] messages { get { return _messages; } }
    public string[] products { get { return _products; } }
    public Dictionary<string, int> metrics { get { return _metrics; } }
    /// <summary>
    /// Linear search over the merged metrics; returns null when the id is absent rather than
    /// throwing.
    /// </summary>
    public int? get_metric_value(string metric_id)
    {
        foreach (var pair in _metrics)
            if (pair.Key == metric_id)
                return pair.Value;
        return null;
    }

    readonly DateTime? _expiration_date;
    readonly string _expiration_id;
    readonly int _expiration_waiting_period;
    readonly int _priority;
    readonly string[] _messages;
    readonly string[] _products;
    readonly Dictionary<string, int> _metrics;

    /// <summary>
    /// Uses the system clock; the other overload takes a current_datetime so the time can be
    /// supplied.
    /// </summary>
    public certificate_info(certificate certificate, certificate_status status, expiration_dates expiration_dates)
        : this(certificate, status, expiration_dates, new current_dtm())
    {
    }
    public certificate_info(certificate certificate, certificate_status status, expiration_dates expiration_dates, current_datetime dtm)
    {
        var now = dtm.now;
        // Missing installation dates default to the current time, so a fresh certificate counts as
        // installed now.
        installation_date = certificate.installation_date ?? now;
        last_installation_date = certificate.last_installation_date ?? now;
        id = certificate.id;
        this.status = status;
        try
        {
            var js = new jsobj(certificate.values, "");
            customer_name = js.get("customer name", "");
            contact_first_name = js.get("customer first name", "");
            contact_last_name = js.get("customer last name", "");
            contact_email = js.get("customer email", "");
            certificate_title = js.get("certificate title", "");
            certificate_description = js.get("certificate description", "");
            _messages = js.get<string[]>("messages", (string[])null) ?? new string[0];
            // This expiry check runs before the stored-date logic below; a certificate already
            // expired here is no longer exactly valid and skips that logic.
            _expiration_date = get_expiration_date(js, installation_date, out _expiration_id, out _expiration_waiting_period);
            if (_expiration_date != null)
            {
                if (now > _expiration_date)
                    this.status |= certificate_status.expired;
            }
            _priority = js.get<int>("priority", 0);
            // Runs only when a date store is given, the status is exactly valid, and the
            // certificate has both an expiration id and a date.
            if (expiration_dates != null && this.status == certificate_status.valid && !string.IsNullOrEmpty(_expiration_id) && _expiration_date != null)
            {
                var last_expiration_date = expiration_dates.read_expiration_date(_expiration_id);
                // First certificate seen for this expiration id: its expiry becomes the recorded
                // reference.
                if (last_expiration_date == null)
                {
                    expiration_dates.update_expiration_date(_expiration_id, _expiration_date.Value);
                }
                else
                {
                    // Whole days from the recorded expiry to the last installation. Example:
                    // recorded expiry on day 10, last installed on day 13, waiting period 7: the
                    // interval is 3, so the certificate is not_ready; installed on day 17 or
                    // later, its own expiry is recorded instead.
                    var installation_interval = (int)(last_installation_date.Date - last_expiration_date.Value.Date).TotalDays;
                    // Installed on or before the recorded expiry: an earlier own expiry replaces
                    // the record; otherwise the expiry is cut back to the recorded one and checked
                    // against now again.
                    if (installation_interval <= 0)
                    {
                        if (_expiration_date < last_expiration_date.Value)
                        {
                            expiration_dates.update_expiration_date(_expiration_id, _expiration_date.Value);
                        }
                        else
                        {
                            _expiration_date = last_expiration_date;
                            if (now > _expiration_date)
                                this.status |= certificate_status.expired;
                        }
                    }
                    else if (installation_interval < _expiration_waiting_period)
                    {
                        this.status |= certificate_status.not_ready;
                    }
                    else
                    {
                        expiration_dates.update_expiration_date(_expiration_id, _expiration_date.Value);
                    }
                }
            }
            // For versions up to current_version the "products" key is read without a fallback;
            // for newer versions a missing key yields an empty array.
            _products = version <= current_version ? js.get<string[]>("products") : js.get<string[]>("products", (string[])null) ?? new string[0];
            product_edition = js.get<string>("product edition", "");
            licenses = get_licenses(js);
            _metrics = get_metrics(licenses);
        }
        catch (json.error e)
        {
            throw new format_error(e, "Failed to parse certificate text.");
        }
    }
    public override string ToString() {
        return string.Format("{0}, installed: {2}, expires: {3}. first time in system: {1}",
            id, installation_date, last_installation_date, _expiration_date);
    }
    /// <summary>
    /// Outputs default to an empty id and a zero waiting period, and null is returned when there is
    /// no "expiration" object.
    /// </summary>
    static DateTime? get_expiration_date(jsobj js, DateTime installation_date, out string id, out int waiting_period)
    {
        id = "";
        waiting_period = 0;
        jsobj expiration;
        if (!js.try_get("expiration", out expiration))
            return null;

        DateTime? expiration_date = null;
        int term;
        if (expiration.try_get("term", out term))
        {
            // Example: term 30 from an installation on the 1st gives the 31st; a "date" earlier
            // than that replaces it below, a later one is ignored. The result is marked as Local
            // time.
            expiration_date = installation_date.AddDays(term);
        }
        DateTime date;
        if (expiration.try_get("date", out date))
        {
            if (expiration_date == null || date < expiration_date)
                expiration_date = date;
        }
        string _id;
        // An id that is present but null becomes an empty string.
        id = expiration.try_get("id", out _id) ? _id ?? "" : "";
        int _waiting_period;
        waiting_period = expiration.try_get("waiting period", out _waiting_period) ? _waiting_period : 0;
        if (expiration_date != null)
            expiration_date = DateTime.SpecifyKind(expiration_date.Value, DateTimeKind.Local);
        return expiration_date;
    }
    license[] get_licenses(jsobj js)
    {
        // Same version rule as for products: newer certificates may omit "licenses".
        var ljs = version <= current_version ? js.get<jsobj[]>("licenses") : js.get<jsobj[]>("licenses", (jsobj[])null) ?? new jsobj[0];
        List<license> licenses = new List<license>();
        foreach (var l in ljs)
        {
            licenses.Add(new license(
                l.get<string>("description"),
                get_metrics(l)
                ));
        }
        return licenses.ToArray();
    }
    /// <summary>
    /// Each license's "metrics" object maps metric ids to either an int or a string handled by
    /// metric.parse.
    /// </summary>
    static metric[] get_metrics(jsobj js)
    {
        var metrics = new List<metric>();
        foreach (var p in js.get<IDictionary<string, object>>("metrics"))
            metrics.Add(get_metric_value(p.Key, p.Value));
        return metrics.ToArray();
    }
    /// <summary>
    /// A string that metric.parse rejects with FormatException falls through to format_error, as
    /// does any other value type; format_error is not a json.error, so the constructor's catch does
    /// not wrap it.
    /// </summary>
    static metric get_metric_value(string id, object obj)
    {
        if (obj is int)
            return new metric(id, (int)obj);
        try
        {
            if (obj is string)
                return metric.parse(id, obj as string);
        }
        catch (FormatException) { }
        throw new format_error("Unrecognized metric value: \"{0}\"", obj);
    }

    /// <summary>
    /// Default clock used by the three-argument constructor.
    /// </summary>
    class current_dtm : current_datetime
    {
        public System.DateTime now { get { return DateTime.Now; } }
    }
    public const int current_version = 163;
    public const string trial_expiration_id = "trial";
    public const int trial_expiration_waiting_period = 7;
    /// <summary>
    /// Merges the metrics of all licenses per id, then flattens them to plain int values.
    /// </summary>
    static Dictionary<string, int> get_metrics(IEnumerable<license> licenses)
    {
        Dictionary<string, metric> metrics = new Dictionary<string, metric>();
        foreach (var l in licenses)
            update_metrics(metrics, l.metrics);
        var r = new Dictionary<string, int>();
        foreach (var p in metrics)
            r.Add(p.Key, p.Value.value);
        return r;
    }
    /// <summary>
    /// The smaller value wins, except that int.MaxValue beats any other value and is kept once
    /// present. Example: 5 then 3 gives 3; 5 then int.MaxValue gives int.MaxValue; int.MaxValue
    /// then 3 stays int.MaxValue.
    /// </summary>
    static void update_metrics(IDictionary<string, metric> metrics, IEnumerable<metric> new_metrics)
    {
        foreach (var m in new_metrics)
        {
            metric old;
            if (!metrics.TryGetValue(m.id, out old))
                metrics[m.id] = m;
            else if (old.value < int.MaxValue)
            {
                if (m.value == int.MaxValue || m.value < old.value)
                    metrics[m.id] = m;
            }
        }
    }
    /// <summary>
    /// Flags are tested in a fixed order and the first match picks the message, so a status that is
    /// both expired and not_ready reports expired. valid yields an empty string, and any other
    /// combination gets the generic invalid message.
    /// </summary>
    public static string describe_status(certificate_status status)
    {
        if (status == certificate_status.valid)
            return "";
        if ((status & certificate_status.signature_problem) > 0)
            return "This is not a valid ObvaZo license certificate.";
        if ((status & certificate_status.customer_mismatch) > 0)
            return "This license certificate has been issued for another customer. Please contact ObvaZo at 555-0100 or support@vendor.example.";
        if ((status & certificate_status.product_line_mismatch) > 0)
            return "The current license certificate does not match the installed products. Please contact ObvaZo at 555-0100 or support@vendor.example.";
        if ((status & certificate_status.expired) > 0)
            return "This is an expired ObvaZo license certificate.";
        if ((status & certificate_status.not_ready) > 0)
            return "This certificate cannot be installed because the seven days have not passed yet since the last installed trial license certificate expired.";
        if ((status & certificate_status.newer) > 0)
            return "This is a ObvaZo license certificate for a newer program version.";
        if ((status & certificate_status.older) > 0)
            return "This is a ObvaZo license certificate for an older program version.";
        return "This is not a valid ObvaZo license certificate.";
    }
}
}
