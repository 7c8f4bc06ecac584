/*
 * Each method wraps the password in a fresh legacy_password and makes one conversion: plain text
 * to the login or database encoding, or encoded text back to plain.
 */
namespace torrirex.utils.legacy_encrypting {
public static class legacy_login {
	/// <summary>
	/// By default, empty passwords are not encoded.
	/// </summary>
	public static string encrypt_for_login(string uid, string pwd) => encrypt_for_login(uid, pwd, false);
	public static string encrypt_for_login(string uid, string pwd, bool do_encode_empty_too) {
		var lp = legacy_password.make_from_plain_text(pwd);
		return lp.as_encoded_by_length_text(uid, do_encode_empty_too);
	}

	public static string encrypt_for_db(string uid, string pwd) {
		var lp = legacy_password.make_from_plain_text(pwd);
		return lp.as_encoded_text(uid, legacy_password.VersionSig1);
	}

	public static string decrypt(string uid, string pwd) {
		var lp = legacy_password.make_from_encoded_text(uid, pwd);
		return lp.as_plain_text();
	}
}
}
