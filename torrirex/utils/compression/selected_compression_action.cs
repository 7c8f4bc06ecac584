/*
 * Names the two directions of a compression step: compress or decompress.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace torrirex.utils.compression {
  public enum selected_compression_action { compress, decompress }

}
