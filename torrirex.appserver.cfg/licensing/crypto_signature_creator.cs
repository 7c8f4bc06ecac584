/*
 * Signs the UTF-8 bytes of a string using the wrapped key's SignData with a SHA-1 hash, and
 * returns the raw signature bytes.
 */
using System.Text;
using System.Security.Cryptography;

using torrirex.appserver.cfg.licensing;

namespace torrirex.appserver.cfg.licensing {
  public class crypto_signature_creator : signature_creator {
    readonly crypto_key _key;

    public crypto_signature_creator(crypto_key key) {
      _key = key;
    }

    public byte[] create_signature(string text) {
      var data = Encoding.UTF8.GetBytes(text);
      return _key.impl.SignData(data, new SHA1CryptoServiceProvider());
    }
  }
}
