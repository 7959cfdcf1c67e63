/*
 * Records one failed sync event: the path, the time, a result code, a message and an error count.
 * Every constructor goes through Init. When not given, the time defaults to DateTime.Now, the
 * message to an empty string and the count to 1. EventRetCodeToMsg turns a result code into a
 * display text from MsgTable.
 */
using System;
using System.Xml.Serialization;

namespace MiteNia
{
    public class SCSEventItem
    {
        /// <summary>
        /// ERR_CREATE_DIR is 0, so default(RetCode) and any field that was never set read as
        /// ERR_CREATE_DIR, not as ERR_UNKNOWN.
        /// </summary>
        public enum RetCode
        {
            ERR_CREATE_DIR = 0,
            ERR_RENAME,
            ERR_DELETE,
            ERR_DOWNLOAD,
            ERR_UPLOAD,
            ERR_PERM,
            ERR_QUOTA_EXCEED,
            ERR_FILESIZE_EXCEED,
            ERR_VIRUS_FOUND,
            ERR_INVALID_NAME,
            ERR_UNKNOWN,
        }

        private string _path;
        private DateTime _time;
        private RetCode _retCode;
        private string _retMsg;
        /// <summary>
        /// How many times this event's failure has been counted. Only the first constructor fixes
        /// it at 1; the others take it from the caller.
        /// </summary>
        private int _errCount;

        public string path { get => _path; set => _path = value; }
        public DateTime time { get => _time; set => _time = value; }
        public SCSEventItem.RetCode retCode { get => _retCode; set => _retCode = value; }
        public string retMsg { get => _retMsg; set => _retMsg = value; }
        public int errCount { get => _errCount; set => _errCount = value; }

        public SCSEventItem(string path, RetCode retCode)
        {
            Init(path, DateTime.Now, retCode, "", 1);
        }

        public SCSEventItem(string path, RetCode retCode, int errCount)
        {
            Init(path, DateTime.Now, retCode, "", errCount);
        }

        public SCSEventItem(string path, RetCode retCode, string retMsg, int errCount)
        {
            Init(path, DateTime.Now, retCode, retMsg, errCount);
        }

        /// <summary>
        /// The only constructor that keeps a given time, for example when an existing event is
        /// rebuilt.
        /// </summary>
        public SCSEventItem(string path, DateTime time, RetCode retCode, string retMsg, int errCount)
        {
            Init(path, time, retCode, retMsg, errCount);
        }

        private void Init(string path, DateTime time, RetCode retCode, string retMsg, int errCount)
        {
            this.path = path;
            this.time = time;
            this.retCode = retCode;
            this.retMsg = retMsg;
            this.errCount = errCount;
        }

        /// <summary>
        /// Picks one MsgTable key per code. ERR_UNKNOWN, and any integer cast to RetCode outside
        /// the named values, falls to the default key. If the lookup throws, the error is logged
        /// and an empty string is returned.
        /// </summary>
        public static String EventRetCodeToMsg(RetCode retCode)
        {
            try
            {
                String sMessage;
                switch (retCode)
                {
                    case RetCode.ERR_CREATE_DIR:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_CREATE_DIR"].ToString();
                        break;
                    case RetCode.ERR_RENAME:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_RENAME"].ToString();
                        break;
                    case RetCode.ERR_DELETE:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_DELETE"].ToString();
                        break;
                    case RetCode.ERR_DOWNLOAD:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_DOWNLOAD"].ToString();
                        break;
                    case RetCode.ERR_UPLOAD:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_UPLOAD"].ToString();
                        break;
                    case RetCode.ERR_PERM:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_PERM"].ToString();
                        break;
                    case RetCode.ERR_QUOTA_EXCEED:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_QUOTA_EXCEED"].ToString();
                        break;
                    case RetCode.ERR_FILESIZE_EXCEED:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_FILESIZE_EXCEED"].ToString();
                        break;
                    case RetCode.ERR_VIRUS_FOUND:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_VIRUS_FOUND"].ToString();
                        break;
                    case RetCode.ERR_INVALID_NAME:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_INVALID_NAME"].ToString();
                        break;
                    default:
                        sMessage = MsgTable.MsgHash["MSG_SCSC_EVENT_ERR_DEFAULT"].ToString();
                        break;
                }

                return sMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Failed to convert event retCode to message - {0}", ex.Message));
                return "";
            }
        }
    }
}
