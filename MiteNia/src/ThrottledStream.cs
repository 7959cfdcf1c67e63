/*
 * Every ThrottledStream shares static limits, byte windows and clocks per direction, so all
 * transfers of one direction are paced together. Read passes the bytes it got, and Write the bytes
 * it is about to send, to Throttle. Throttle adds them to the SCSFileTransfer counters, charges
 * them to the current one-second window and, when a limit is set, sleeps the calling thread until
 * they are due. The other members forward to the wrapped stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MiteNia
{
    /// <summary>
    /// Wraps the stream of a download (direction 1) or an upload (direction 2), holds all transfers
    /// of one direction together under the bandwidth limit of the settings, and counts the bytes
    /// into SCSFileTransfer for the speed and time-left figures.
    /// </summary>
    public class ThrottledStream : Stream
    {
        // bytes per second of each direction (index = TransType), 0 when unlimited
        private static long[] sMaxBPS = new long[3];
        /// <summary>
        /// Bytes charged to the current window of each direction, shared by all instances.
        /// </summary>
        private static long[] sWindowBytes = new long[3];
        private static Stopwatch[] sWindow = { Stopwatch.StartNew(), Stopwatch.StartNew(), Stopwatch.StartNew() };

        private Stream _baseStream;
        private int _direction;

        static ThrottledStream()
        {
            // The limits are read once, when the type is first used; a settings change takes
            // effect only when SetMaxBPS is called again.
            SetMaxBPS();
        }

        public ThrottledStream(Stream baseStream, int direction)
        {
            _baseStream = baseStream;
            _direction = direction;
        }

        /// <summary>
        /// Re-reads the limits (KB/s) from the settings.
        /// </summary>
        public static void SetMaxBPS()
        {
            // A limit of 100 becomes 100 × DEF_ONE_K bytes per second; with the option off the
            // slot is 0 and Throttle skips pacing.
            sMaxBPS[(int)TransType.DOWNLOAD] = Properties.Settings.Default.SCSC_BANDW_DOWN ? Properties.Settings.Default.SCSC_BANDW_DOWN_LIMIT * (long)SCSFileTransfer.DEF_ONE_K : 0;
            sMaxBPS[(int)TransType.UPLOAD] = Properties.Settings.Default.SCSC_BANDW_UP ? Properties.Settings.Default.SCSC_BANDW_UP_LIMIT * (long)SCSFileTransfer.DEF_ONE_K : 0;
        }

        public override bool CanRead { get { return _baseStream.CanRead; } }
        public override bool CanSeek { get { return _baseStream.CanSeek; } }
        public override bool CanWrite { get { return _baseStream.CanWrite; } }
        public override long Length { get { return _baseStream.Length; } }
        public override long Position { get { return _baseStream.Position; } set { _baseStream.Position = value; } }
        public override void Flush() { _baseStream.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { return _baseStream.Seek(offset, origin); }
        public override void SetLength(long value) { _baseStream.SetLength(value); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Counted after the read, with the count actually returned, which may be less than
            // asked.
            int read = _baseStream.Read(buffer, offset, count);
            Throttle(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Paced before the bytes reach the base stream.
            Throttle(count);
            _baseStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // The wrapper owns the base stream and closes it along with itself.
            if (disposing) _baseStream.Dispose();
            base.Dispose(disposing);
        }

        private void Throttle(int bytes)
        {
            long wait = 0;
            lock (SCSFileTransfer.sLockObject)
            {
                if (_direction == (int)TransType.DOWNLOAD)
                {
                    SCSFileTransfer.nDownloadAddBytes += (ulong)bytes;
                    SCSFileTransfer.nDownloadBytes += (ulong)bytes;
                    // Clamped so the unsigned remaining count stops at 0 instead of wrapping
                    // around.
                    SCSFileTransfer.nDownloadLeftBytes -= Math.Min(SCSFileTransfer.nDownloadLeftBytes, (ulong)bytes);
                }
                else
                {
                    SCSFileTransfer.nUploadAddBytes += (ulong)bytes;
                    SCSFileTransfer.nUploadBytes += (ulong)bytes;
                    SCSFileTransfer.nUploadLeftBytes -= Math.Min(SCSFileTransfer.nUploadLeftBytes, (ulong)bytes);
                }

                long maxBPS = sMaxBPS[_direction];
                if (maxBPS > 0)
                {
                    // one-second windows: the bytes of a window may not arrive before their share
                    // of the second has passed
                    if (sWindow[_direction].ElapsedMilliseconds >= SCSFileTransfer.DEF_ONE_SECOND)
                    {
                        sWindow[_direction].Restart();
                        sWindowBytes[_direction] = 0;
                    }
                    sWindowBytes[_direction] += bytes;
                    // The window's bytes over the rate give the time they are due; minus the time
                    // passed, the rest is the wait. Taking DEF_ONE_SECOND as the milliseconds of a
                    // second, at 100000 bytes/s the 50000 bytes in the window are due at 500 ms,
                    // so at 200 ms the caller sleeps 300 ms; a negative result means no wait.
                    wait = sWindowBytes[_direction] * SCSFileTransfer.DEF_ONE_SECOND / maxBPS - sWindow[_direction].ElapsedMilliseconds;
                }
            }
            // Sleeping outside the lock lets other transfers update their counters meanwhile.
            if (wait > 0) Thread.Sleep((int)wait);
        }
    }
}
