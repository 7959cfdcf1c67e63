/*
 * Declares the named integer constants MiteNia code uses for rectangle corners, file transfers,
 * proxy setup, sync actions, the updater and queue states. The file holds no logic, so the numbers
 * matter only where other code stores, compares or casts them.
 */
namespace MiteNia
{
    /// <summary>
    /// Corner values are distinct powers of two, so corners combine with bitwise OR; All is 1|2|4|8
    /// = 15. Without a Flags attribute, ToString on a combination such as 3 prints the number, not
    /// the corner names.
    /// </summary>
    public enum RectangleEdgeFilter
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        All = TopLeft | TopRight | BottomLeft | BottomRight
    }

    public enum TransType
    {
        UNKNOWN = 0,
        DOWNLOAD = 1,
        UPLOAD = 2,
    }

    public enum UploadType
    {
        FULL = 0,
        CHUNK = 1
    }

    public enum TransRetCode
    {
        OK = 0,
        STOP = 1,
        RETRY = 2,
        WARN_VIRUS = 3,
        ERR_NOT_RETRY = 4,
        ERR_QUOTA_EXCEED = 5,
        ERR_PERM = 6,
        ERR_FILESIZE_EXCEED = 7
    }

    public enum SCSProxySetupType
    {
        NONE = 0,
        DEFAULT = 1,
        MANUAL = 2
    }

    public enum SCSActionType
    {
        NONE = 0,
        UPDATE_TOS = 1,
        UPDATE_FROMS = 2,
        DELETE_TOS = 3,
        DELETE_FROMS = 4,
        RENAME_TOS = 5,
        RENAME_FROMS = 6,
        MOVE_FROMS = 7
    }

    public enum SCSPathType
    {
        UNKNOWN = 0,
        FILE = 1,
        FOLDER = 2
    }

    public enum SCSUpdaterType
    {
        CHECK = 0,
        ASK = 1,
        FULL = 2
    }

    public enum SCSUpdaterStatus
    {
        INIT = 0,
        CHECK = 1,
        CLOSE = 2,
        DOWNLOAD = 3,
        DECOMPRESS = 4,
        INSTALL = 5,
    }

    public enum SCSUpdaterRetCode
    {
        /// <summary>
        /// ERROR is -1, so it stays apart from NONE (0) and the positive results.
        /// </summary>
        ERROR = -1,
        NONE = 0,
        NEW = 1,
        DONE = 2
    }

    /// <summary>
    /// Each updater stage has an INIT and a DONE percentage, and the values rise through the 0–100
    /// range; download spans 11 to 80, the largest share.
    /// </summary>
    public enum SCSUpdaterPercent
    {
        INIT = 0,
        CHECK_INIT = 1,
        CHECK_DONE = 4,
        CLOSE_INIT = 5,
        CLOSE_DONE = 10,
        DOWN_INIT = 11,
        DOWN_DONE = 80,
        DECOMPRESS_INIT = 81,
        DECOMPRESS_DONE = 90,
        INSTALL_INIT = 91,
        INSTALL_DONE = 99,
        DONE = 100,
    }

    public enum SCSFileStatusType
    {
        NONE = 0,
        NORMAL = 1,
        UPLOADING = 2
    }

    public enum SCSSyncType
    {
        SYNC = 0,
        SHARED = 1
    }

    /// <summary>
    /// With no explicit values, members number from 0 in declaration order: NEW is 0 and UNKNOWN is
    /// 5, so reordering them changes stored values.
    /// </summary>
    public enum SCSQueueStatusType
    {
        NEW,
        RETRY,
        WORKING,
        PEND,
        DONE,
        UNKNOWN
    }

    internal enum DialogBoxResult
    {
        Button1 = 0,
        Button2 = 1,
        Button3 = 2
    }

    /// <summary>
    /// Same numbers as SCSFileStatusType: NONE 0, OK or NORMAL 1, UPLOADING 2.
    /// </summary>
    public enum FileStatus
    {
        NONE = 0,
        OK = 1,
        UPLOADING = 2
    }

    public static class SCSEnums
    {
        // SCSC_LANG_TYPE: LANG_TYPE_SRV follows the system language, any other value is a MsgTable.LangType value
        public enum LangType
        {
            LANG_TYPE_SRV = -1
        }
    }
}
