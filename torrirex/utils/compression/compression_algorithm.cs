/*
 * Compresses or decompresses data between a source and a destination stream, using gzip or bzip2
 * from SharpZipLib. Each concrete algorithm wraps a stream in a compressing writer or a
 * decompressing reader and passes it to shared base helpers that move the data. Both directions
 * hold the whole payload in memory as one byte array. Neither direction closes the underlying
 * source or destination stream.
 */
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;

namespace torrirex.utils.compression
{
    public abstract class compression_algorithm
    {
        internal abstract void compress(compression_source source, compression_destination destination);
        internal abstract void decompress(compression_source source, compression_destination destination);

        /// <summary>
        /// Reads the entire uncompressed source into memory, then writes it through the compressing
        /// stream. Finishing the compressed output is left to the caller, which disposes that
        /// stream.
        /// </summary>
        protected void compress_(Stream compression_stream, compression_source source, compression_destination destination)
        {
            var bytes = source.get_stream().read_up_to_end();
            compression_stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reading the decompressing stream to the end yields the fully decompressed bytes. They
        /// are written to the destination and flushed so none are left buffered.
        /// </summary>
        protected void decompress_(Stream compression_stream, compression_source source, compression_destination destination)
        {
            var bytes = compression_stream.read_up_to_end();
            var new_stream = destination.get_stream();
            new_stream.Write(bytes, 0, bytes.Length);
            new_stream.Flush();
        }
    }

    internal class gzip_compression_algorithm : compression_algorithm
    {
        internal override void compress(compression_source _file, compression_destination _dest)
        {
            // Disposing the output stream writes the gzip trailer, so all writing must finish
            // inside the using block. The stream from _dest stays open: it is not owned.
            using (var compress_stream_ = new GZipOutputStream(_dest.get_stream()) { IsStreamOwner = false })
            {
                compress_(compress_stream_, _file, _dest);
            }
        }

        internal override void decompress(compression_source source, compression_destination destination)
        {
            // Setting IsStreamOwner to false keeps the source stream open after this reader is
            // disposed.
            using (var compress_stream_ = new GZipInputStream(source.get_stream()) { IsStreamOwner = false })
            {
                decompress_(compress_stream_, source, destination);
            }
        }

    }

    internal class bzip2_compression_algorithm : compression_algorithm
    {
        internal override void compress(compression_source _file, compression_destination _dest)
        {
            // As with gzip, the compressed data is complete only after this using block disposes
            // the output stream.
            using (var compress_stream_ = new BZip2OutputStream(_dest.get_stream()) { IsStreamOwner = false })
            {
                compress_(compress_stream_, _file, _dest);
            }
        }

        internal override void decompress(compression_source source, compression_destination destination)
        {
            using (var compress_stream_ = new BZip2InputStream(source.get_stream()) { IsStreamOwner = false })
            {
                decompress_(compress_stream_, source, destination);
            }
        }
    }
}
