/*
 * Reads legacy ORB network profiles that are stored as binary registry values. registry_streaming
 * turns a named value into a MemoryStream, or into null when the key or the value is missing.
 * orb_profile_streaming parses the streams field by field through legacy_streaming, so the read
 * order must match the stored layout exactly. copy_from carries the fields that both profile forms
 * share from an old profile into a newer one.
 */
using System.IO;
using Microsoft.Win32;

namespace torrirex.appserver.cfg.legacy
{
	/// <summary>
	/// Defaults: TCP service and listening on, port 0, empty domain.
	/// </summary>
	class orb_profile_old
	{
		public long   version;
		public bool   fADSPServiceFlag;
		public bool   fTCPServiceFlag;
		public bool   fADSPShouldListen;
		public bool   fTCPShouldListen;
		public uint    fTCPPortNumber;
		public string fDomainName;
		public orb_profile_old()
		{
			version = 0;
			fADSPServiceFlag = false;
			fTCPServiceFlag = true;
			fADSPShouldListen = false;
			fTCPShouldListen = true;
			fTCPPortNumber = 0;
			fDomainName = "";
		}
	}

	/// <summary>
	/// Defaults differ from the old profile, with TCP listening off and domain "JM".
	/// </summary>
	class orb_profile
	{
		public long version		= 0;
		public long fNetworkTimeout		= 60;
		public long fCheckProxiesInterval		= 120;
		public bool fShouldKeepLog              = true;
		public bool fADSPServiceFlag		= false;
		public bool fTCPServiceFlag 	= true;
		public string fDomainName = "JM";
		public bool fADSPShouldListen = false;
		public bool fTCPShouldListen = false;
		public bool fTCPUseTerminatorSocket = false;
		public uint fTCPPortNumber = 0;
		/// <summary>
		/// Leaves version, timeout, proxy interval, logging and terminator socket at their current
		/// values.
		/// </summary>
		public void copy_from( orb_profile_old v )
		{
			fADSPServiceFlag = v.fADSPServiceFlag;
			fTCPServiceFlag = v.fTCPServiceFlag;
			fADSPShouldListen = v.fADSPShouldListen;
			fTCPShouldListen = v.fTCPShouldListen;
			fDomainName = v.fDomainName;
			fTCPPortNumber = v.fTCPPortNumber;
		}
	}
	
	class orb_profile_streaming
	{	
		static orb_profile from_stream( System.IO.Stream ms )
		{
			orb_profile profile = new orb_profile();
			profile.version = torrirex.utils.legacy_streaming.read_int( ms );
			// A positive first int serves as both the version and the network timeout, and only
			// the interval and the log flag follow it.
			if( profile.version > 0 )
			{
				profile.fNetworkTimeout = profile.version; 
				profile.fCheckProxiesInterval = torrirex.utils.legacy_streaming.read_int( ms );
				profile.fShouldKeepLog = torrirex.utils.legacy_streaming.read_bool( ms );
				
				// skip stored info related to old ports behaviour
			}
			else if( 12 < ms.Length )
			{	
				// This branch runs only when the first int is zero or negative and the stream is
				// longer than 12 bytes. It reads the full port, service and domain layout.
				profile.fNetworkTimeout = torrirex.utils.legacy_streaming.read_int( ms );
				profile.fCheckProxiesInterval = torrirex.utils.legacy_streaming.read_int( ms );
				profile.fShouldKeepLog = torrirex.utils.legacy_streaming.read_bool( ms );
				profile.fTCPServiceFlag = torrirex.utils.legacy_streaming.read_bool( ms );
				profile.fTCPShouldListen = torrirex.utils.legacy_streaming.read_bool( ms );

				profile.fTCPPortNumber = (uint)torrirex.utils.legacy_streaming.read_int( ms );

				profile.fADSPServiceFlag = torrirex.utils.legacy_streaming.read_bool( ms );
				profile.fADSPShouldListen = torrirex.utils.legacy_streaming.read_bool( ms );
				profile.fDomainName = torrirex.utils.legacy_streaming.read_string( ms );
			}

			return profile;
		}
		/// <summary>
		/// A missing value yields a default old profile. In both cases the TCP service flag is
		/// forced to true.
		/// </summary>
		public static orb_profile_old load_old_profile_from__ORB_NT_Profile_Kernel( torrirex.utils.registry_key reg_key )
		{
			using( System.IO.Stream ms = registry_streaming.load( reg_key, "ORB NT Profile Kernel" ) )
			{
				orb_profile_old old_profile = null;
				if( ms != null )
				{
					old_profile = old_profile_from_stream( ms );
				}
				else
				{	
					old_profile = new orb_profile_old();
				}
				
				old_profile.fTCPServiceFlag = true;
				return old_profile;
			}
		}

		/// <summary>
		/// Layout: four bools, the domain string, then the port as an int.
		/// </summary>
		static orb_profile_old old_profile_from_stream( System.IO.Stream ms )
		{
			orb_profile_old profile = new orb_profile_old();
			profile.fADSPServiceFlag = torrirex.utils.legacy_streaming.read_bool( ms );
			profile.fTCPServiceFlag = torrirex.utils.legacy_streaming.read_bool( ms );
			profile.fADSPShouldListen = torrirex.utils.legacy_streaming.read_bool( ms );
			profile.fTCPShouldListen = torrirex.utils.legacy_streaming.read_bool( ms );
			profile.fDomainName = torrirex.utils.legacy_streaming.read_string( ms );
			profile.fTCPPortNumber = (uint)torrirex.utils.legacy_streaming.read_int( ms );
			return profile;
		}
	}


	class registry_streaming
	{
		public static System.IO.Stream load( torrirex.utils.registry_key reg_key, string value_name )
		{
			// Callers check for null, which stands for either a missing key or a missing value.
			if( null == reg_key )
			{
				return null;
			}			
			
			object raw_data = reg_key.GetValue( value_name );
			if( null == raw_data )
			{
				return null;
			}

			// The cast throws when the value is not binary data.
			byte[] data = (byte[])raw_data;
			return new MemoryStream( data );
		}

		public static void save( RegistryKey reg_key, string value_name, byte[] data )
		{
			// Stores the data as a binary value, the same form that load casts back to bytes.
			reg_key.SetValue( value_name, data, RegistryValueKind.Binary );
		}
	}	
}
