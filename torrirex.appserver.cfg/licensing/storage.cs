/*
 * Contracts for licensing persistence: a clock, expiration dates keyed by a string id, and a
 * combined store that also loads, adds and removes certificates, reads installation dates per
 * certificate and updates the system id.
 */
using System;

namespace torrirex.appserver.cfg.licensing
{

public interface current_datetime
{
	DateTime now { get; }
}

public interface expiration_dates
{
	DateTime? read_expiration_date(string expiration_id);
	void update_expiration_date(string expiration_id, DateTime expiration_date);
}

public interface storage : current_datetime, expiration_dates
{
	certificate[] load_certificates();
	void add_certificate(certificate certificate);
	void remove_certificate(certificate_id id);

	DateTime? read_installation_date(certificate_id id);
	DateTime? read_last_installation_date(certificate_id id);
	system_id update_system_id(system_id new_system_id);
}

}
