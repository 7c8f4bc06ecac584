/*
 * Maps short product keys and product-line codes to display names, and converts product-line codes
 * between an older and a current spelling in both directions.
 */
using System;

namespace torrirex.appserver.cfg.licensing
{
    public static class product
    {
        public static string get_description(string product_key)
        {
            // Matching ignores case, for example "JM" gives "Job Manager". A null key throws from
            // ToLower.
            switch (product_key.ToLower())
            {
                case "vt":
                    return vt_description;

                case "jm":
                    return jm_description;

                case "cp":
                    return cp_description;

                case "am":
                    return am_description;

                case "dsm":
                    return dsm_description;
            }

            // Any key outside the five cases gets this fixed text.
            return "unknown product";
        }

        public const string vt_description = "Virtual Ticket";
        public const string jm_description = "Job Manager";
        public const string cp_description = "Job Manager Cost Plus";
        public const string am_description = "Approval Manager";
        public const string dsm_description = "Digital Storage Manager";
    }

    public static class product_line
    {
        public static string product_line_name(string product_line)
        {
            switch (product_line.ToLower())
            {
                case "workgroups":
                    return "Workgroups";

                case "vtdeveloper":
                    return "Virtual Ticket Developer";

                case "am":
                    return "Approval Manager";

                case "jm":
                    return "Job Manager";
            }

            // Unknown lines are shown uppercased, for example "xyz" gives "XYZ".
            return product_line.ToUpper();
        }

        /// <summary>
        /// Maps old codes to current ones: "DEV" or "vt" gives "vtdeveloper", and "wg" gives
        /// "workgroups". Null, empty and unmatched values come back unchanged, keeping their case.
        /// </summary>
        public static string convert_previous(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return v;
            }
            
            switch (v.ToLower())
            {
                case "dev":
                case "vt":
                    return vtdeveloper;

                case "wg":
                    return workgroups;
            }

            return v;
        }

        /// <summary>
        /// Inverse of convert_previous: "VTDeveloper" gives { "vt", "dev" }. Null or empty gives an
        /// empty array, and unmatched values give a one-element array holding the input as passed.
        /// </summary>
        public static string[] convert_to_previous(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return new string[]{};
            }

            switch (v.ToLower())
            {
                case vtdeveloper:
                    return new[] { "vt", "dev" };

                case workgroups:
                    return new[] { "wg" };
            }

            return new[] { v };
        }

        public const string vtdeveloper = "vtdeveloper";
        public const string workgroups = "workgroups";

        public const string am = "am";
        public const string jm = "jm";
    }

}
