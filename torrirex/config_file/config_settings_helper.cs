/*
 * Reads typed values from a settings collection, falling back to a given default. Instance methods
 * return the default when no collection was given and otherwise defer to the static overloads,
 * which do the lookup and conversion; a missing key or unusable text gives the default instead of
 * an error.
 */
using System;

namespace torrirex.config_file
{
    public class config_settings_helper 
    {
        private torrirex.config_file.config_settings_interface app_settings;

        public config_settings_helper(torrirex.config_file.config_settings_interface app_settings)
        {
            this.app_settings = app_settings;
        }

        public string read_value(string name, string default_value)
        {
            if (app_settings == null) return default_value;

            return read_value(app_settings, name, default_value);
        }

        public bool read_value(string name, bool default_value)
        {
            if (app_settings == null) return default_value;

            return read_value(app_settings, name, default_value);
        }

        public int read_value(string name, int default_value)
        {
            if (app_settings == null) return default_value;

            return read_value(app_settings, name, default_value);
        }
        
        public static string read_value(config_settings_interface settings, string name, string default_value)
        {
            // Only null falls back; an empty string is returned as is.
            return settings[name] ?? default_value;
        }

        public static bool read_value(config_settings_interface settings, string name, bool default_value)
        {
            // Any exception from the lookup or the parse gives the default.
            try
            {
                string val = settings[name];
                return (val != null) ? bool_.parse(val) : default_value;
            }
            catch (Exception)
            {
                return default_value;
            }
        }

        public static int read_value(config_settings_interface settings, string name, int default_value)
        {
            string val = settings[name];
            int res;
            // TryParse fails on null, non-numeric or out-of-range text: "12" gives 12, while
            // "12a", "99999999999" or a missing key give the default.
            return int.TryParse(val, out res) ? res : default_value;
        }

    }

}
