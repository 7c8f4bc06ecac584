/*
 * Represents signed license certificates and converts them between key/value dictionaries,
 * serialized text and an armored text block. Building from values first fills in default fields,
 * then serializes the values and signs that exact text through a signature_creator. format
 * base64-encodes each certificate's data and signature as data*signature and joins several
 * certificates with '|'. It then wraps the joined content in 68-character lines between padded
 * header and footer lines. parse reverses this: it locates the header and footer, keeps only
 * base64 and delimiter characters, splits the entries and decodes them. Installation dates are
 * mutable fields that start as null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using torrirex.json;

namespace torrirex.appserver.cfg.licensing {
	/// <summary>
	/// Equality compares the id, both installation dates, the data text and the signature bytes,
	/// but not values or certificate_text. The hash uses only the id, which equal certificates
	/// always share.
	/// </summary>
	public sealed class certificate: IEquatable<certificate> {
		/// <summary>
		/// This private marker selects the constructors that take already normalized input, keeping
		/// them apart from the public overloads.
		/// </summary>
		private enum init { normalized }

		private const char signature_delimiter = '*';

		private const char certificate_delimiter = '|';

		public readonly certificate_id id;

		public string customer_id { get { return id.customer_id; } }

		public int instance_id { get { return id.instance_id; } }

		public DateTime issue_date { get { return id.issue_date; } }

		public string product_line { get { return id.product_line; } }

		public int version { get { return id.version; } }

		public DateTime? installation_date;

		public DateTime? last_installation_date;

		public readonly IDictionary<string, object> values;

		public readonly string data;

		public readonly byte[] signature;

		public readonly string certificate_text;

		/// <summary>
		/// The text is deserialized and then passed through the dictionary constructor, so it is
		/// normalized, reserialized and signed anew.
		/// </summary>
		public certificate(string data, signature_creator signature_creator)
			: this(deserialize(data), signature_creator) {
		}

		/// <summary>
		/// The values are normalized and serialized, and then deserialized again in the private
		/// constructor. As a result, values holds the serializer's round-tripped form of exactly
		/// the text that gets signed.
		/// </summary>
		public certificate(IDictionary<string, object> values, signature_creator signature_creator)
			: this(init.normalized, serialize(normalize_values(values)), signature_creator) {
		}


		/// <summary>
		/// The label "installed" shows last_installation_date and "first in system" shows
		/// installation_date, following the placeholder indices.
		/// </summary>
		public override string ToString() {
			return string.Format("{0}, installed:{2}, first in system: {1}. {3}", id, installation_date, last_installation_date, certificate_text);
		}

		public bool Equals(certificate other) {
			if (other == null)
				return false;
			if (!Equals(id, other.id)) return false;
			if (!Equals(installation_date, other.installation_date)) return false;
			if (!Equals(last_installation_date, other.last_installation_date)) return false;
			if (!Equals(data, other.data)) return false;
			if (!Equals(signature.Length, other.signature.Length)) return false;
			for (int i = 0; i < signature.Length; i++)
				if (!Equals(signature[i], other.signature[i])) return false;
			return true;
		}

		public override bool Equals(object obj) {
			return ReferenceEquals(this, obj) || Equals(obj as certificate);
		}

		public override int GetHashCode() {
			return id.GetHashCode();
		}

		private certificate(init normalized, string data, signature_creator signature_creator)
			: this(normalized, deserialize(data), data, signature_creator) {
		}

		/// <summary>
		/// The signature is created over the exact serialized data string that is stored in data.
		/// </summary>
		private certificate(init normalized, IDictionary<string, object> values, string data, signature_creator signature_creator)
			: this(normalized, null, values, data, signature_creator.create_signature(data)) {
		}

		/// <summary>
		/// A null certificate_text is replaced by the armored block for this single certificate,
		/// while parse passes in the raw encoded entry. Errors raised while building the id are
		/// rethrown as format_error.
		/// </summary>
		private certificate(init normalized, string certificate_text, IDictionary<string, object> values, string data, byte[] signature) {
			try {
				this.id = new certificate_id(new jsobj(values, string.Empty));
			} catch ( error e ) {
				throw new format_error(e, "Failed to parse certificate text.");
			}

			this.values = values;
			this.data = data;
			this.signature = signature;
			this.certificate_text = certificate_text ?? format(this);

			this.installation_date = null;
			this.last_installation_date = null;
		}


		public static string format(params certificate[] certificates) {
			return format((IEnumerable<certificate>)certificates);
		}

		/// <summary>
		/// For example, two certificates become "d1*s1|d2*s2". Content of 150 characters then
		/// splits into lines of 68, 68 and 14 characters. An empty sequence yields only the header
		/// and footer lines.
		/// </summary>
		public static string format(IEnumerable<certificate> certificates) {
			var content_buffer = new StringBuilder();
			foreach ( var certificate in certificates ) {
				if ( content_buffer.Length > 0 )
					content_buffer.Append(certificate_delimiter);
				var encoded_data = Convert.ToBase64String(Encoding.UTF8.GetBytes(certificate.data));
				var encoded_signature = Convert.ToBase64String(certificate.signature);
				content_buffer.Append(encoded_data);
				content_buffer.Append(signature_delimiter);
				content_buffer.Append(encoded_signature);
			}

			const string header = @"----- BEGIN ObvaZo License Certificate -----";
			const string footer = @"----- END ObvaZo License Certificate -----";
			const int content_length = 68;

			var result_buffer = new StringBuilder();
			result_buffer.AppendLine(header.PadRight(content_length, '-'));
			for ( int offset = 0; offset < content_buffer.Length; offset += content_length ) {
				var length = content_buffer.Length - offset;
				var portion_length = length < content_length ? length : content_length;
				result_buffer.AppendLine(content_buffer.ToString(offset, portion_length));
			}
			result_buffer.AppendLine(footer.PadRight(content_length, '-'));
			return result_buffer.ToString();
		}

		/// <summary>
		/// Takes the text between the header and footer when both are found in that order.
		/// Otherwise it searches for the first data*signature match, starting after the header if
		/// the header comes first and ending at the footer if one follows that start. Finally it
		/// drops every character other than base64 characters and the two delimiters, including
		/// line breaks.
		/// </summary>
		private static string all_encoded_content(string certificate_text) {
			int? header_end = null;
			var header = begin_rx.Match(certificate_text);
			var header_group = header.Groups[0];
			if ( header_group.Success )
				header_end = header_group.Index + header_group.Length;

			int? footer_start = null;
			var footer = end_rx.Match(certificate_text);
			var footer_group = footer.Groups[0];
			if ( footer_group.Success )
				footer_start = footer_group.Index;

			string certificates_text;
			if ( header_end != null && footer_start != null && footer_start > header_end ) {
				certificates_text = certificate_text.Substring((int)header_end, (int)(footer_start - header_end));
			} else {
				var st = header_end != null && (footer_start == null || header_end < footer_start) ? (int)header_end : 0;
				var len = footer_start != null && footer_start > st ? (int)footer_start - st : certificate_text.Length - st;
				var m = certificate_rx.Match(certificate_text, st, len);
				var g = m.Groups[0];
				if ( !g.Success )
					throw new format_error(@"Incorrect certificate format.");
				certificates_text = g.Value;
			}


			var content_buffer = new StringBuilder(certificates_text.Length);
			foreach ( var c in certificates_text.ToCharArray() ) {
				if ( c >= 'A' && c <= 'Z' ||
					 c >= 'a' && c <= 'z' ||
					 c >= '0' && c <= '9' ||
					 c == '+' || c == '/' || c == '=' ||
					 c == signature_delimiter || c == certificate_delimiter)
					content_buffer.Append(c);
			}

			return content_buffer.ToString();
		}

		/// <summary>
		/// Empty pieces are skipped, so a trailing or doubled '|' adds no certificate.
		/// </summary>
		private static IEnumerable<string> encoded_certificate_contents(string encoded_content) {
			var encoded_certificates = encoded_content.Split(certificate_delimiter);
			foreach ( var encoded_certificate in encoded_certificates ) {
				if ( encoded_certificate == "" )
					continue;
				yield return encoded_certificate;
			}
		}

		/// <summary>
		/// Input made only of whitespace is rejected with format_error before any decoding happens.
		/// </summary>
		public static certificate[] parse(string certificate_text) {
			if ( certificate_text.Trim().Length == 0 )
				throw new format_error(@"Certificate is empty.");
			var result = new List<certificate>();

			var encoded_content = all_encoded_content(certificate_text);

			foreach ( var encoded_certificate in encoded_certificate_contents(encoded_content) ) {
				// The entry splits at the first '*' only; with no '*' the signature is null and
				// decodes to an empty byte array.
				var encoded_certificate_parts = encoded_certificate.Split(new[] { signature_delimiter }, 2);
				var encoded_data = encoded_certificate_parts[0];
				var encoded_signature = encoded_certificate_parts.Length >= 2 ? encoded_certificate_parts[1] : null;

				string data;
				try {
					data = Encoding.UTF8.GetString(Convert.FromBase64String(encoded_data));
				} catch ( Exception e ) {
					throw new encoding_error(e, @"Failed to decode certificate text.");
				}

				byte[] signature;
				try {
					signature = encoded_signature != null ? Convert.FromBase64String(encoded_signature) : new byte[] { };
				} catch ( Exception e ) {
					throw new encoding_error(e, @"Failed to decode certificate signature.");
				}

				// The raw encoded entry is kept as certificate_text, and the decoded signature
				// bytes are stored as they are, with no signature_creator involved.
				result.Add(new certificate(init.normalized, encoded_certificate, normalize_values(deserialize(data)), data, signature));
			}

			return result.ToArray();
		}


		/// <summary>
		/// The match covers "BEGIN", the rest of the header text and its trailing dash runs and
		/// whitespace, so its end marks where the content starts.
		/// </summary>
		private static readonly Regex begin_rx =
			new Regex(@"BEGIN[^-]*(-+\s*)+", RegexOptions.Singleline | RegexOptions.Multiline);

		/// <summary>
		/// The match starts at the dash run just before "END", so its index marks where the content
		/// stops.
		/// </summary>
		private static readonly Regex end_rx =
			new Regex(@"-[-\s]*END", RegexOptions.Singleline | RegexOptions.Multiline);

		/// <summary>
		/// Matches one data*signature pair in which neither part contains '*' or '-'.
		/// </summary>
		private static readonly Regex certificate_rx =
			new Regex(@"([^*-]+)[*]([^*-]+)", RegexOptions.Singleline | RegexOptions.Multiline);

		/// <summary>
		/// Works on a shallow copy, so top-level defaults never touch the caller's dictionary, but
		/// a nested expiration dictionary is changed in place. A missing version becomes 163. The
		/// product line key depends on the version: an int above 161 uses "product line", so a
		/// version of 161, or one not stored as int, uses "products line".
		/// </summary>
		private static IDictionary<string, object> normalize_values(IDictionary<string, object> values) {
			var normal_values = new Dictionary<string, object>(values);
			if ( !normal_values.ContainsKey("version") )
				normal_values["version"] = 163;
			if ( !normal_values.ContainsKey("customer id") )
				normal_values["customer id"] = 0;
			if ( !normal_values.ContainsKey("instance id") )
				normal_values["instance id"] = 0;
			object issue_date;
			if ( !normal_values.TryGetValue("issue date", out issue_date) )
				issue_date = null;
			normal_values["issue date"] = normalize_issue_date(try_parse_date_time(issue_date));
			var product_line_key = normal_values["version"] is int && (int)normal_values["version"] > 161 ? "product line" : "products line";
			if ( !normal_values.ContainsKey(product_line_key) )
				normal_values[product_line_key] = "";
			if ( !normal_values.ContainsKey("products") )
				normal_values["products"] = new string[] { };
			if ( !normal_values.ContainsKey("licenses") )
				normal_values["licenses"] = new string[] { };

			object expiration_obj;
			if ( normal_values.TryGetValue("expiration", out expiration_obj) ) {
				var expiration = expiration_obj as IDictionary<string, object>;
				object expiration_date_obj;
				if ( expiration != null && expiration.TryGetValue("date", out expiration_date_obj) ) {
					var expiration_date = try_parse_date_time(expiration_date_obj);
					if ( expiration_date == null )
						throw new ArgumentException(string.Format("Cannot parse expiration date {0}.", expiration_date_obj), "values");
					expiration["date"] = normalize_expiration_date(expiration_date.Value);
				}
			}
			return normal_values;
		}

		/// <summary>
		/// A missing date becomes the current UTC time and a Local date is converted to UTC. An
		/// Unspecified date is relabeled as UTC without any shift, and a UTC date is kept as it is.
		/// </summary>
		private static DateTime normalize_issue_date(DateTime? arg) {
			var dt = arg ?? DateTime.UtcNow;
			return dt.Kind != DateTimeKind.Local ? dt.Kind != DateTimeKind.Unspecified ? dt : DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt.ToUniversalTime();
		}

		/// <summary>
		/// Keeps the tick count and only relabels the date as UTC, so Local or Unspecified inputs
		/// are not shifted.
		/// </summary>
		private static DateTime normalize_expiration_date(DateTime dt) {
			return new DateTime(dt.Ticks, DateTimeKind.Utc);
		}

		/// <summary>
		/// A DateTime is returned as it is. Other values go through Convert.ToDateTime, and any
		/// conversion failure gives null.
		/// </summary>
		private static DateTime? try_parse_date_time(object obj) {
			if ( obj == null )
				return null;
			if ( obj is DateTime )
				return (DateTime)obj;
			try {
				return Convert.ToDateTime(obj);
			} catch ( Exception ) {
				return null;
			}
		}

		private static string serialize(IDictionary<string, object> values) {
			return new serializer().serialize(values);
		}

		/// <summary>
		/// Any serializer failure is wrapped in format_error, so callers handle a single exception
		/// type for malformed text.
		/// </summary>
		private static IDictionary<string, object> deserialize(string text) {
			try {
				return new serializer().deserialize<IDictionary<string, object>>(text);
			} catch (Exception e) {
				throw new format_error(e, "Failed to parse certificate text.");
			}
		}
	}
}
