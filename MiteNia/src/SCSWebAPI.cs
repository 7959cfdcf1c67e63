using System;
using System.Runtime.Serialization;

namespace MiteNia
{
    /// <summary>
    /// The server's web API: the base URLs of the sync and shared spaces, the server clock and
    /// version, the recycle bin, public links, and the check every parsed reply goes through.
    /// </summary>
    public class SCSWebAPI
    {
        /// <summary>
        /// retCode of the server's replies. Success must be 0, several callers compare with 0.
        /// </summary>
        public enum RetCode
        {
            OK = 0,
            EXCEEDED_QUOTA = 11,
            ERR_SESSION = -1,
            ERR_ACCOUNT = -2,
            ERR_PASSWD = -3,
            ERR_FILE_NOT_EXIST = -5,
            NO_PERMISSION = -22,
            ERR_PERM = -22,
            ERR_DEVICE_LOCKED = -30,
            ERR_DEVICE_WIPED = -31,
            EXCEEDED_FILESIZE = -38,
            ERR_SERVER_WAITING = -40,
        }

        // bit of FileTpl.flag: the server found a virus in the file and blocks it
        public const long DEF_FLAG_BLOCK_VIRUS = 0x1;

        [DataContract]
        public class ServerTimeStamp : APIResponse
        {
            [DataMember]
            public long timestamp { get; set; }
        }

        /// <summary>
        /// The server URL as typed or stored, with a scheme (https:// when none is given) and
        /// without a trailing slash.
        /// </summary>
        public static string GetServerUrl(string url)
        {
            return SCSUtilities.ConvertToHTTPUrl(url.Trim()).TrimEnd('/');
        }

        public static string GetWebAPIUrl(SCSSyncType synctype)
        {
            return GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + (synctype == SCSSyncType.SYNC ? "/api/sync" : "/api/shared");
        }

        // the notification (long poll) service of the space
        public static string GetWebNTFUrl(SCSSyncType synctype)
        {
            return GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + (synctype == SCSSyncType.SYNC ? "/ntf/sync" : "/ntf/shared");
        }

        /// <summary>
        /// The server's clock in unix seconds, or 0 when it can't be reached.
        /// </summary>
        public static long GetWebAPIServerTimeStamp()
        {
            string reqUrl = GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + "/api/time";
            SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl);
            if (webResp.retCode != SCSWebResponse.RetCode.OK)
            {
                Logger.Error(String.Format("SERVER TIME - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                return 0;
            }
            return SCSUtilities.DeserializeData<ServerTimeStamp>(webResp.resData).timestamp;
        }

        /// <summary>
        /// The server's clock, or revision when it can't be reached.
        /// </summary>
        public static long GetWebAPIServerTimeStamp(long revision)
        {
            long timestamp = GetWebAPIServerTimeStamp();
            return timestamp > 0 ? timestamp : revision;
        }

        /// <summary>
        /// Asks the server at url (no session yet) for its version; null when it can't be reached.
        /// </summary>
        public static string GetWebAPIServerVersion(string url)
        {
            string reqUrl = GetServerUrl(url) + "/api/version";
            SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl, false);
            if (webResp.retCode != SCSWebResponse.RetCode.OK)
            {
                Logger.Warn(String.Format("SERVER VERSION - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                return null;
            }
            return SCSUtilities.DeserializeData<APIResponse>(webResp.resData).version;
        }

        /// <summary>
        /// Empties the account's recycle bin on the server; 0 when done.
        /// </summary>
        public static int CleanRecycleBin()
        {
            string reqUrl = GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + "/api/user/recyclebin";
            SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl, "DELETE", null);
            if (webResp.retCode != SCSWebResponse.RetCode.OK)
            {
                Logger.Error(String.Format("CLEAN RECYCLE BIN - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                return APIResponse.retCodeDefault;
            }
            return SCSUtilities.DeserializeData<APIResponse>(webResp.resData).retCode;
        }

        /// <summary>
        /// The public link of a file under the Public folder of the sync folder: the server
        /// serves it at /pub/ and the file's id while it stays there. Empty when the file is
        /// not known to the server.
        /// </summary>
        public static string GetPublicLink(string localPath)
        {
            FileMeta meta = SCSFileMeta.GetFileMeta(SCSUtilIO.ConvertToServerPath(localPath, SCSSyncType.SYNC), SCSSyncType.SYNC);
            if (meta.retCode != (int)RetCode.OK)
            {
                Logger.Error(String.Format("PUBLIC LINK - retCode:{0}, retMsg:{1}, localPath:{2}", meta.retCode, meta.retMsg, localPath));
                return "";
            }
            return GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + "/pub/" + meta.file.id;
        }

        public static bool IsBlockVirusFlag(long flag)
        {
            return (flag & DEF_FLAG_BLOCK_VIRUS) != 0;
        }

        /// <summary>
        /// Runs on every parsed reply and turns the server's codes into the status the rest of the
        /// client reads: an expired session makes the next rescan check the session (which then
        /// asks for login), a locked device stops the queue, a wiped one stops syncing for good,
        /// and a server that asks to wait stops the queue and the diff until a later reply ends
        /// the wait.
        /// </summary>
        public static void CheckRetCode(int retCode)
        {
            switch ((RetCode)retCode)
            {
                case RetCode.ERR_SESSION:
                    Logger.Warn("SESSION EXPIRED");
                    SCSStatus.isNeedRescan = true;
                    break;
                case RetCode.ERR_DEVICE_LOCKED:
                    Logger.Warn("DEVICE LOCKED");
                    SCSStatus.isDeviceLocked = true;
                    break;
                case RetCode.ERR_DEVICE_WIPED:
                    Logger.Warn("DEVICE WIPED");
                    SCSStatus.isDeviceWiped = true;
                    SCSApplicationContext.PauseSync();
                    break;
                case RetCode.ERR_SERVER_WAITING:
                    SCSStatus.mkType = SCSStatus.MKType.WAITING;
                    break;
                default:
                    SCSStatus.isDeviceLocked = false;
                    if (SCSStatus.mkType == SCSStatus.MKType.WAITING)
                    {
                        Logger.Info("SERVER WAITING DONE");
                        SCSStatus.mkType = SCSStatus.MKType.NONE;
                        SCSStatus.isNeedRescan = true;
                    }
                    break;
            }
        }
    }
}
