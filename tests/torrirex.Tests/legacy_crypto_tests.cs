/*
 * Round-trip tests for the legacy encryption schemes, all keyed on a user name. Login encryption
 * marks short and long passwords with different prefixes. legacy_password tags its encoded text
 * with a version signature. The character-set ciphers pad to a fixed length and reject input that
 * doesn't fit. Decoding with the wrong user or malformed text throws xCryptError.
 */
using System;
using System.Collections.Generic;
using torrirex.utils;
using torrirex.utils.legacy_encrypting;
using Xunit;

namespace torrirex.tests
{
  public class legacy_crypto_tests
  {
    [Fact]
    public void login_passwords_round_trip_in_both_formats()
    {
      string short_one = legacy_login.encrypt_for_login("user", "pw");
      string long_one = legacy_login.encrypt_for_login("user", "a_long_pässword_123");
      // "pw" gets the "#" form and the longer non-ASCII password the "$" form, and both decrypt
      // back.
      Assert.StartsWith("#", short_one);
      Assert.StartsWith("$", long_one);
      Assert.Equal("pw", legacy_login.decrypt("user", short_one));
      Assert.Equal("a_long_pässword_123", legacy_login.decrypt("user", long_one));
      Assert.Equal("pw", legacy_login.decrypt("user", legacy_login.encrypt_for_db("user", "pw")));
      // encrypt_for_db keeps only the first ten characters, so "abcdefghijkl" comes back as
      // "abcdefghij".
      Assert.Equal("abcdefghij", legacy_login.decrypt("user", legacy_login.encrypt_for_db("user", "abcdefghijkl")));
      // Decrypting under another user name throws instead of returning wrong text.
      Assert.Throws<xCryptError>(() => legacy_login.decrypt("other", short_one));
      // An empty password encrypts to an empty string.
      Assert.Equal("", legacy_login.encrypt_for_login("user", ""));
    }

    [Fact]
    public void password_encoded_for_a_user_decrypts_for_that_user()
    {
      string encoded = legacy_password.make_from_plain_text("secret password").as_encoded_text("joe");
      Assert.StartsWith(legacy_password.VersionSig2, encoded);
      Assert.Equal("secret password", legacy_password.make_from_encoded_text("joe", encoded).as_plain_text());
      // Empty encoded text throws, while a default-constructed password reports empty.
      Assert.Throws<xCryptError>(() => legacy_password.make_from_encoded_text("joe", ""));
      Assert.True(new legacy_password().empty);
    }

    [Fact]
    public void character_set_cipher_round_trips_under_its_key()
    {
      // The integer key is derived from the user name.
      int key = new crypter_key_maker("joe").key;
      // With a length of 12 the output is always 12 characters. Input too long to fit, or
      // ciphertext of another length, throws.
      var c3 = new crypter3(crypter_charsets.CRYPTER_SET62, 12);
      string encrypted = c3.Encrypt(key, "abc");
      Assert.Equal(12, encrypted.Length);
      Assert.Equal("abc", c3.Decrypt(key, encrypted));
      Assert.Throws<xCryptError>(() => c3.Encrypt(key, "much too long"));
      Assert.Throws<xCryptError>(() => c3.Decrypt(key, "short"));
      var c = new crypter(crypter_charsets.CRYPTER_SET36);
      // SymToNum undoes NumToSym for index 35, and StrUnrotate undoes StrRotate with the same
      // shift.
      Assert.Equal(35, c.SymToNum(c.NumToSym(35)));
      Assert.Equal("abcde", crypter.StrUnrotate(crypter.StrRotate("abcde", 3), 3));
      var b3 = new byte_crypter3(crypter_charsets.CRYPTER_SET62, 12);
      var data = new List<byte>(new[] { (byte)'x', (byte)'y' });
      // byte_crypter3 gives the same round trip for byte lists.
      Assert.Equal(data, b3.Decrypt(key, b3.Encrypt(key, data)));
    }
  }
}
