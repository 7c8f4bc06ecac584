/*
 * Round-trip tests for the fluent compression API. A compress or decompress chain starts from a
 * source form (string, code-1252 string, base-64, hex, byte array or stream), may pick bzip2 or
 * gzip, and ends in a destination form. Chains that name no algorithm on either side still
 * round-trip, so both sides fall back to the same default. The stream checks also assert that the
 * caller's streams stay open afterwards.
 */
using System.IO;
using System.Text;
using torrirex.utils.compression;
using Xunit;

namespace torrirex.tests
{
  public class compression_tests
  {
    [Fact]
    public void every_source_and_destination_round_trips_with_gzip_and_bzip2()
    {
      // The text has a non-ASCII letter, so both the string path and the code-1252 path must keep
      // it intact.
      string text = "hello hello hello é";
      string b64 = compress.from_string(text).using_bzip2().to_base_64_string();
      Assert.Equal(text, decompress.from_base_64_string(b64).using_bzip2().to_string());
      string hex = compress.from_code_1252_string(text).using_gzip().to_hex_string();
      Assert.Equal(text, decompress.from_hex_string(hex).using_gzip().to_code_1252_string());
      byte[] data = Encoding.UTF8.GetBytes(text);
      var gz = new MemoryStream();
      compress.from_binary_stream(new MemoryStream(data)).to_binary_stream(gz);
      // to_binary_stream leaves the destination stream writable, so the caller still owns and can
      // read it.
      Assert.True(gz.CanWrite);
      Assert.Equal(data, decompress.from_binary_array(gz.ToArray()).to_binary_array());
      string c1252 = compress.from_binary_array(data).to_code_1252_string();
      // An explicit byte[] cast on a decompress chain yields the decompressed bytes.
      Assert.Equal(data, (byte[])decompress.from_code_1252_string(c1252));
      var output = new MemoryStream();
      var packed = new MemoryStream(compress.from_binary_array(data).using_bzip2().to_binary_array());
      decompress.from_binary_stream(packed).using_bzip2().to_binary_stream(output);
      Assert.Equal(data, output.ToArray());
      Assert.True(packed.CanRead && output.CanWrite);
    }

    [Fact]
    public void cast_uses_the_sources_own_string_form()
    {
      string b64 = compress.from_string("abc");
      Assert.Equal("abc", decompress.from_base_64_string(compress.from_base_64_string("YWJj")).to_string());
      // Casting a decompress chain to string gives the result in its source's form, base-64 here
      // and hex on the next line, not plain text.
      Assert.Equal("YWJj", (string)decompress.from_base_64_string(compress.from_string("abc").to_base_64_string()));
      Assert.Equal("616263", (string)decompress.from_hex_string(compress.from_string("abc").to_hex_string()));
      Assert.NotNull(b64);
    }
  }
}
