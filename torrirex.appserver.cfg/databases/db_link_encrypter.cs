/*
 * Converts database link settings between the in-memory form, which holds a plain password, and
 * the stored form, whose password is wrapped in encrypted. When an encrypter is present, the
 * password is encrypted under a key built from server, database and login, and kept as Base64.
 * When the encrypter is null, the password is copied through unchanged. Because the key includes
 * those three fields, a stored link whose server, database or login is edited without
 * re-encrypting can no longer be decrypted.
 */
using System;

using torrirex.utils.encryption;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg.databases
{
	public sealed class db_link_encrypter
	{
		private readonly encrypter _encrypter;

		public db_link_encrypter()
			: this(new dotnet_rc2_tagging_encrypter())
		{
		}

		public db_link_encrypter(encrypter encrypter)
		{
			_encrypter = encrypter;
		}

		public db_link_info decrypt(stored_db_link_info info)
		{
			try
			{

				if (_encrypter == null)
				{
					return new db_link_info()
					{
						name = info.name,
						sql_server = info.sql_server,
						sql_database = info.sql_database,
						sql_login = info.sql_login,
						sql_password = info.sql_password.value,
					};
				}

				var encrypted = info.sql_password;

				string key = make_key(info);
				string decrypted = _encrypter.decrypt(key, Convert.FromBase64String(encrypted.value));
				return new db_link_info()
				{
					name = info.name,
					sql_server = info.sql_server,
					sql_database = info.sql_database,
					sql_login = info.sql_login,
					sql_password = decrypted,
				};
			}
			catch (Exception)
			{
				// Any failure, including bad Base64 or a key that no longer matches, surfaces as
				// this single exception naming the link.
				throw new encrypter_exception(string.Format("The password for the database '{0}' might be corrupted. Please update the configuration.", info.name));
			}

		}

		public stored_db_link_info encrypt(db_link_info info)
		{
			if (_encrypter == null)
			{
				return new stored_db_link_info()
				{
					name = info.name,
					sql_server = info.sql_server,
					sql_database = info.sql_database,
					sql_login = info.sql_login,
					sql_password = new encrypted(info.sql_password),
				};
			}

			string key = make_key(info);
			byte[] encrypted = _encrypter.encrypt(key, info.sql_password);
			var enc = new encrypted(Convert.ToBase64String(encrypted));

			return new stored_db_link_info()
			{
				name = info.name,
				sql_server = info.sql_server,
				sql_database = info.sql_database,
				sql_login = info.sql_login,
				sql_password = enc,
			};
		}

		static private string make_key(db_link_info link)
		{
			// The key has the form server:database:login; for example srv, db and sa give
			// srv:db:sa. Both overloads must keep the same format, or stored passwords stop
			// decrypting.
			return string.Format("{0}:{1}:{2}", link.sql_server, link.sql_database, link.sql_login);
		}

		static private string make_key(stored_db_link_info link)
		{
			return string.Format("{0}:{1}:{2}", link.sql_server, link.sql_database, link.sql_login);
		}
	}
}
