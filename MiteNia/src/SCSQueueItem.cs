/*
 * Holds one queued sync action: its path, previous path opath, modification time, action, queue
 * status, path type and sync type. The full constructor sets every field; the second leaves opath
 * empty and status NEW; the third leaves opath empty and takes mtime from the current UTC time
 * through SCSUtilities.ConvertToTimestamp.
 */
using System;

namespace MiteNia
{
    public class SCSQueueItem
    {
        public string path { get; set; }
        /// <summary>
        /// Empty string unless the full constructor is used.
        /// </summary>
        public string opath { get; set; }
        public long mtime { get; set; }
        public SCSActionType action { get; set; }
        public SCSQueueStatusType status { get; set; }
        public SCSPathType pathtype { get; set; }
        public SCSSyncType synctype { get; set; }

        public SCSQueueItem(string path, string opath, long mtime, SCSActionType action, SCSQueueStatusType status, SCSPathType pathtype, SCSSyncType synctype)
        {
            this.path = path;
            this.opath = opath;
            this.mtime = mtime;
            this.action = action;
            this.status = status;
            this.pathtype = pathtype;
            this.synctype = synctype;
        }
        public SCSQueueItem(string path, long mtime, SCSActionType action, SCSPathType pathtype, SCSSyncType synctype)
        {
            this.path = path;
            this.opath = "";
            this.mtime = mtime;
            this.action = action;
            this.status = SCSQueueStatusType.NEW;
            this.pathtype = pathtype;
            this.synctype = synctype;
        }
        public SCSQueueItem(string path, SCSActionType action, SCSQueueStatusType status, SCSPathType pathtype, SCSSyncType synctype)
        {
            this.path = path;
            this.opath = "";
            // The timestamp is taken when the item is built, not from the file.
            this.mtime = SCSUtilities.ConvertToTimestamp(DateTime.UtcNow);
            this.action = action;
            this.status = status;
            this.pathtype = pathtype;
            this.synctype = synctype;
        }
    }
}
