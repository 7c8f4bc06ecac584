using System;
using System.IO;

namespace torrirex.utils
{
    public static class base_stream_extensions
    {
        /// <summary>
        /// A stream must be opened with enough read 
        /// permissions to advance the position in the stream.
        /// If pattern is found - stream position will point 
        /// at the beginning of the very first position.
        /// Otherwise, stream position will not be modified.
        /// Method is thread safe if stream and byteSequence are not 
        /// acessed directly while method is at work.
        /// </summary>
        public static long FindPosition(System.IO.Stream stream, byte[] byteSequence)
        {
            // Reading Length throws on streams that cannot seek, so the stream must support
            // seeking.
            if (byteSequence.Length > stream.Length) return -1;
            // An empty pattern is reported as not found rather than matching at position zero.
            if (byteSequence.Length == 0) return -1;

            byte[] bytes = new byte[byteSequence.Length];

            long start = stream.Position;
            // The buffered wrapper is not disposed, since that would close the caller's stream;
            // the caller's stream is set to the match, or back to where it was.
            BufferedStream buffered = new BufferedStream(stream, byteSequence.Length);
            {                
                while (buffered.Read(bytes, 0, byteSequence.Length) == byteSequence.Length)
                {
                    // Position is already past the window, so subtracting the pattern length gives
                    // the offset of the match.
                    if (SequenceEqual(byteSequence, bytes)) return stream.Position = buffered.Position - byteSequence.Length;
                    // Rewinds so the next window starts at the longest tail of the current window
                    // that is also a prefix of the pattern. Example: pattern ABC, window BAB, tail
                    // "AB" matches, so the helper returns 1 and the stream steps back 2.
                    buffered.Position -= (byteSequence.Length - PadLeftSequence(bytes, byteSequence));
                    Array.Clear(bytes, 0, byteSequence.Length);
                }
            }

            stream.Position = start;
            return -1;
        }

        /// <summary>
        /// Returns the smallest shift i at which bytes[i..] equals the start of seqBytes; it
        /// returns the full length when no tail matches, which skips the whole window.
        /// </summary>
        private static int PadLeftSequence(byte[] bytes, byte[] seqBytes)
        {
            int i = 1;

            for (; i < bytes.Length; i++)
            {
                int n = bytes.Length - i;
                // New arrays are allocated on every shift, so the cost grows with the square of
                // the pattern length for each window.
                byte[] tail = new byte[n];
                byte[] head = new byte[n];
                Array.Copy(bytes, i, tail, 0, n);
                Array.Copy(seqBytes, head, n);
                if (SequenceEqual(tail, head)) return i;
            }

            return i;
        }

        private static bool SequenceEqual(byte[] lhs, byte[] rhs)
        {
            // Two nulls compare equal, while a single null never equals an array.
            if (lhs == null && rhs == null) {
                return true;
            }
            if (lhs == null || rhs == null) {
                return false;
            }
            if (lhs.Length != rhs.Length) {
                return false;
            }
            for (int i = 0; i < lhs.Length; i++) {
                if (lhs[i] != rhs[i]) {
                    return false;
                }
            }
            return true;
        }
   }
}
