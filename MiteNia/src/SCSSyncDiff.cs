/*
 * Runs one diff pass between the local folders, the cache DB and the server's file lists.
 * InitSyncWork first runs the update lists, then takes the cache DB lock and opens a transaction.
 * Inside it, each tree is scanned with ScanFolder, ScanSubEntry and ScanFile, which write local
 * rows. The server list is then applied entry by entry through CheckFile, and finally the queue is
 * committed. SCSStatus is the shared state: a pause or a set mkType stops later stages. Any caught
 * failure sets isNeedRescan, which makes the list diffs return early and skips CleanRemoteId for
 * the pass.
 */
namespace MiteNia
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    public class SCSSyncDiff
    {
        /// <summary>
        /// Placeholder remote-side values that every locally scanned file and folder is written
        /// with, since a local scan has no server id, mtime, revision or checksum of its own.
        /// </summary>
        public const string DEF_REMOTE_ID = "DEFAULT";
        public const string DEF_REMOTE_ID_LOCAL = "LOCAL";
        public const int DEF_REMOTE_MTIME = -1;
        public const int DEF_REVISION = -1;
        public const string DEF_CHECKSUM = "";

        /// <summary>
        /// Nothing escapes this method. Each stage re-checks IsStillSyncing rather than checking
        /// once, so a pause during a long scan stops the stages after it, and the outer catch
        /// handles anything thrown outside the per-method catches.
        /// </summary>
        public static void InitSyncWork()
        {
            // A true value from IsFolderNoSync means the root is excluded, so that tree is skipped below.
            bool skipSync = false, skipShared = false;

            try
            {
                ShellInterop.RefreshIcon();
                SCSFileTransfer.ResetFileTransferInfo();
                Logger.Debug(string.Format("Error Files: {0}", SCSFileHashList.sErrorFileList.Count));

                // Both flags are read once, so the update lists, scans and diffs below all use the
                // same exclusion decision for this pass.
                skipSync = SCSNoSync.IsFolderNoSync("/");
                skipShared = SCSNoSync.IsFolderNoSync("/Shared");

                /* process update list */
                if (IsStillSyncing())
                {
                    Logger.Debug("Process Update List begin");
                    // Uses the stored server timestamps as its reference; UpdateFileList and
                    // UpdateSubscribedFileList later in this pass overwrite those settings with
                    // the server's current time.
                    if (!skipSync) SCSPolling.UpdateByList(Properties.Settings.Default.SCSC_SYNC_MTIME, SCSSyncType.SYNC, false);
                    if (!skipShared) SCSPolling.UpdateByList(Properties.Settings.Default.SCSC_SHARED_MTIME, SCSSyncType.SHARED, false);
                    Logger.Debug("Process Update List end");
                }

                /* lock/unlock */
                lock (SCSCacheDB._sLockCacheDB)
                {
                    /* diff master database */
                    SCSApplicationContext.sCacheDB.BeginTransaction();
                    try
                    {
                        SCSApplicationContext.sCacheDB.ResetRemoteId();
                        // just reset it, not need to clean out

                        /* update sync */
                        if (!skipSync && IsStillSyncing())
                        {
                            Logger.Debug("Scan/Update Sync Folder begin");
                            SCSStatus.SetDiffStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SCANNING_SYNC"].ToString());
                            // The local scan must precede UpdateFileList, because the diff applies
                            // server entries onto the rows the scan has just written.
                            ScanFolder(SCSApplicationContext.fPathSync, SCSSyncType.SYNC);
                            SCSStatus.SetDiffStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_DIFFING_SYNC"].ToString());
                            UpdateFileList();
                            Logger.Debug("Scan/Update Sync Folder end");
                        }

                        /* update shared */
                        if (!skipShared && IsStillSyncing())
                        {
                            Logger.Debug("Scan/Update Shared Folder begin");
                            // Refreshed before the scan because ScanFolder consults
                            // SCSSharedPath.IsNoSync for every folder in the shared tree.
                            SCSSharedPath.Update();
                            SCSStatus.SetDiffStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SCANNING_SHARED"].ToString());
                            ScanFolder(SCSApplicationContext.fPathShared, SCSSyncType.SHARED);
                            SCSStatus.SetDiffStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_DIFFING_SHARED"].ToString());
                            UpdateSubscribedFileList();
                            Logger.Debug("Scan/Update Shared Folder end");
                        }

                        // Must run after both scans and diffs inside the same transaction, or entries
                        // seen in this pass could be treated as unseen; an incomplete scan or diff
                        // (rescan flagged, or paused) cleans nothing.
                        if (!SCSStatus.isNeedRescan && IsStillSyncing())
                            SCSApplicationContext.sCacheDB.CleanRemoteId();
                    }
                    finally
                    {
                        // an exception closes the transaction too; the rescan it flags redoes the diff
                        SCSApplicationContext.sCacheDB.CommitTransaction();
                    }
                }

                /* sync data base to file database */
                if (IsStillSyncing())
                {
                    SCSStatus.SetDiffStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SYNC_ING"].ToString());
                    // Runs outside the cache lock. A scan or diff that failed still reaches this
                    // step, since those methods catch their own errors and only flag a rescan.
                    SCSApplicationContext.sQueueDB.CommitQueueToDB();
                }

            }
            catch (System.Exception e)
            {
                // Any failure only logs and flags a rescan.
                Logger.Error(string.Format("INIT SYNC ERROR - {0}", e.Message));
                SCSStatus.isNeedRescan = true;
            }
        }

        /// <summary>
        /// True only while not paused and mkType is NONE.
        /// </summary>
        private static bool IsStillSyncing()
        {
            return (!SCSStatus.IsPaused() && SCSStatus.mkType == SCSStatus.MKType.NONE);
        }

        /// <summary>
        /// Walks the files of dir first, then recurses into each subfolder through ScanFolder,
        /// skipping symbolic links so linked trees are not walked. A failure in the link check is
        /// only warned here. Failures inside ScanFolder are handled there and flag a rescan. An
        /// exception from GetFiles or GetDirectories reaches the calling ScanFolder's catch.
        /// </summary>
        private static void ScanSubEntry(DirectoryInfo dir, SCSSyncType synctype)
        {
            // go to the subfolders even if the folder is scan_synced
            foreach (FileInfo file in dir.GetFiles())
            {
                ScanFile(file, synctype);
            }

            foreach (DirectoryInfo folder in dir.GetDirectories())
            {
                try
                {
                    if (SCSUtilIO.IsSymbolicLink(folder.FullName))
                        continue;
                    ScanFolder(folder.FullName, synctype);
                }
                catch (System.Exception e)
                {
                    Logger.Warn(string.Format("Path Error - {0}, path:{1}", e.Message, folder.FullName));
                }
            }
        }

        /// <summary>
        /// When IsFileUpdated returns false for this path, mtime and size, it outputs a checksum,
        /// and only the remote fields are rewritten with it, with no re-hash. When it returns true,
        /// the file is MD5-hashed and the full row, including size and times, is written.
        /// </summary>
        private static void ScanFile(FileInfo file, SCSSyncType synctype)
        {
            // Returns without recording the file while paused, and no rescan is flagged for it.
            if (SCSStatus.IsPaused())
                return;

            string fileFullPath = SCSUtilIO.ConvertToServerPath(file.FullName, synctype);
            if (SCSNoSync.IsFileNoSync(fileFullPath))
                return;

            string fileParent = SCSUtilIO.ConvertToServerPath(file.DirectoryName, synctype);
            // Both times are read in UTC, so the stored timestamps do not depend on the machine's
            // time zone.
            long mtime = SCSUtilities.ConvertToTimestamp(file.LastWriteTimeUtc);
            long ctime = SCSUtilities.ConvertToTimestamp(file.CreationTimeUtc);
            string checksum = "";

            if (!SCSApplicationContext.sCacheDB.IsFileUpdated(fileFullPath, mtime, file.Length, out checksum))
            {
                SCSApplicationContext.sCacheDB.UpdateRemoteData(fileFullPath, DEF_REMOTE_ID_LOCAL, DEF_REMOTE_ID,
                    DEF_REMOTE_MTIME, DEF_REVISION, checksum);
            }
            else
            {
                checksum = SCSUtilIO.GetMD5Hash(file.FullName);
                // A null or empty hash is logged and stored as DEF_CHECKSUM, so the row is still
                // written rather than the file being skipped.
                if(string.IsNullOrEmpty(checksum))
                {
                    Logger.Warn(string.Format("CANNOT GET CHECKSUM, path: {0}", file.FullName));
                    checksum = DEF_CHECKSUM;
                }
                SCSApplicationContext.sCacheDB.Update(fileFullPath, fileParent, file.Name, file.Length,
                    mtime, ctime, SCSPathType.FILE,
                    DEF_REMOTE_ID_LOCAL, DEF_REMOTE_ID,
                    DEF_REMOTE_MTIME, DEF_REVISION, checksum, synctype);
            }
        }

        /// <summary>
        /// Public entry for scanning a tree, also reached recursively from ScanSubEntry. Its own
        /// failures, such as an empty path, a missing folder or errors from listing children, are
        /// logged and flag a rescan instead of propagating. An excluded folder returns before
        /// anything is recorded, so its whole subtree is left out.
        /// </summary>
        public static void ScanFolder(string localPath, SCSSyncType synctype)
        {
            try
            {
                if (string.IsNullOrEmpty(localPath))
                {
                    throw new ArgumentNullException("NULL PATH");
                }

                if (!Directory.Exists(localPath))
                {
                    throw new Exception("FOLDER NOT EXISTS");
                }

                /* be carefull that scanChildren controls the scan flow */
                bool scanChildren = true;
                bool recordFolder = true;

                DirectoryInfo dir = new DirectoryInfo(localPath);
                string curFullPath = SCSUtilIO.ConvertToServerPath(dir.FullName, synctype);
                if (SCSNoSync.IsFolderNoSync(curFullPath))
                    return;
                string fileParent = SCSUtilIO.ConvertToServerPath(dir.Parent.FullName, synctype);
                string folderName = curFullPath == "/" ? "/" : dir.Name; // root folder should be '/' instead of null

                // In the shared tree, a path SCSSharedPath marks as no-sync is neither recorded
                // nor descended into. The shared root is not recorded, but its children are
                // scanned. The root test compares localPath as given, not dir.FullName, so for
                // example fPathShared itself yields recordFolder false and scanChildren true.
                if (synctype == SCSSyncType.SHARED)
                {
                    if (SCSSharedPath.IsNoSync(curFullPath))
                    {
                        scanChildren = false;
                        recordFolder = false;
                    }
                    else if (localPath == SCSApplicationContext.fPathShared)
                    {
                        scanChildren = true;
                        recordFolder = false;
                    }
                }

                if (recordFolder)
                {
                    SCSCacheDB.RetCode retcode = SCSApplicationContext.sCacheDB.Update(
                        curFullPath, fileParent, folderName, 0,
                        SCSUtilities.ConvertToTimestamp(dir.LastWriteTimeUtc),
                        SCSUtilities.ConvertToTimestamp(dir.CreationTimeUtc),
                        SCSPathType.FOLDER,
                        DEF_REMOTE_ID_LOCAL, DEF_REMOTE_ID,
                        DEF_REMOTE_MTIME, DEF_REVISION, DEF_CHECKSUM, synctype);

                    // For a recorded folder, children are scanned only when Update returns
                    // UPDATED; any other return code leaves the subtree unscanned in this pass.
                    scanChildren = (retcode == SCSCacheDB.RetCode.UPDATED);
                }

                if (scanChildren)
                {
                    ScanSubEntry(dir, synctype);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("Scan Folder Error - {0}, localPath:{1}", e.Message, localPath));
                SCSStatus.isNeedRescan = true;
            }
        }

        /// <summary>
        /// Diffs the server's sync list against the cache and returns at once when a rescan is
        /// already flagged. The server time is saved before the list is fetched, so the next
        /// UpdateByList starts from it.
        /// </summary>
        private static void UpdateFileList()
        {
            try
            {
                if (SCSStatus.isNeedRescan)
                    return;

                SCSSyncType synctype = SCSSyncType.SYNC;
                long servTime = SCSWebAPI.GetWebAPIServerTimeStamp();
                // A zero or negative server time leaves SCSC_SYNC_MTIME unchanged.
                if (servTime > 0)
                {
                    Properties.Settings.Default.SCSC_SYNC_MTIME = servTime;
                    Properties.Settings.Default.Save();
                }

                FileList list = SCSFileMeta.GetFileList<FileList>(synctype);
                // A missing list or list body is not an error: UpdateLocal still runs, but
                // WorkingQueueToCacheDB is skipped.
                if (list == null || list.fileList == null)
                {
                    Logger.Debug("File List is null.");
                    SCSApplicationContext.sCacheDB.UpdateLocal(synctype);
                    return;
                }

                foreach (FileTpl file in list.fileList)
                {
                    // A pause mid-list returns without flushing the working queue or calling
                    // UpdateLocal.
                    if (SCSStatus.IsPaused())
                        return;
                    CheckFile(file, synctype);
                }

                SCSApplicationContext.sCacheDB.WorkingQueueToCacheDB();
                SCSApplicationContext.sCacheDB.UpdateLocal(synctype); // update new br_id

            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("Update File List Error - {0}", e.Message));
                SCSStatus.isNeedRescan = true;
            }
        }

        /// <summary>
        /// Here the list is fetched before the overload below reads the server time, the reverse of
        /// the order in UpdateFileList.
        /// </summary>
        private static void UpdateSubscribedFileList()
        {
            UpdateSubscribedFileList(SCSFileMeta.GetFileList<SubscribedFileList>(SCSSyncType.SHARED));
        }

        /// <summary>
        /// Does the same steps as UpdateFileList for the shared tree, writing SCSC_SHARED_MTIME,
        /// except that the list comes from the caller. It returns early on a flagged rescan, even
        /// if the list is already in hand.
        /// </summary>
        public static void UpdateSubscribedFileList(SubscribedFileList list)
        {
            try
            {
                if (SCSStatus.isNeedRescan)
                    return;

                SCSSyncType synctype = SCSSyncType.SHARED;
                long servTime = SCSWebAPI.GetWebAPIServerTimeStamp();
                if (servTime > 0)
                {
                    Properties.Settings.Default.SCSC_SHARED_MTIME = servTime;
                    Properties.Settings.Default.Save();
                }

                if (list == null || list.subscribedFileList == null)
                {
                    Logger.Debug("Subscribed File List is null.");
                    SCSApplicationContext.sCacheDB.UpdateLocal(synctype);
                    return;
                }

                foreach (SubscribedFileTpl file in list.subscribedFileList)
                {
                    if (SCSStatus.IsPaused())
                        return;
                    CheckFile(file, synctype);
                }

                SCSApplicationContext.sCacheDB.WorkingQueueToCacheDB();
                SCSApplicationContext.sCacheDB.UpdateLocal(synctype); // update new br_id
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("Update Subscribed File List Error - {0}", e.Message));
                SCSStatus.isNeedRescan = true;
            }
        }

        /// <summary>
        /// Applies one server entry. The root "/" bypasses name and path validation. Any other
        /// entry with an invalid name or path goes to the error list, keyed by path plus name, and
        /// is not applied.
        /// </summary>
        private static void CheckFile(FileTpl file, SCSSyncType synctype)
        {
            // PATCH - in some extreme condition, name or path is null
            if (file.name != "/")
            {
                if (SCSUtilIO.IsPathInvalid(file.name) || SCSUtilIO.IsPathInvalid(file.path))
                {
                    Logger.Warn(string.Format("INVALID NAME/PATH - id:{0}, path:{1}, name:{2}", file.id, file.path, file.name));
                    SCSFileHashList.AddToErrorList(file.path + file.name, SCSEventItem.RetCode.ERR_INVALID_NAME);
                    return;
                }
            }

            // For path "/docs/" and name "a.txt", both this and the error-list key give
            // "/docs/a.txt".
            string curFullPath = file.name == "/" ? "/" : Path.Combine(file.path, file.name); 
            // The raw type and status numbers are cast to enums; a true result from ByPassNoSync
            // drops the entry without touching the cache.
            if (!SCSNoSync.ByPassNoSync(curFullPath, (SCSPathType)file.type, (SCSFileStatusType)file.status))
                SCSApplicationContext.sCacheDB.UpdateRemote(curFullPath, synctype, file);
        }

    }
}
