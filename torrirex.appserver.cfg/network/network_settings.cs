/*
 * Contracts for an instance's network setup (public HTTP and HTTPS roots, web binding, TCP port)
 * and for the result of testing it, split into critical local reachability and optional public
 * reachability, each with its message and details.
 */
using System;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg.network
{

public interface network_settings
{
	string	instance_name		{ get; }
	Uri		http_public_root	{ get; }
	Uri		https_public_root	{ get; }
	web_binding_configuration
		http_binding			{ get; }
	int		tcp_orb_port		{ get; }	 
}

public interface network_settings_testing_result
{
	bool canbe_registered				{ get; }
	bool accressible_locally			{ get; }
	string critical_message				{ get; }
	url_tester_exception_info critical_details	{ get; }

	bool accressible_publicly			{ get; }
	string optional_message				{ get; }
	url_tester_exception_info optional_details	{ get; }
}

}
