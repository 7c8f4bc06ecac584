/*
 * Keeps licence certificates, their first and last installation dates and named expiration dates
 * in registry keys reached through a cfg_storage for one appserver instance. Each certificate's
 * text lives in a subkey named by its id string. Dates are written as tick-count strings under the
 * id hash in two separate keys, and expiration dates share the installation-dates key under
 * encoded names. load_certificates reads the texts back and attaches both dates.
 * remove_certificate deletes the subkey and the last-installation value but leaves the first
 * installation date in place.
 */
using System;
using System.Collections.Generic;

using torrirex.utils;


using System.Text;

namespace torrirex.appserver.cfg.licensing
{
    public class registry_storage : storage, current_datetime, expiration_dates
    {
        /// <summary>
        /// Uses the real Windows registry; the other constructor accepts any registry.
        /// </summary>
        public registry_storage(string appserver_instance) : this(new windows_registry{}, appserver_instance)
        {
        }

        public registry_storage(registry registry, string appserver_instance)
        {
            _cfg_storage = new cfg_storage(registry, appserver_instance);
        }

        /// <summary>
        /// Empty or unparsable certificate texts are skipped silently. One text may yield several
        /// certificates, each given its own dates. A missing last installation date falls back to
        /// the first.
        /// </summary>
        public certificate[] load_certificates()
        {
            var lst = new List<certificate>();

            foreach (var key in enum_certificate_keys())
            {
                var cert_text = (string)key.GetValue("certificate_text", "");

                if (!string.IsNullOrEmpty(cert_text))
                {
                    certificate[] parsed_certs;

                    try
                    {
                        parsed_certs = certificate.parse(cert_text);
                    }
                    catch
                    {
                        continue;
                    }

                    foreach (var cert in parsed_certs)
                    {
                        cert.installation_date = read_installation_date(cert.id);

                        cert.last_installation_date = read_last_installation_date(cert.id) ?? cert.installation_date;

                        lst.Add(cert);
                    }

                }
            }

            return lst.ToArray();
        }

        public void add_certificate(certificate certificate)
        {
            using (registry_key cert_key = create_certificate_key(certificate.id))
            {
                if (cert_key != null)
                {
                    cert_key.SetValue("certificate_text", certificate.certificate_text);

                    // Read once so both defaulted dates get the same instant.
                    var def_date = now;

                    write_installation_dates(certificate.id, 
                        certificate.installation_date ?? def_date, 
                        certificate.last_installation_date ?? def_date);
                }
            }
        }

        /// <summary>
        /// Tries the current id string first. On an ArgumentException whose message says the key
        /// does not exist, it tries each previous-format name and stops at the first that deletes.
        /// Other ArgumentExceptions propagate. The last installation date is removed even when the
        /// licenses key is missing.
        /// </summary>
        public void remove_certificate(certificate_id id)
        {
            using(registry_key licenses_key = _cfg_storage.licenses_key.open(true))
            {
                if (licenses_key != null)
                {
                    try
                    {
                        licenses_key.DeleteSubKeyTree(id.ToString());
                    }
                    catch(ArgumentException ae)
                    {
                        if (!ae.Message.ToLower().Contains("not exist"))
                        {
                            throw;
                        }

                        foreach (string sid in id.previous_format_strings())
                        {
                            try
                            {
                                licenses_key.DeleteSubKeyTree(sid);

                                break;
                            }
                            catch (ArgumentException)
                            {
                            }
                        }

                    }
                }
            }

            delete_last_installation_date(id);
        }

        public DateTime? read_installation_date(certificate_id id)
        {
            return do_read_installation_date(id, _cfg_storage.licenses_installation_dates_key);
        }

        public DateTime? read_last_installation_date(certificate_id id)
        {
            return do_read_installation_date(id, _cfg_storage.last_licenses_installation_dates_key);
        }

        public system_id update_system_id(system_id new_system_id)
        {
            return _cfg_storage.update_system_id(new_system_id);
        }

        /// <summary>
        /// A string value is parsed up to its first "|", for example "12345|x" gives 12345 ticks as
        /// local time. Other values must unbox as long. Any parse or cast failure, or a missing
        /// value or key, gives null.
        /// </summary>
        private DateTime? do_read_installation_date(certificate_id id, reg_key_params location)
        {
            using (var key = location.open())
            {
                if (key != null)
                {
                    try
                    {
                        var obj = key.GetValue(id.hash);

                        if (obj != null)
                        {
                            var v = obj as string;
                            
                            if (v != null)
                            {
                                var idx = v.IndexOf("|");

                                obj = long.Parse(idx > -1 ? v.Substring(0, idx) : v);
                            }

                            return new DateTime((long)obj, DateTimeKind.Local);
                        }
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes ticks as plain decimal strings. A key that can't be created is skipped without
        /// error, but any exception becomes an error.
        /// </summary>
        private void write_installation_dates(certificate_id id, DateTime installation_date, DateTime last_installation_date)
        {
            bool success = false;

            try
            {
                using (var ik = _cfg_storage.licenses_installation_dates_key.create())
                {
                    if (ik != null)
                    {
                        var inst_date = installation_date.Ticks.ToString();

                        ik.SetValue(id.hash, inst_date);
                    }
                }

                using (var k = _cfg_storage.last_licenses_installation_dates_key.create())
                {
                    if (k != null)
                    {
                        var inst_date = last_installation_date.Ticks.ToString();

                        k.SetValue(id.hash, inst_date);
                    }
                }

                success = true;
            }
            catch
            {
                success = false;
            }

            if (!success)
            {
                throw new error("Cannot write licensing information.");
            }
        }

        /// <summary>
        /// Checks the value names first so a missing value is not deleted; any error is swallowed.
        /// </summary>
        private void delete_last_installation_date(certificate_id id)
        {
            using (var k = _cfg_storage.last_licenses_installation_dates_key.open(true))
            {
                if (k != null)
                {
                    try
                    {
                        var the_id = id.hash;

                        var valueNames = new List<string>(k.GetValueNames());

                        if (valueNames.Contains(the_id))
                        {
                            k.DeleteValue(the_id); 
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// The id is lowercased before encoding, so "ABC" and "abc" share one stored date.
        /// </summary>
        private string expiration_date_key(string expiration_id)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("__expiration_date:{0}", expiration_id.ToLower())));
        }

        /// <summary>
        /// Unlike write_installation_dates, a null key here also counts as failure and throws.
        /// </summary>
        public void update_expiration_date(string expiration_id, DateTime date)
        {
            bool success = false;

            try
            {
                using (var ik = _cfg_storage.licenses_installation_dates_key.create())
                {
                    if (ik != null)
                    {
                        var key = expiration_date_key(expiration_id);
                        
                        var d = date.Ticks.ToString();

                        ik.SetValue(key, d);

                        success = true;
                    }
                }
            }
            catch
            {
                success = false;
            }

            if (!success)
            {
                throw new error("Cannot write licensing information.");
            }
        }

        /// <summary>
        /// Only string values are read, parsed whole with no "|" stripping. Null or empty ids,
        /// missing values and parse errors all give null.
        /// </summary>
        public DateTime? read_expiration_date(string expiration_id)
        {
            if (string.IsNullOrEmpty(expiration_id))
            {
                return null;
            }

            using (var key = _cfg_storage.licenses_installation_dates_key.open())
            {
                if (key != null)
                {
                    try
                    {
                        var k = expiration_date_key(expiration_id);

                        var obj = key.GetValue(k);

                        if (obj != null)
                        {
                            var v = obj as string;

                            if (v != null)
                            {
                                obj = long.Parse(v);

                                return new DateTime((long)obj, DateTimeKind.Local);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Each subkey is disposed as soon as iteration moves past it, so callers may use it only
        /// inside the loop body. The licenses key stays open until enumeration ends.
        /// </summary>
        IEnumerable<registry_key> enum_certificate_keys()
        {
            using (registry_key licenses_key = _cfg_storage.licenses_key.open())
            {
                if (licenses_key != null)
                {
                    foreach (string name in licenses_key.GetSubKeyNames())
                    {
                        using (registry_key subkey = licenses_key.OpenSubKey(name))
                        {
                            if (subkey != null)
                            {
                                yield return subkey;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller owns and disposes the returned key, which may be null.
        /// </summary>
        registry_key create_certificate_key(certificate_id id)
        {
            return _cfg_storage.licenses_key.subkey(id.ToString()).create();
        }


        /// <summary>
        /// Local clock time, used as the default installation date in add_certificate.
        /// </summary>
        public DateTime now
        {
            get
            {
                return DateTime.Now;
            }
        }

        private readonly cfg_storage _cfg_storage;
    }
}
