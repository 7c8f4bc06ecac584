/*
 * Moves database link definitions from older configuration formats into the current
 * databases_cfg_storage. Each public entry point builds a db_links_reader and passes it to
 * update_from. The reader is either previous_db_links, which parses binary blobs kept in registry
 * values, or db_links_v1, which reads one registry subkey per link. update_from backs up the
 * current links under a timestamped key, removes them, and then adds each read link after
 * encrypting it with the current storage's encrypter. When the read returns no links, the current
 * storage is left untouched.
 */
using System;

namespace torrirex.appserver.cfg.databases.legacy
{
    
	public class databases_cfg_storage_updater
	{
		/// <summary>
		/// Gives the registry key locations that the legacy readers and the backup key are built
		/// from.
		/// </summary>
		readonly cfg_storage			_storage;
		/// <summary>
		/// Target storage, which is backed up, cleared and refilled by update_from.
		/// </summary>
		readonly databases_cfg_storage	_current_dbs_storage;
		
		/// <summary>
		/// Builds a cfg_storage for the instance and then a databases_cfg_storage that uses its
		/// default encrypter.
		/// </summary>
		public databases_cfg_storage_updater( string instance_name )
			: this( new cfg_storage( instance_name ) )
		{
		}

		public databases_cfg_storage_updater( cfg_storage storage )
			: this( storage, new databases_cfg_storage( storage ) )
		{			
		}

		/// <summary>
		/// Same chain, except that new links are encrypted with the given encrypter before they are
		/// stored.
		/// </summary>
		public databases_cfg_storage_updater( cfg_storage storage, db_link_encrypter current_encrypter )
			: this( storage, new databases_cfg_storage( storage, current_encrypter ) )
		{			
		}

		/// <summary>
		/// Every public constructor ends here, so both fields always refer to the same cfg_storage.
		/// </summary>
		databases_cfg_storage_updater( cfg_storage storage, databases_cfg_storage databases_cfg_storage )
		{
			_storage = storage;
			_current_dbs_storage = databases_cfg_storage;
		}

		public void update_from_previous()
		{
			update_from( new previous_db_links( _storage ) );			
		}

		public void update_from_v1()
		{	
			update_from( new db_links_v1( new locations( _storage.db_links_key_v1 ) ) );
		}

		/// <summary>
		/// Migrates from v1 only when the current storage has no link names, so existing links are
		/// never replaced through this entry point.
		/// </summary>
		public void create_from_v1_if_does_not_exists()
		{
			string[] db_link_names = _current_dbs_storage.db_link_names();
			if( 0 == db_link_names.Length )
			{
				update_from( new db_links_v1( new locations( _storage.db_links_key_v1 ) ) );
			}			
		}

		void update_from( db_links_reader dbs_reader )
		{
			db_link_info[] dbs = dbs_reader.read();
			// Returning before the backup and removal means an empty or unreadable legacy source
			// cannot wipe out the current links.
			if( 0 >= dbs.Length )
			{
				return;
			}

			DateTime now = DateTime.Now;
			// Date and time parts are not zero padded, so 9:05:07 on day 3 of month 4 gives
			// ".<year>-4-3.9-5-7". It uses local time, and two runs within the same second produce
			// the same suffix.
			string key_extension = string.Format( ".{0}-{1}-{2}.{3}-{4}-{5}"
				, now.Year, now.Month, now.Day,  now.Hour, now.Minute, now.Second );
			
			locations backup_locations = new locations( _storage.db_links_key_backup( key_extension ) );
			// The backup runs before remove so that the replaced links can still be recovered.
			_current_dbs_storage.backup( backup_locations );

			_current_dbs_storage.remove();

			foreach (db_link_info info in dbs)
			{
				// Readers return plaintext passwords, so each link is re-encrypted with the
				// current storage's encrypter before add.
				_current_dbs_storage.add( _current_dbs_storage.encrypt( info ) );
			}
		}				
	}

	/// <summary>
	/// Yields links with decrypted passwords, and an empty array when nothing usable is found.
	/// </summary>
	internal interface db_links_reader
	{
		db_link_info[] read();
	}

	/// <summary>
	/// Reads links from the v1 registry layout, one subkey per link named after it, with Server,
	/// Database, Login and Password values.
	/// </summary>
	internal sealed class db_links_v1 : db_links_reader
	{
		readonly locations            _locations;
		readonly db_link_encrypter    _encrypter;

		public db_links_v1( locations locations )
		{
			_locations = locations;
			// Always decrypts with its own ARC4 tagging encrypter, whichever encrypter the updater
			// was given.
			_encrypter = new db_link_encrypter( new torrirex.appserver.cfg.databases.legacy.cli_arc4_tagging_cryptor() );
		}
		
		public db_link_info[] read()
		{
			System.Collections.Generic.List< db_link_info > db_links = new System.Collections.Generic.List< db_link_info >();
			string[] db_link_names = this.db_link_names();
			foreach( string name in db_link_names )
			{
				// Any exception affects only this link, which is skipped while the remaining links
				// are still read.
				try
				{
					stored_db_link_info? db_link = stored_db_link( name );
					if( db_link.HasValue )
					{
						db_links.Add( _encrypter.decrypt( db_link.Value ) );	
					}					
				}
				catch( System.Exception )
				{	
					; // ignore
				}
			}

			return db_links.ToArray();
		}

		string[] db_link_names()
		{
			// When the links key cannot be opened, the method falls through to an empty name list.
			using ( torrirex.utils.registry_key links_key = _locations.links_key.open() )
			{
				if( null != links_key )
				{					
					return links_key.GetSubKeyNames();
				}
			}
			return new string [] {};
		}

		stored_db_link_info? stored_db_link( string name )
		{		
			// Returning null makes read skip the name rather than fail.
			if ( false == _locations.exists )
			{
				return null;
			}
		
			using( torrirex.utils.registry_key db_key = _locations.link_key( name ).open() )
			{
				stored_db_link_info link = new stored_db_link_info();
				link.name = name;
				// Missing values read as empty strings. A non-string value makes the cast throw,
				// and read then drops the link.
				link.sql_server = (string)db_key.GetValue( "Server", "" );
				link.sql_database = (string)db_key.GetValue( "Database", "" );
				link.sql_login = (string)db_key.GetValue( "Login", "" );
				// The password stays wrapped as encrypted until read passes the link through
				// decrypt.
				link.sql_password = new encrypted( (string) db_key.GetValue( "Password", "" ) );

				return link;
			}			
		}
	}

	/// <summary>
	/// Reads links from binary registry blobs. It tries "db_links_2550" under the root key in the
	/// v2 layout first, then "Services 1.2.001" under the private root in the v1 layout, and the
	/// first value found wins.
	/// </summary>
	internal sealed class previous_db_links : db_links_reader
	{
		/// <summary>
		/// The first int of a v2 blob must equal this marker, otherwise the blob yields no links.
		/// </summary>
		const int k_version_sign  = 0x23232323;
		const int k_current_version = 2;

		readonly cfg_storage _storage;
			
		public previous_db_links( cfg_storage storage )
		{
			_storage = storage;
		}
		
		public db_link_info[] read()
		{			
			using( torrirex.utils.registry_key reg_key = _storage.root_key.open() )
			using( System.IO.Stream ms = torrirex.appserver.cfg.legacy.registry_streaming.load( reg_key, "db_links_2550" ) )
			{			
				if( ms != null )
					return read_all_v2( ms );
			}

			using( torrirex.utils.registry_key reg_key = _storage.private_root_key.open() )
			using( System.IO.Stream ms = torrirex.appserver.cfg.legacy.registry_streaming.load( reg_key, "Services 1.2.001" ) )
			{			
				if (ms != null )
					return read_all_v1( ms );
			}

			return new db_link_info[] {};
		}
	
		static db_link_info[] read_all_v2( System.IO.Stream ms )
		{			
			int version_sign = torrirex.utils.legacy_streaming.read_int( ms );

			if( k_version_sign != version_sign )
			{
				return new db_link_info[] {};
			}

			int version = torrirex.utils.legacy_streaming.read_int( ms );
			// Versions up to 2 are parsed and any newer version yields no links. Layout: marker,
			// version, link count, then the link records.
			if( k_current_version < version )
			{
				return new db_link_info[] {};
			}

			int count_of_links = torrirex.utils.legacy_streaming.read_int( ms );
		
			db_link_info[] links = new db_link_info[ count_of_links ];
			for( int i=0 ; i<links.Length ; ++i )
			{
				links[i] = read_link_v2( ms, version );
			}

			return links;
		}

		static db_link_info read_link_v2( System.IO.Stream ms, int version )
		{
			db_link_info link = new db_link_info();
			link.name        = torrirex.utils.legacy_streaming.read_string( ms );
			link.sql_server  = torrirex.utils.legacy_streaming.read_string( ms );
			link.sql_database= torrirex.utils.legacy_streaming.read_string( ms );
			link.sql_login   = torrirex.utils.legacy_streaming.read_string( ms );

			// Below version 2 the password is a plain string. From version 2 it is a blob, and the
			// server, database and login must be read first because they form its key.
			if( version < 2 )
			{
				link.sql_password = torrirex.utils.legacy_streaming.read_string( ms );
			}
			else
			{
				byte[] enc_pswd = torrirex.utils.legacy_streaming.read_blob( ms );
				// For example, server "srv", database "db" and login "sa" give the ARC4 key
				// "srv:db:sa".
				link.sql_password = cryptor_v2.decrypt( link.sql_server, link.sql_database, link.sql_login, enc_pswd );
			}
		
			return link;
		}
			
		/// <summary>
		/// v1 layout: a version that must be exactly 1, a link count, then records holding name,
		/// data source name, login, password and one trailing string.
		/// </summary>
		db_link_info[] read_all_v1( System.IO.Stream ms )
		{			
			int version = torrirex.utils.legacy_streaming.read_int( ms );

			if( 1 != version )
			{
				return new db_link_info[] {};
			}

			int count_of_links = torrirex.utils.legacy_streaming.read_int( ms );

			db_link_info[] links = new db_link_info[ count_of_links ];
			for( int i=0 ; i<links.Length ; ++i )
			{
				links[i] = read_link_v1( ms );
			}

			return links;
		}

		db_link_info read_link_v1( System.IO.Stream ms )
		{
			db_link_info link = new db_link_info();
			link.name        = torrirex.utils.legacy_streaming.read_string( ms );
			
			string dsn = torrirex.utils.legacy_streaming.read_string( ms );
			// The record stores only a data source name, so server and database are looked up in
			// that source's ODBC registry key.
			fill_sql_server_and_database_from_dsn( ref link, dsn );

			link.sql_login            = torrirex.utils.legacy_streaming.read_string( ms );
			link.sql_password         = torrirex.utils.legacy_streaming.read_string( ms );

			// Reading and discarding the trailing string keeps the stream positioned at the start
			// of the next record.
			torrirex.utils.legacy_streaming.read_string( ms );

			return link;
		}

		/// <summary>
		/// When the key is missing or a read throws, server becomes "" and database becomes
		/// "unknown data source (name)". When only the Server value is absent, server becomes ".".
		/// </summary>
		void fill_sql_server_and_database_from_dsn( ref db_link_info link, string dsn )
		{
			string server   = "";
			string database = "";
			bool   dsn_existed = false;
			using( torrirex.utils.registry_key odbc_key = _storage.odbc_key.subkey( dsn ).open() )
			{
				if( null != odbc_key )
				{
					try
					{
						database = (string)odbc_key.GetValue( "Database", "" );
						server = (string)odbc_key.GetValue( "Server", "." );
						// Set only after both values have been read without an exception.
						dsn_existed = true;
					}
					catch( System.Exception ) {}
				}
			}
			
			link.sql_server  = (dsn_existed) ? server : "";
			link.sql_database= (dsn_existed) ? database : string.Format( "unknown data source ({0})", dsn );
		}


		/// <summary>
		/// ARC4 with an ASCII key in the form "server:database:login". The password text is also
		/// converted as ASCII.
		/// </summary>
		class cryptor_v2
		{
			public static byte[] encrypt( string server, string database, string user_name, string pswd )
			{
				string key = make_key( server, database, user_name );
				return torrirex.crypto.cli.arc4.encrypt( System.Text.Encoding.ASCII.GetBytes( key ), System.Text.Encoding.ASCII.GetBytes( pswd ) );
			}

			public static string decrypt( string server, string database, string user_name, byte[] pswd )
			{
				string key = make_key( server, database, user_name );
				byte[] data = torrirex.crypto.cli.arc4.decrypt( System.Text.Encoding.ASCII.GetBytes( key ), pswd );				
				return System.Text.Encoding.ASCII.GetString( data );
			}

			static string make_key( string server, string database, string user_name )
			{
				return string.Format( "{0}:{1}:{2}", server, database, user_name );
			}
		}
	}

	/// <summary>
	/// Passes an ARC4 encrypter to tagging_encrypter, which db_links_v1 uses to decrypt v1
	/// passwords.
	/// </summary>
	internal sealed class cli_arc4_tagging_cryptor : torrirex.utils.encryption.tagging_encrypter
	{
		public cli_arc4_tagging_cryptor() : base( new cli_arc4_encrypter() ){}

		class cli_arc4_encrypter : torrirex.utils.encryption.encrypter
		{
			public override byte[] encrypt( string key, string v )
			{				
				// Both the key and the value are converted to bytes as ASCII before ARC4 is
				// applied.
				return torrirex.crypto.cli.arc4.encrypt( System.Text.Encoding.ASCII.GetBytes( key ), System.Text.Encoding.ASCII.GetBytes( v ) );
			}

			public override string decrypt( string key, byte[] v )
			{				
				byte[] data = torrirex.crypto.cli.arc4.decrypt( System.Text.Encoding.ASCII.GetBytes( key ), v );
				return System.Text.Encoding.ASCII.GetString( data );
			}
		}
	}
}
