/*
 * Answers a pipe query with the sync state of one local path, written as the name of a
 * SyncStatusType value. Empty inputs, a paused client and paths outside the sync and shared
 * folders all give NONE. Inside those folders, initial or diff work reports SYNCING; otherwise
 * per-path checks run in a fixed priority order.
 */
namespace MiteNia
{
    public class SyncStatus
    {
        private StreamString outputStream;
        private string localPath;

        public SyncStatus(StreamString str, string path)
        {
            this.outputStream = str;
            this.localPath = path;
        }

        public void Start()
        {
            string sync_status = SyncStatusType.NONE.ToString();

            string scsPath = SCSApplicationContext.fPathSync;
            string sharedPath = SCSApplicationContext.fPathShared;

            if (string.IsNullOrEmpty(this.localPath) ||
                string.IsNullOrEmpty(scsPath) ||
                string.IsNullOrEmpty(sharedPath) ||
                SCSStatus.IsPaused())
            {
                outputStream.WriteString(SyncStatusType.NONE.ToString());
                return;
            }

            // A path counts when it equals either root or when IsParentLocalPath places it under
            // one of them.
            if (localPath == scsPath ||
                localPath == sharedPath ||
                SCSUtilIO.IsParentLocalPath(localPath, scsPath) ||
                SCSUtilIO.IsParentLocalPath(localPath, sharedPath)
                )
            {
                // SCSC_DiffWorker때는 잘 안 바뀌는 상태 요건에만 매달려야 하므로 상태체크 최소화
                if (SCSStatus.IsInitOrDiff())
                {
                    sync_status = SyncStatusType.SYNCING.ToString();
                }
                else
                {
                    string serverPath = SCSUtilIO.ConvertToServerPath(localPath);
                    SCSPathType pathType = SCSUtilIO.GetLocalPathType(localPath);

                    // The order settles overlaps: a virus mark beats a retry error, both beat
                    // exclusion, and exclusion beats the queue, so an excluded path that is still
                    // queued reports NONE rather than SYNCING.
                    if (SCSFileHashList.IsVirus(serverPath))
                    {
                        sync_status = SyncStatusType.VIRUS.ToString();
                    }
                    else if (SCSFileHashList.IsErrorOverRetry(serverPath))
                    {
                        sync_status = SyncStatusType.ERROR.ToString();
                    }
                    else if ((pathType == SCSPathType.FOLDER && SCSUtilIO.IsSymbolicLink(localPath)) || SCSNoSync.IsNoSync(serverPath, pathType))
                    {
                        // A folder that is a symbolic link reports NONE without IsNoSync being
                        // asked.
                        sync_status = SyncStatusType.NONE.ToString();
                    }
                    else if (SCSApplicationContext.sQueueDB.IsPathInQueueDB(serverPath, pathType))
                    {
                        sync_status = SyncStatusType.SYNCING.ToString();
                    }
                    else
                    {
                        // SYNCED results only when no check above matched and the path is not in
                        // the queue database.
                        sync_status = SyncStatusType.SYNCED.ToString();
                    }
                }
            }
            else
            {
                sync_status = SyncStatusType.NONE.ToString();
            }

            outputStream.WriteString(sync_status);
        }

        public enum SyncStatusType
        {
            SYNCED,
            SYNCING,
            ERROR,
            VIRUS,
            NONE
        }
    }
}
