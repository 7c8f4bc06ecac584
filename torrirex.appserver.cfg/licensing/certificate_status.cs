/*
 * Flag values for certificate problems; zero is valid, and any set bits may combine.
 */
using System;

namespace torrirex.appserver.cfg.licensing
{

[Flags]
public enum certificate_status
{
	valid				= 0,
	older				= 0x02,
	newer				= 0x04,
	expired				= 0x08,
	signature_problem	= 0x10,
	customer_mismatch	= 0x20,
	product_line_mismatch	= 0x40,
	not_ready				= 0x80
}

}
