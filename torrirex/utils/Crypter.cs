using System;

namespace torrirex.utils
{
	/// <summary>
	/// Data crypter.
	/// </summary>
	public class crypter
	{
		#region Public and other stuff

		public crypter(string charset)
		{
			charset_ = charset;
			modulo_ = charset_.Length;
			if (modulo_ == 0)
				throw new xCryptError();
		}

		public int SymToNum(char sym)
		{
			int num = charset_.IndexOf(sym);
			if (num == -1)
				throw new xCryptError();
			return num;
		}

		public char NumToSym(int aNum)
		{
			if (aNum < 0 || modulo_ <= aNum)
				throw new xCryptError();
			return charset_[aNum];
		}

		public string NumToString(int aNum, int aLength, int aModulo)
		{
			if (aNum < 0)
				throw new xCryptError();
			if (aModulo == 0)
				aModulo = modulo_;
			char[] data = new char[40];
			int actual_length = 0;
			while ((aLength > 0) ? (actual_length < aLength) : (aNum != 0))
			{
				data[actual_length] = NumToSym(aNum % aModulo);
				aNum = aNum / aModulo;
				++actual_length;
			}
			if (actual_length == 0)
				return new string(charset_[0], 1);
			char[] reversed_data = new char[actual_length];
			for (int i = 1; i <= actual_length; ++i)
				reversed_data[i - 1] = data[actual_length - i];
			return new string(reversed_data);
		}

		public long StringToNum(string aString, int aModulo)
		{
			if (aModulo == 0)
				aModulo = modulo_;
			long aNum = 0;
			for (int i = 0; i < aString.Length; ++i)
				aNum = aNum * aModulo + SymToNum(aString[i]);
			return aNum;
		}

		public static string StrRotate(string str, int factor)
		{
			char[] chars = new char[str.Length];
			if (factor < 0)
				factor -= str.Length;
			for (int i = 0; i < str.Length; ++i)
			{
				int original_index = factor >= 0 ? factor + i : - factor - i;
				chars[i] = str[original_index % str.Length];
			}
			return new string(chars);
		}

		public static string StrUnrotate(string str, int factor)
		{
			char[] chars = new char[str.Length];
			if (factor < 0)
				factor -= str.Length;
			for (int i = 0; i < str.Length; ++i)
			{
				int original_index = factor >= 0 ? factor + i : -factor -i;
				chars[original_index % str.Length] = str[i];
			}
			return new string(chars);
		}

		#endregion

		#region Data members

		string charset_;
		int modulo_;

		#endregion
	}

	/// <summary>
	/// Character sets for the crypters.
	/// </summary>
	public class crypter_charsets
	{
		#region Public and other stuff

		public const string CRYPTER_NUM = "0123456789";
		public const string CRYPTER_UPCASE = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		public const string CRYPTER_LOWCASE = "abcdefghjiklmnopqrstuvwxyz";
		public const string CRYPTER_ALPHA = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghjiklmnopqrstuvwxyz";
		public const string CRYPTER_SET36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		public const string CRYPTER_SET62 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghjiklmnopqrstuvwxyz";
		public const string CRYPTER_SET34 = "123456789QWERTYUIPASDFGHJKLZXCVBNM";
		public const string CRYPTER_SET64 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghjiklmnopqrstuvwxyz@%";

		#endregion
	}

	///<summary>
	///Implements a symmetric data crypter.
	///Makes a pseudorandom garbage non-repeating strings, that may
	///not be easily retrieved without the key.
	///The crypter class is just a proto-level helper.
	///It does not provide any encoding, however, the result may
	///be added to URL as is.Please, note! The converter class
	///is initialized by a charset string, that becomes a list
	///of allowed characters in the encoded data. Please, do remember
	///these rules for the strings encoded by this proto-level algorithm.
	///Use 64-bit character set as much as possible.
	///Do not use '-' in your set- this char is used in the error
	///correction algorithm.
	///</summary>
	public class crypter3
	{
		#region Public and other stuff

		public crypter3(string charset, int out_len)
		{
			charset_ = charset;
			out_len_ = out_len;
			if (out_len_ < 3)
				throw new xCryptError();
			modulo_ = charset_.Length;
			if (modulo_ < 8)
				throw new xCryptError();
			least_base_ = modulo_ * 3 / 5;
			most_base_ = modulo_ * 4 / 5;
		}

		public string Encrypt(int aKey, string decrypted)
		{
			if (decrypted.Length > out_len_ - 2)
				throw new xCryptError();

			crypter c = new crypter(charset_);

			// stage1 - join two parts of source string with the output length byte
			// put the leading part 
			string stage1 = new string(c.NumToSym(decrypted.Length), 1);  //  L
			// put the source string itself
			stage1 += decrypted;                                          // LSSS...SSS
			// stuff the output string by garbage
			int current_length = stage1.Length;
			int increment = 1;
			while (current_length < out_len_ - 1)
			{
				stage1 += c.NumToSym(increment % modulo_);
				++current_length;
				increment += out_len_ - current_length;
			}

			// stage1.5 - count identity base for the string 
			int base1 = most_base_ - f1(stage1) % (most_base_ - least_base_ + 1);

			// stage2 - generate pseudorandom string for addition
			string stage2 = c.NumToString(aKey, 0, base1);
			// add the shift flag byte
			int shift = f3(stage2);
			stage2 = crypter.StrRotate(stage2, shift);

			// stage3 - summator!
			// stage1 + stage2
			char [] chars = stage1.ToCharArray();
			for (int i = 0; i < stage1.Length; ++i)
				chars[i] = c.NumToSym((c.SymToNum(stage1[i]) + c.SymToNum(stage2[i % stage2.Length])) % modulo_); 

			// stage4 - join the result with control byte: clean byte
			// add the leading byte: clean signal
			string stage4 = new string(c.NumToSym(base1), 1) + new string(chars);
			
			// stage5- low level return to ANSI
			// add the control byte: attempt to determine original value
			int attempt = f2(stage4);
			return crypter.StrRotate(stage4, - attempt);
		}

		public string Decrypt(int aKey, string encrypted)
		{
			if (encrypted.Length != out_len_)
				throw new xCryptError();

			crypter c = new crypter(charset_);
			// stage3 - low-level ANSI conversion
			// extract and strip the control byte
			int attempt = f2(encrypted);
			string stage3 = crypter.StrUnrotate(encrypted, - attempt);

			// stage2 - compare result with the clean flag
			// extract the leading byte: clean signal
			int clean = c.SymToNum(stage3[0]);
			// restore the string to be subtracted
			string stage2 = c.NumToString(aKey, 0, clean);
			int shift = f3(stage2);
			stage2 = crypter.StrRotate(stage2, shift);

			// stage1 - do the substraction
			// extract the rest, except the leading byte
			string stage1 = stage3.Substring(1);
			char[] chars = stage1.ToCharArray();
			// substract stage2 from the rest
			for (int i = 0; i < chars.Length; ++i)
				chars[i] = c.NumToSym((modulo_+ c.SymToNum(stage1[i]) - c.SymToNum(stage2[i % stage2.Length])) % modulo_);
			// determine base to fall back
			int original = most_base_ - f1(new string(chars)) % (most_base_ - least_base_ + 1); 
			if (clean != original)
				throw new xCryptError();
			
			// stage0 - extract original string from the mix
			// extract the string length from the pure
			int str_len = c.SymToNum(chars[0]);
			if (str_len >= chars.Length)
				throw new xCryptError();
			// decrypt text
			return new string(chars).Substring(1, str_len);
		}

		#endregion
		#region Implementation

		static int f1(string str)
		{
			int result = 0;
			for (int i = 0; i < str.Length; ++i)
				result += str[i] * (i + 1);
			return result;
		}

		static int f2(string str)
		{
			int result = 0;
			for (int i = 0; i < str.Length; ++i)
				result += str[i];
			return result;
		}

		static int f3(string str)
		{
			int result = 0;
			for (int i = 0; i < str.Length; ++i)
				result += str[i] * ((i % 3) + 1);
			return result;
		}

		#endregion
		#region Data members

		string charset_;
		int out_len_;
		int modulo_;
		int least_base_;
		int most_base_;

		#endregion
	}

	/// <summary>
	/// Crypter exception.
	/// </summary>
	public class xCryptError : Exception
	{
		public xCryptError()
		{
		}
	}

	/// <summary>
	/// Makes an authentication string into a crypter3 key value.
	/// </summary>
	public class crypter_key_maker
	{
		#region Public and other stuff

		public crypter_key_maker(string aKey)
		{
			string userkey = aKey.Substring(0, Math.Min(aKey.Length, 10));
			int hash = 0;
			for (int i = 0; i < userkey.Length; ++i)
				hash = hash * 7 + (userkey[i] % 19);
			key_ = 12456787 + (hash % 17) * 1000 + (hash % 29) * 10;
		}

		public int key
		{
			get { return key_; }
		}

		#endregion
		#region Data members

		int key_;

		#endregion
	}

}
