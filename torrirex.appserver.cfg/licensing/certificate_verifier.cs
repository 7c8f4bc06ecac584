/*
 * Checks one parsed certificate against this system and returns every problem it finds, combined
 * as certificate_status flags, so the caller learns about all of the problems at once instead of
 * only the first.
 */
namespace torrirex.appserver.cfg.licensing {
    public class certificate_verifier {
        private readonly system_id _system_id;
        private readonly signature_verifier _signature_verifier;

        public certificate_verifier(system_id system_id, signature_verifier signature_verifier) {
            _system_id = system_id;
            _signature_verifier = signature_verifier;
        }

        public certificate_status validate(certificate cert) {
            var status = certificate_status.valid;
            // The version is compared with 163: a lower value adds older and a higher value adds
            // newer, so exactly 163 adds neither flag.
            if (cert.version < 163) {
                status = status | certificate_status.older;
            }
            if (cert.version > 163) {
                status = status | certificate_status.newer;
            }
            // The injected verifier checks the signature over cert.data. A false result adds
            // signature_problem, and the remaining checks still run.
            var signature_problem = !_signature_verifier.verify_signature(cert.data, cert.signature);
            if (signature_problem) {
                status = status | certificate_status.signature_problem;
            }
            // A customer check runs only when the system has a customer id other than empty or "0"
            // and the certificate has one too; on both sides empty or "0" means none.
            if (!(string.IsNullOrEmpty(_system_id.customer_id) || _system_id.customer_id == "0")
                && !(string.IsNullOrEmpty(cert.customer_id) || cert.customer_id == "0")
                && cert.customer_id != _system_id.customer_id) {
                status = status | certificate_status.customer_mismatch;
            }
            // A null or empty system product line skips this check. Otherwise any difference,
            // including a null certificate product line, adds product_line_mismatch.
            if (!string.IsNullOrEmpty(_system_id.product_line) && cert.product_line != _system_id.product_line) {
                status = status | certificate_status.product_line_mismatch;
            }
            return status;
        }
    }
}
