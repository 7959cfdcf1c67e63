/*
 * Keeps transfer statistics in static counters shared by all threads, guarded by sLockObject for
 * the queue and thread-count updates. Callers are expected to call QueueThread when a transfer is
 * queued, StartThread when it begins and EndThread when it finishes; StartThread also launches a
 * background loop that, once a second, turns the growth of nDownloadAddBytes and nUploadAddBytes
 * into speeds averaged over up to 30 non-zero samples. From those speeds it builds the
 * remaining-time and speed strings using message formats from MsgTable. Each instance owns one
 * upload and one download SmartThreadPool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;

using Amib.Threading;

namespace MiteNia
{
    //doc:datafectch Time,left time,upload BPS,download BPS(dynamic change)
    public class SCSFileTransfer
    {
        //doc:public constant values
        #region public constant values
        public const int DEF_ONE_SECOND = 1000; //unit:ms
        public const int DEF_UPD_PERIOD = DEF_ONE_SECOND; //unit:ms
        /// <summary>
        /// Size of the speed averaging window in samples; at one sample per second this averages up
        /// to 30 seconds.
        /// </summary>
        public const int DEF_CNT_TIMES = 30;
        public const int DEF_ONE_K = 1024; //unit:bytes
        public const int DEF_ONE_M = DEF_ONE_K * DEF_ONE_K; //unit:bytes
        public const int DEF_BUFFER_SIZE = DEF_ONE_K; //unit:bytes
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes.
        /// </summary>
        public const int DEF_CHUNK_SIZE = DEF_ONE_M; //unit:bytes
        public const int DEF_MAX_RETRY = 3;
        public const int DEF_THREAD_TIMEOUT = 60000; //unit:ms
        /// <summary>
        /// Minimum and maximum are equal, so each pool runs exactly three workers.
        /// </summary>
        public const int DEF_MAX_THREADS = 3;
        public const int DEF_MIN_THREADS = 3;
        #endregion
        #region public object
        /// <summary>
        /// Cancelled through the SCSApplicationContext.sFileTrans instance by
        /// ResetFileTransferInfo, so that instance must exist before a reset.
        /// </summary>
        public SmartThreadPool uploadThreadPool;
        public SmartThreadPool downloadThreadPool;
        #endregion

        //doc:private static member object
        #region private static member object
        public static int nDownloadWaitingThread = 0;
        public static int nUploadWaitingThread = 0;
        public static int nDownloadThread = 0;
        public static int nUploadThread = 0;
        public static UInt64 nDownloadBytes = 0;
        public static UInt64 nUploadBytes = 0;
        public static UInt64 nDownloadAddBytes = 0;
        public static UInt64 nUploadAddBytes = 0;
        /// <summary>
        /// Bytes still to transfer: QueueThread adds each queued size, ResetFileTransferInfo clears
        /// it when no thread runs in that direction.
        /// </summary>
        public static UInt64 nDownloadLeftBytes = 0;
        public static UInt64 nUploadLeftBytes = 0;
        public static UInt64 nDownloadBPS = 0;
        public static UInt64 nUploadBPS = 0;
        /// <summary>
        /// Display strings rewritten by the background loop; empty means nothing to show.
        /// </summary>
        public static String TextLeftTime = "";
        public static String TextDownloadBPS = "";
        public static String TextUploadBPS = "";

        internal static readonly object sLockObject = new object();
        /// <summary>
        /// Static but assigned in the constructor, so each construction replaces the shared worker
        /// and binds its loop to the newest instance.
        /// </summary>
        private static BackgroundWorker sDisplayWorker;
        #endregion

        //doc:construtor
        public SCSFileTransfer()
        {
            // Both pools are built from this same start info, so they share priority, idle timeout
            // and thread counts.
            STPStartInfo stpStartInfo = new STPStartInfo();
            stpStartInfo.ThreadPriority = ThreadPriority.BelowNormal;
            stpStartInfo.IdleTimeout = DEF_THREAD_TIMEOUT;
            stpStartInfo.MaxWorkerThreads = DEF_MAX_THREADS;
            stpStartInfo.MinWorkerThreads = DEF_MIN_THREADS;
            uploadThreadPool = new SmartThreadPool(stpStartInfo);
            downloadThreadPool = new SmartThreadPool(stpStartInfo);

            sDisplayWorker = new BackgroundWorker();
            sDisplayWorker.DoWork += new DoWorkEventHandler(this.displayWorker_DoWork);
        }

        //doc:member function
        //TransType - type(download/upload)
        //size - byte size(long)
        //return value
        public static void QueueThread(TransType type, UInt64 size)
        {
            // Counts a transfer as waiting and adds its size to the remaining bytes; a type other
            // than DOWNLOAD or UPLOAD changes nothing.
            lock (sLockObject) {
                if (type == TransType.DOWNLOAD) {
                    nDownloadWaitingThread++;
                    nDownloadLeftBytes += size;    
                } else if (type == TransType.UPLOAD) {
                    nUploadWaitingThread++;
                    nUploadLeftBytes += size;    
                }
            }
        }

        //doc:member function
        //return value - return number of thread running
        public static int StartThread(TransType type)
        {
            lock (sLockObject) {
                // Checking IsBusy inside the lock keeps two concurrent starts from both calling
                // RunWorkerAsync, which throws on a worker already running.
                if (!sDisplayWorker.IsBusy) {
                    sDisplayWorker.RunWorkerAsync();
                }
                    
                // Moves one transfer from waiting to running, e.g. a second concurrent download
                // returns 2; QueueThread should have run first or the waiting count drops below
                // zero.
                if (type == TransType.DOWNLOAD) {
                    nDownloadThread++;
                    nDownloadWaitingThread--;
                    return nDownloadThread;
                } else if (type == TransType.UPLOAD) {
                    nUploadThread++;
                    nUploadWaitingThread--;
                    return nUploadThread;
                }
                return 0;
            }
        }

        //TransType - type(download/upload)
        //return value - return number of thread running
        public static int EndThread(TransType type)
        {
            lock (sLockObject) {
                if (type == TransType.DOWNLOAD) {
                    // When the last download ends its byte counter goes back to zero, while
                    // nDownloadAddBytes, which the speed loop reads, is left unchanged.
                    nDownloadThread--;
                    if (nDownloadThread == 0) {
                        nDownloadBytes = 0;
                    }
                    return nDownloadThread;
                } else if (type == TransType.UPLOAD) {
                    nUploadThread--;
                    if (nUploadThread == 0) {
                        nUploadBytes = 0;    
                    }                    
                    return nUploadThread;
                }
                return 0;
            }
        }

        /// <summary>
        /// Both previous totals are taken before the first sleep, so the first sample measures
        /// bytes added during that first second.
        /// </summary>
        private void displayWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int duration = DEF_ONE_SECOND;
            UInt64 previousDownloadBytes = nDownloadAddBytes;
            UInt64 previousUploadBytes = nUploadAddBytes;
            List<UInt64> downloadbpsList = new List<UInt64>();
            List<UInt64> uploadbpsList = new List<UInt64>();
            // Runs until both directions have no running thread, checked after each sample so the
            // start that ran this loop has counted its thread; the counters are read here without
            // taking sLockObject.
            do {
                Thread.Sleep(duration);
                nDownloadBPS = this.CountBPS(downloadbpsList, CountDiff(previousDownloadBytes, nDownloadAddBytes), duration);
                nUploadBPS = this.CountBPS(uploadbpsList, CountDiff(previousUploadBytes, nUploadAddBytes), duration);
                this.UpdateString();
                previousDownloadBytes = nDownloadAddBytes;
                previousUploadBytes = nUploadAddBytes;
            } while (nDownloadThread > 0 || nUploadThread > 0);
        }

        private void UpdateString()
        {
            // Remaining seconds are bytes left divided by speed, e.g. 10,485,760 bytes at
            // 1,048,576 B/s gives 10; a zero speed gives 0 instead of dividing by zero.
            UInt64 downLeftTime = nDownloadBPS > 0 ? nDownloadLeftBytes / nDownloadBPS : 0;
            UInt64 upLeftTime = nUploadBPS > 0 ? nUploadLeftBytes / nUploadBPS : 0;
            // The longer of the two directions is shown, since the whole transfer ends with the
            // slower one.
            String leftTimeText = downLeftTime > upLeftTime ? ExtensionMethods.ToHHMMSS(downLeftTime) : ExtensionMethods.ToHHMMSS(upLeftTime);
            // Requires MsgTable.Load to have run: a missing key makes the lookup null and ToString
            // throw inside the loop.
            TextLeftTime = String.IsNullOrEmpty(leftTimeText) ? "" : String.Format(MsgTable.MsgHash["MSG_SCSC_STATUS_TRANSFER_LTIME"].ToString(), leftTimeText);
            TextUploadBPS = nUploadBPS > 0 ? String.Format(MsgTable.MsgHash["MSG_SCSC_STATUS_TRANSFER_BPS"].ToString(), nUploadBPS.ToFileSize()) : "";
            TextDownloadBPS = nDownloadBPS > 0 ? String.Format(MsgTable.MsgHash["MSG_SCSC_STATUS_TRANSFER_BPS"].ToString(), nDownloadBPS.ToFileSize()) : "";
        }
        
        /// <summary>
        /// Converts bytes over duration ms to bytes per second, e.g. 524,288 bytes in 1000 ms gives
        /// 524,288; a non-positive duration returns 0.
        /// </summary>
        private UInt64 CountBPS(List<UInt64> bpsList, UInt64 tranedBytes, int duration)
        {            
            if (duration <= 0) return 0;

            UInt64 currBPS = tranedBytes * DEF_ONE_SECOND / (UInt64)duration;    
            if (currBPS < 0) currBPS = 0;
            // Zero samples are not stored, so idle seconds do not pull the average down; e.g.
            // stored 100, 200 and 300 average to 200.
            if (currBPS != 0) bpsList.Add(currBPS);
            // Dropping the oldest entry keeps at most DEF_CNT_TIMES samples in the window.
            if (bpsList.Count > DEF_CNT_TIMES) {
                bpsList.RemoveAt(0);
            }
            UInt64 avgBPS = currBPS;
            UInt64 sum = 0;
            foreach (UInt64 BPS in bpsList) {
                sum += BPS;
            }
            // With no stored samples the result stays currBPS, which is then 0.
            if (bpsList.Count > 0) {
                avgBPS = sum / (UInt64)bpsList.Count;
            }            

            return avgBPS;
        }

        /// <summary>
        /// A total that went backwards is treated as having restarted from zero, e.g. previous 5000
        /// and current 1200 count as 1200 new bytes.
        /// </summary>
        private UInt64 CountDiff(UInt64 previousBytes, UInt64 currentBytes)
        {
            return (currentBytes >= previousBytes) ? (currentBytes - previousBytes) : currentBytes;
        }

        /// <summary>
        /// Only interfaces that are up and neither tunnel nor loopback count; each later match
        /// overwrites the refs, so they end up holding the last one's non-zero counts and stay
        /// unchanged if none qualifies.
        /// </summary>
        private void GetTransferedBytes(ref Int64 BytesReceived, ref Int64 BytesSent)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface iface in interfaces) {
                if (iface.OperationalStatus == OperationalStatus.Up) {
                    if (iface.NetworkInterfaceType != NetworkInterfaceType.Tunnel 
                        && iface.NetworkInterfaceType != NetworkInterfaceType.Loopback) {
                        IPv4InterfaceStatistics statistics = iface.GetIPv4Statistics();
                        if (statistics.BytesReceived > 0) {
                            BytesReceived = statistics.BytesReceived;
                        }
                        if (statistics.BytesSent > 0) {
                            BytesSent = statistics.BytesSent;
                        }            
                    }
                }                
            }
        }

        //doc:public static member function
        public static void ResetFileTransferInfo()
        {
            // Remaining bytes are cleared only for a direction with no running thread, so
            // in-progress transfers keep their figures; waiting counts are always cleared.
            lock (sLockObject) {
                if (nUploadThread == 0) {
                    nUploadLeftBytes = 0;
                }
                if (nDownloadThread == 0) {
                    nDownloadLeftBytes = 0;    
                }
                nUploadWaitingThread = 0;
                nDownloadWaitingThread = 0;
            }
            // Pool cancellation happens after the lock is released.
            SCSApplicationContext.sFileTrans.uploadThreadPool.Cancel();
            SCSApplicationContext.sFileTrans.downloadThreadPool.Cancel();
        }

        public static bool IsNeedStopped(String path)
        {
            return SCSStatus.IsPaused() || SCSFileHashList.sStopFileList.Contains(path);
        }

        /// <summary>
        /// Maps three web API codes to specific transfer errors; every other value, whatever it
        /// means, becomes ERR_NOT_RETRY.
        /// </summary>
        public static TransRetCode ConvertWebAPIRetCode(int retCode)
        {
            const int retCodeQuotaExceed = 11;                
            const int retCodePerm = -22;
            const int retCodeFileSizeExceed = -38;

            if (retCode == retCodeQuotaExceed) {
                return TransRetCode.ERR_QUOTA_EXCEED;
            } else if (retCode == retCodePerm) {
                return TransRetCode.ERR_PERM;
            } else if (retCode == retCodeFileSizeExceed) {
                return TransRetCode.ERR_FILESIZE_EXCEED;
            } else {
                return TransRetCode.ERR_NOT_RETRY;
            }
        }
    }
}
