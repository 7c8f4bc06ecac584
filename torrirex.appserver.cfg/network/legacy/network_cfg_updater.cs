/*
 * Copies the TCP ORB port from the legacy ORB profile into the "TCP ORB Port" value under the
 * instance root key. The copy happens only when that value is absent and the legacy port is
 * nonzero, so a port that is already configured is never overwritten.
 */
using System;

using Microsoft.Win32;
using torrirex.utils;

namespace torrirex.appserver.cfg.network.legacy
{
	public sealed class network_cfg_updater
	{
		readonly cfg_storage _storage;

		public network_cfg_updater( string instance_name )
			: this( new cfg_storage( instance_name ) ) {}

		public network_cfg_updater( cfg_storage storage )
		{
			_storage = storage;
		}

		public void update_from_previous()
		{
			if( exists() )
			{
				return;			
			}

			int? port = load_previous();
			if( port.HasValue )
			{
				save( port.Value );
			}
		}

		bool exists()
		{
			// A key that cannot be opened or created, or a read that throws, counts as not
			// existing and allows the migration.
			using( registry_key reg_key = _storage.root_key.create() )
			{
				if( null != reg_key )
				{
					try
					{
						object port_number = reg_key.GetValue( "TCP ORB Port" );
						return null != port_number;						
					}
					catch( System.Exception ) {}
				}
			}
			
			return false;
		}

		public int? load_previous()
		{			
			using( registry_key private_root = _storage.private_root_key.open() )
			{
				torrirex.appserver.cfg.legacy.orb_profile_old legacy_profile = 
					torrirex.appserver.cfg.legacy.orb_profile_streaming.load_old_profile_from__ORB_NT_Profile_Kernel( private_root );
				
				// A legacy port of 0 means no port was set, so nothing is migrated.
				if( 0 != legacy_profile.fTCPPortNumber )
				{
					return (int)legacy_profile.fTCPPortNumber;
				}
			}

			return null;
		}

		void save( int tcp_orb_port )
		{
			using( registry_key reg_key = _storage.root_key.create() )
			{
				reg_key.SetValue( "TCP ORB Port", tcp_orb_port);
			}
		}
	}
}
