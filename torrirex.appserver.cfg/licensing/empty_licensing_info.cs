/*
 * Stands in for licensing data when none is available: every member reports nothing, using null
 * dates, zero numbers, empty strings and empty collections. The collections are built anew on each
 * read, so a caller that fills one changes nothing for the next reader.
 */
using System;
using System.Collections.Generic;

using torrirex.appserver.defs;

namespace torrirex.appserver.cfg.licensing
{
	internal class empty_licensing_info : licensing_info
		, licensing_info_base
	{
		//
		// expiration_date
		//
		public DateTime? expiration_date
		{
			get 
			{
				// Null rather than a date, so callers testing HasValue see no expiry at all.
				return null;
			}
		}

		//
		// priority
		//
		public int priority
		{
			get
			{
				return 0;
			}
		}

		//
		// messages
		//
		public string[] messages
		{
			get
			{
				return new string[] { };
			}
		}

		//
		// products
		//
		public string[] products
		{
			get
			{
				return new string[] { };
			}
		}

		//
		// metrics
		//
		public Dictionary<string, int> metrics
		{
			get
			{
				return new Dictionary<string, int>();
			}
		}

		//
		// product_line
		//
		public string product_line
		{
			get
			{
				return "";
			}
		}

		public string product_edition
		{
			get { return ""; }
		}

		//
		// system_instance_id
		//
		public int system_instance_id
		{
			get
			{
				// Zero is the only instance id this object ever reports.
				return 0;
			}
		}

		//
		// customer_id
		//
		public string customer_id
		{
			get
			{
				return "";
			}
		}


		public int? get_metric_value(string metric_id)
		{
			// Every metric id, known or not, yields null, meaning no value.
			return null;
		}


		//
		// customer_name
		//
		public string customer_name
		{
			get
			{
				return "";
			}
		}

		//
		// contact_first_name
		//
		public string contact_first_name
		{
			get
			{
				return "";
			}
		}

		//
		// contact_last_name
		//
		public string contact_last_name
		{
			get
			{
				return "";
			}
		}

		//
		// contact_email
		//
		public string contact_email
		{
			get
			{
				return "";
			}
		}

		//
		// issue_date
		//
		public DateTime issue_date
		{
			get
			{
				// The default DateTime, equal to DateTime.MinValue, because issue_date is not
				// nullable.
				return new DateTime();
			}
		}
		
		//
		// certificate_title
		//
		public string certificate_title
		{
			get
			{
				return "";
			}
		}

		//
		// certificate_description
		//
		public string certificate_description
		{
			get
			{
				return "";
			}
		}
	}
}
