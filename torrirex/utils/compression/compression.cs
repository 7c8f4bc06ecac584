/*
 * Runs a compress or decompress step of a compression_algorithm over a compression_source and
 * hands the output to a destination the caller picks. The abstract compression holds the action
 * and the source, and compression_method supplies the algorithm. Every output accessor builds a
 * new destination, calls run, and reads the result back, so each conversion repeats the whole
 * operation.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using torrirex.utils.compression;
using torrirex.utils;

namespace torrirex.utils.compression
{
    /// <summary>
    /// Concrete compression whose algorithm is fixed at construction; because the constructor is
    /// internal, instances can only be created inside this assembly.
    /// </summary>
    public class compression_method : compression
    {
        readonly
          compression_algorithm algorithm_;

        internal
          compression_method(selected_compression_action action, compression_source source, compression_algorithm algorithm)
            : base(action, source)
        {
            algorithm_ = algorithm;
        }

        protected override compression_algorithm get_algorithm()
        {
            return algorithm_;
        }
    }

    abstract public class compression
    {
        /// <summary>
        /// The implicit conversions use the destination that the source itself offers as default,
        /// while the to_ methods below always use a fixed destination type.
        /// </summary>
        public static implicit operator string(compression compression)
        {
            var destination = compression.source_.get_default_string_destination();
            compression.run(destination);
            return destination.get_result();
        }

        public static implicit operator byte[](compression compression)
        {
            var destination = compression.source_.get_default_binary_array_destination();
            compression.run(destination);
            return destination.get_result();
        }

        /// <summary>
        /// The output goes into the caller's stream, and nothing is returned.
        /// </summary>
        public void to_binary_stream(Stream stream)
        {
            var destination = new binary_stream_destination(stream);
            run(destination);
        }

        public byte[] to_binary_array()
        {
            var destination = new binary_array_destination();
            run(destination);
            return destination.get_result();
        }

        public string to_string()
        {
            var destination = new string_destination();
            run(destination);
            return destination.get_result();
        }

        public string to_code_1252_string()
        {
            var destination = new code_1252_string_destination();
            run(destination);
            return destination.get_result();
        }

        public string to_base_64_string()
        {
            var destination = new base_64_string_destination();
            run(destination);
            return destination.get_result();
        }

        public string to_hex_string()
        {
            var destination = new hex_string_destination();
            run(destination);
            return destination.get_result();
        }

        /// <summary>
        /// Dispatches on action_ to the algorithm's compress or decompress, passing this object's
        /// source. An action value outside the two enum cases throws ArgumentOutOfRangeException.
        /// </summary>
        void run(compression_destination destination)
        {
            switch (action_)
            {
                case selected_compression_action.compress:
                    get_algorithm().compress(source_, destination);
                    break;
                case selected_compression_action.decompress:
                    get_algorithm().decompress(source_, destination);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        protected compression(selected_compression_action action, compression_source source)
        {
            action_ = action;
            source_ = source;
        }
        /// <summary>
        /// These fields are protected and not readonly, so a subclass can replace the source or the
        /// action between runs, and later conversions would use the new values.
        /// </summary>
        protected compression_source source_;
        protected selected_compression_action action_;
        protected abstract compression_algorithm get_algorithm();
    }
}
