/*
 * Frames strings on a stream so that each WriteString on one end is read back whole by one
 * ReadString on the other.
 */
namespace MiteNia {
    using System;
    using System.IO;
    using System.Text;

    // Pipe 문자열 송/수신: 2 byte 길이(big-endian) + UTF-16 문자열
    public class StreamString {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream) {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString() {
            int hi = ioStream.ReadByte();
            int lo = ioStream.ReadByte();
            if (hi < 0 || lo < 0) {
                throw new EndOfStreamException();
            }
            // The length is high byte × 256 + low byte: bytes 0x01 0x02 give 258 bytes, or 129
            // UTF-16 characters.
            byte[] inBuffer = new byte[hi * 256 + lo];
            int read = 0;
            // Read may return fewer bytes than asked, so it loops; a stream that ends mid-frame
            // throws instead of giving a partial string.
            while (read < inBuffer.Length) {
                int n = ioStream.Read(inBuffer, read, inBuffer.Length - read);
                if (n <= 0) {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString) {
            byte[] outBuffer = streamEncoding.GetBytes(outString ?? "");
            // Capped at 65534 bytes so the length fits in two bytes; longer text is sent cut
            // short.
            int len = Math.Min(outBuffer.Length, UInt16.MaxValue - 1);
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();
            // Bytes written, the prefix included.
            return len + 2;
        }
    }
}
