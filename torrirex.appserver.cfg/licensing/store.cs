/*
 * Keeps license certificates in memory, picks an active certificate and a non-expiring one, and
 * syncs additions and removals with a storage back end. All certificate data lives in one state
 * object. Readers take it as a snapshot without locking, while add and remove copy it under
 * _state_lock, change the copy and publish it by swapping _state. Adding parses the text, fills in
 * installation dates, validates each certificate and ranks the valid ones. save later writes
 * unsaved entries and deletes removed saved ones, and the locked flags keep two concurrent saves
 * from handling the same entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torrirex.appserver.defs;
using torrirex.appserver.cfg.Properties;

namespace torrirex.appserver.cfg.licensing {
    public class store : licensing_container {
        /// <summary>
        /// Snapshot of the registered certificates, the pending removals and the two chosen
        /// certificates. Add and remove build a new copy rather than editing a published instance.
        /// </summary>
        private class state {
            //All currently registered certificates
            public readonly IDictionary<certificate_id, stored_certificate> certificates;
            // Certificates to be removed from storage.
            public readonly IDictionary<certificate_id, stored_certificate> certificates_to_remove;
            public certificate_info active_certificate;
            public certificate_info non_expiring_certificate;

            public state() {
                certificates = new Dictionary<certificate_id, stored_certificate>();
                certificates_to_remove = new Dictionary<certificate_id, stored_certificate>();
            }

            /// <summary>
            /// Copies the dictionaries but not their stored_certificate entries, so the old and new
            /// snapshots share those objects along with their saved and locked flags.
            /// </summary>
            public state(state other) {
                certificates = new Dictionary<certificate_id, stored_certificate>(other.certificates);
                certificates_to_remove = new Dictionary<certificate_id, stored_certificate>(other.certificates_to_remove);
                active_certificate = other.active_certificate;
                non_expiring_certificate = other.non_expiring_certificate;
            }
        }

        /// <summary>
        /// saved marks an entry that is already in storage. locked marks one that a running save
        /// has claimed, so another save skips it.
        /// </summary>
        private class stored_certificate {
            public readonly certificate certificate;
            public readonly certificate_info info;
            public bool saved;
            public bool locked;
            public stored_certificate(certificate certificate, certificate_info info, bool saved) {
                this.certificate = certificate;
                this.info = info;
                this.saved = saved;
                locked = false;
            }
        }

        /// <summary>
        /// Read without the lock as one snapshot, and replaced only while holding _state_lock.
        /// </summary>
        private state _state;
        private readonly storage _storage;
        private readonly signature_verifier _signature_verifier;
        // This is the method of the 'store' partner that is used to check running instances for licenses
        // issued time. It gets an id and should return the installation date for it,
        // or null if not known.
        public delegate DateTime? get_installation_date_func(certificate_id id);
        public get_installation_date_func get_installation_date;
        /// <summary>
        /// Unlike get_installation_date, this date is never read from storage. When the delegate is
        /// missing or returns null, the storage clock is used.
        /// </summary>
        public get_installation_date_func get_last_installation_date;

        public system_id system_id { get; set; }

        /// <summary>
        /// This property and the ones that follow read the active certificate, or an
        /// empty_licensing_info when no certificate is active.
        /// </summary>
        public DateTime? expiration_date {
            get { return active_licensing_info.expiration_date; }
        }

        public string[] messages {
            get { return active_licensing_info.messages; }
        }

        public string[] products {
            get { return active_licensing_info.products; }
        }

        public Dictionary<string, int> metrics {
            get { return active_licensing_info.metrics; }
        }

        public int? get_metric_value(string metric_id)
        {
            return this.active_licensing_info.get_metric_value(metric_id);
        }

        public int system_instance_id {
            get { return active_licensing_info.system_instance_id; }
        }

        public string customer_id {
            get { return active_licensing_info.customer_id; }
        }

        public string customer_name {
            get { return active_licensing_info.customer_name; }
        }

        public string certificate_title {
            get { return active_licensing_info.certificate_title; }
        }

        public string certificate_description {
            get { return active_licensing_info.certificate_description; }
        }

        public DateTime issue_date {
            get { return active_licensing_info.issue_date; }
        }

        public string product_line {
            get { return active_licensing_info.product_line; }
        }

        public string product_edition {
            get { return active_licensing_info.product_edition; }
        }

        public string contact_first_name {
            get { return active_licensing_info.contact_first_name; }
        }

        public string contact_last_name {
            get { return active_licensing_info.contact_last_name; }
        }

        public string contact_email {
            get { return active_licensing_info.contact_email; }
        }

        /// <summary>
        /// Reads _state once, so the array size and the enumerated values come from the same
        /// snapshot even if another thread publishes a new one meanwhile.
        /// </summary>
        public certificate_info[] certificates {
            get {
                var state = _state;
                var result = new certificate_info[state.certificates.Count];
                var pos = 0;
                foreach (var c in state.certificates.Values) {
                    result[pos++] = c.info;
                }
                return result;
            }
        }

        /// <summary>
        /// Holds at most one id. It is empty when the active licensing info is not a
        /// certificate_info.
        /// </summary>
        public certificate_id[] active_certificates {
            get {
                var ai = active_licensing_info as certificate_info;
                if (ai == null) {
                    return new certificate_id[0];
                }
                return new[] { ai.id };
            }
        }

        private readonly object _state_lock = new object();

        /// <summary>
        /// Both shorter constructors verify signatures with the public key kept in the project
        /// resources. This one also starts from a new system_id.
        /// </summary>
        public store(storage storage)
            : this(storage, new system_id(), new crypto_signature_verifier(crypto_key.from_xml_string(public_key_xml_str))) {
        }

        public store(storage storage, system_id sys_id)
            : this(storage, sys_id, new crypto_signature_verifier(crypto_key.from_xml_string(public_key_xml_str))) {
        }

        public store(storage storage, system_id sys_id, signature_verifier signature_verifier) {
            _state = new state();
            this._storage = storage;
            this.system_id = sys_id;
            _signature_verifier = signature_verifier;
        }

        /// <summary>
        /// Lock-free lookup in the current snapshot; it returns null for an unknown id.
        /// </summary>
        public certificate find_certificate(certificate_id id) {
            var state = _state;
            stored_certificate cert;
            if (state.certificates.TryGetValue(id, out cert)) {
                return cert.certificate;
            }
            return null;
        }

        private static string public_key_xml_str {
            get { return Resources.public_licensing_key; }
        }

        /// <summary>
        /// Returns the description of the first failing certificate, a message when an error is
        /// thrown, or null when every certificate passes. The iterator is lazy, so parsing runs
        /// inside the foreach and its errors are caught here.
        /// </summary>
        string licensing_container.validate_certificate(string certificate_text) {
            IEnumerable<certificate_info> info;
            try {
                info = do_validate_certificate(certificate_text);
                foreach (var i in info) {
                    if (i.status != certificate_status.valid) {
                        return i.status_description;
                    }
                }
            }
            catch(error e) {
                return String.Format("{0} Please use a valid certificate.", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Stops at the first failing certificate and returns its flags, so later certificates in
        /// the text are not validated. Thrown errors reach the caller.
        /// </summary>
        public certificate_status validate_certificate(string certificate_text) {
            var info = do_validate_certificate(certificate_text);
            foreach (var c in info) {
                if (c.status != certificate_status.valid) {
                    return c.status;
                }
            }
            return certificate_status.valid;
        }

        /// <summary>
        /// The empty loop drives the lazy iterator. Without it, no certificate would be added.
        /// </summary>
        void licensing_container.add_certificate(string certificate_text) {
            foreach(var i in do_add_certificate(certificate_text)) {}
        }

        /// <summary>
        /// Copying into a list runs every addition before the method returns, in the order the
        /// certificates appear in the text.
        /// </summary>
        public certificate_info[] add_certificate(string certificate_text) {
            var list = new List<certificate_info>(do_add_certificate(certificate_text));
            return list.ToArray();
        }

        /// <summary>
        /// Validates against the current system_id and never changes the store's state.
        /// </summary>
        private IEnumerable<certificate_info> do_validate_certificate(string certificate_text) {
            var verifier = new certificate_verifier(system_id, _signature_verifier);
            var certificates = certificate.parse(certificate_text);
            foreach (var c in certificates) {
                var vs = verifier.validate(c);
                var info = new certificate_info(c, vs, _storage, _storage);
                yield return info;
            }
        }

        /// <summary>
        /// Each certificate is added only when the consumer asks for it, so stopping the
        /// enumeration early leaves the rest unadded. The installation date comes from storage
        /// first, then get_installation_date, then the storage clock.
        /// </summary>
        private IEnumerable<certificate_info> do_add_certificate(string certificate_text) {
            var certificates = certificate.parse(certificate_text);
            foreach(var certificate in certificates) {
                var read_installation_date = _storage.read_installation_date(certificate.id);
                if (!read_installation_date.HasValue && get_installation_date != null) {
                    read_installation_date = get_installation_date(certificate.id);
                }
                if (!read_installation_date.HasValue) {
                    read_installation_date = _storage.now;
                }
                certificate.installation_date = read_installation_date;

                // The last installation date comes only from the delegate, so without one it
                // becomes the storage clock's time at this call.
                var last_read_installation_date = default(DateTime?);
                if (get_last_installation_date != null) {
                    last_read_installation_date = get_last_installation_date(certificate.id);
                }
                if (!last_read_installation_date.HasValue) {
                    last_read_installation_date = _storage.now;
                }
                certificate.last_installation_date = last_read_installation_date;


                var info = do_add_certificate(certificate, false);
                yield return info;
            }
        }

        /// <summary>
        /// Validation runs outside the lock. For a duplicate id the new info is returned, but the
        /// registered certificate and the state stay unchanged.
        /// </summary>
        private certificate_info do_add_certificate(certificate certificate, bool saved) {
            var status = new certificate_verifier(system_id, _signature_verifier).validate(certificate);

            var info = new certificate_info(certificate, status, _storage, _storage);

            lock(_state_lock) {
                stored_certificate existing_certificate;
                if(_state.certificates.TryGetValue(info.id, out existing_certificate)) {
                    // Same certificates already registered, so skipping
                    return info;
                }
                var state = new state(_state);
                stored_certificate cert;
                // A saved certificate that was removed but not yet deleted from storage is revived
                // with its old entry and saved flag, so save neither deletes it nor writes it
                // again.
                if(state.certificates_to_remove.TryGetValue(info.id, out cert)) {
                    state.certificates_to_remove.Remove(info.id);
                } else {
                    cert = new stored_certificate(certificate, info, saved);
                }
                // Invalid certificates are registered too. Only the valid check below keeps them
                // from being chosen.
                state.certificates.Add(info.id, cert);

                // Sorting order description:
                // 1. Higher priority wins
                // 2. Otherwise, the latest installation date wins.

                if (info.status == certificate_status.valid) {
                    // Example: if the active certificate has priority 2 and the new one has
                    // priority 3, the new one wins. If both have priority 2, the new one wins only
                    // with a strictly later last_installation_date, so a tie keeps the current
                    // one.
                    var cai = state.active_certificate;
                    if (cai == null 
                        || info.priority > cai.priority 
                        || (info.priority == cai.priority && info.last_installation_date > cai.last_installation_date)) {
                        state.active_certificate = info;
                    }
                    // The non-expiring slot uses the same ranking but accepts only certificates
                    // that have no expiration date.
                    if (info.expiration_date == null) {
                        var naci = state.non_expiring_certificate;
                        if (naci == null
                            || info.priority > naci.priority
                            || (info.priority == naci.priority && info.last_installation_date > naci.last_installation_date)) {
                            state.non_expiring_certificate = info;
                        }
                    }
                }

                // Publishing the finished copy in one assignment means lock-free readers see
                // either the old snapshot or the new one, never a half-built one.
                _state = state;
            }

            return info;
        }

        /// <summary>
        /// Returns false for an unknown id. An unsaved entry simply disappears, while a saved one
        /// waits in certificates_to_remove until save deletes it from storage.
        /// </summary>
        public bool remove_certificate(certificate_id id) {
            lock(_state_lock) {
                stored_certificate sc;
                if(!_state.certificates.TryGetValue(id, out sc)) {
                    return false;
                }
                var state = new state(_state);
                state.certificates.Remove(id);
                if (sc.saved) {
                    // Keep it for manipulations on the next save
                    state.certificates_to_remove[id] = sc;
                }
                // Removing a chosen certificate reruns the ranking over the remaining ones, which
                // may leave the slot null.
                if (state.active_certificate != null && id == state.active_certificate.id) {
                    state.active_certificate = find_latest_valid_certificate_info(state.certificates.Values, true);
                }
                if (state.non_expiring_certificate != null && id == state.non_expiring_certificate.id) {
                    state.non_expiring_certificate = find_latest_valid_certificate_info(state.certificates.Values, false);
                }
                _state = state;
            }
            return true;
        }

        /// <summary>
        /// Loaded certificates are marked saved so that save does not write them back. Each is
        /// revalidated against the current system_id and ranked like a new one, and duplicate ids
        /// are skipped.
        /// </summary>
        public void load() {
            foreach(var cert in _storage.load_certificates()) {
                do_add_certificate(cert, true);
            }
        }

        public void save() {
            save(null);
        }

        /// <summary>
        /// Works in three steps: under the lock it claims unsaved, unlocked entries and pending
        /// removals by setting locked; it does the storage I/O without the lock; and in finally it
        /// releases the claims. A null new_system_id leaves the system id unchanged.
        /// </summary>
        public void save(system_id new_system_id) {
            var certs_being_saved = new List<stored_certificate>();
            var certs_to_remove = new List<stored_certificate>();

            try {
                lock (_state_lock) {
                    foreach (var cert in _state.certificates.Values) {
                        if(cert.locked || cert.saved) {
                            continue;
                        }
                        certs_being_saved.Add(cert);
                        cert.locked = true;

                        // Missing dates on the certificate are filled in from its info before
                        // writing, so storage receives both dates.
                        if (!cert.certificate.installation_date.HasValue) {
                            cert.certificate.installation_date = cert.info.installation_date;
                        }
                        if (!cert.certificate.last_installation_date.HasValue) {
                            cert.certificate.last_installation_date = cert.info.last_installation_date;
                        }
                    }
                    foreach (var cert in _state.certificates_to_remove.Values) {
                        if (cert.locked) {
                            continue;
                        }
                        certs_to_remove.Add(cert);
                        cert.locked = true;
                    }
                }

                // Removals run first. Setting saved to false marks a finished deletion, so if
                // remove_certificate throws, saved stays true and the entry stays pending for a
                // later save.
                foreach (var cert in certs_to_remove) {
                    _storage.remove_certificate(cert.certificate.id);
                    cert.saved = false;
                }
                foreach (var cert in certs_being_saved) {

                    // saved is set only after the write returns, so a write that throws leaves the
                    // entry unsaved and the next save tries it again.
                    _storage.add_certificate(cert.certificate);
                    cert.saved = true;

                    // Update parsed certificate 
                    if (cert.certificate.installation_date.HasValue) {
                        cert.info.installation_date = cert.certificate.installation_date.Value;
                    }
                    if (cert.certificate.last_installation_date.HasValue) {
                        cert.info.last_installation_date = cert.certificate.last_installation_date.Value;
                    }
                }

                // Runs after all certificate writes. The property takes whatever id storage
                // returns, and later validations use that id.
                if(new_system_id != null) {
                    // Update new system id if needed
                    system_id = _storage.update_system_id(new_system_id);
                }
            }
            finally {
                // We need to unlock all, even if got exception above.
                lock (_state_lock) {
                    // Claims are released even after an exception; otherwise every later save
                    // would skip the claimed entries.
                    foreach (var cert in certs_to_remove) {
                        if (!cert.saved) {// If it was not deleted by other thread, remove from list
                            _state.certificates_to_remove.Remove(cert.certificate.id);
                        }
                        cert.locked = false;
                    }
                    foreach (var cert in certs_being_saved) {
                        cert.locked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to a fresh empty_licensing_info, so the public properties above always have
        /// an object to read.
        /// </summary>
        private licensing_info active_licensing_info {
            get {
                var s = _state;
                var info = s.active_certificate as licensing_info;
                if (info == null) {
                    info = new empty_licensing_info();
                }
                return info;
            }
        }

        public licensing_info licensing_data {
            get { return active_licensing_info; }
        }

        /// <summary>
        /// Null when no valid non-expiring certificate is registered. The next property wraps it
        /// with the empty fallback.
        /// </summary>
        public certificate_info non_expiring_certificate_info {
            get {
                var s = _state;
                return s.non_expiring_certificate;
            }
        }

        public licensing_info non_expiring_licensing_info {
            get {
                var info = non_expiring_certificate_info as licensing_info;
                if (info == null) {
                    info = new empty_licensing_info();
                }
                return info;
            }
        }

        /// <summary>
        /// Uses the same ranking as do_add_certificate: higher priority first, then a strictly
        /// later last_installation_date, with invalid certificates skipped. With allow_expiring
        /// false, certificates that have an expiration date are skipped too. On a full tie the
        /// first one enumerated stays, following dictionary order.
        /// </summary>
        private static certificate_info find_latest_valid_certificate_info(IEnumerable<stored_certificate> certs, bool allow_expiring) {
            certificate_info max_info = null;
            foreach (var cert in certs) {
                if (cert.info.status != certificate_status.valid) {
                    continue;
                }
                if (max_info != null
                    && !(cert.info.priority > max_info.priority
                         || (
                                cert.info.priority == max_info.priority
                                && cert.info.last_installation_date > max_info.last_installation_date))) {
                    continue;
                }
                if (!allow_expiring && cert.info.expiration_date.HasValue) {
                    continue;
                }
                max_info = cert.info;
            }
            return max_info;
        }

        /// <summary>
        /// Uses the expiration id "trial" and a seven-day period.
        /// </summary>
        public DateTime expiring_certificate_installation_date() {
            return expiring_certificate_installation_date("trial", 7);
        }

        /// <summary>
        /// Returns the storage clock's time when no expiration date is recorded for the id.
        /// Otherwise it returns the recorded date plus waiting_repiod days, so a recorded date D
        /// with a period of 7 gives D plus 7 days.
        /// </summary>
        public DateTime expiring_certificate_installation_date(string expiration_id, int waiting_repiod) {
            var now = _storage.now;
            var read_expiration_date = _storage.read_expiration_date(expiration_id);
            if (!read_expiration_date.HasValue) {
                return now;
            }
            return read_expiration_date.Value.AddDays(waiting_repiod);
        }
    }
}
