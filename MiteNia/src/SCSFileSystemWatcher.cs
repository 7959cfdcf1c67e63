/*
 * Watches a local folder tree and turns file system events into items in the sync queue. The
 * constructor calls InitWatcher, which sets up a FileSystemWatcher. That watcher sends create,
 * change and delete events to OnChanged, renames to OnRenamed, and errors to OnError. The handlers
 * pick an action type and a timestamp for each event. AddToQueue then converts the local paths to
 * server paths using FSWatcherSyncType and inserts a NEW item into the shared queue database.
 * PauseWatcher and ResumeWatcher switch event raising off and on, and the finalizer disposes the
 * watcher.
 */
namespace MiteNia {
    using System;
    using System.Windows.Forms;
    using System.IO;

    internal class SCSFileSystemWatcher {
        /// <summary>
        /// Set in InitWatcher and used by AddToQueue to map local paths to server paths, so every
        /// item this instance queues carries the same sync type.
        /// </summary>
        public SCSSyncType FSWatcherSyncType;
        public FileSystemWatcher FSWatcher = null;

        public SCSFileSystemWatcher(string fPath, SCSSyncType synctype) {
            if (FSWatcher == null)
                InitWatcher(fPath, synctype);
        }

        /// <summary>
        /// The finalizer stops event raising and disposes the watcher through CloseWatcher; any
        /// error there is only logged.
        /// </summary>
        ~SCSFileSystemWatcher() {
            CloseWatcher();
        }

        #region Internal Methods
        private void InitWatcher(string fPath, SCSSyncType synctype) {
            try {
                FSWatcherSyncType = synctype;

                FSWatcher = new FileSystemWatcher();
                FSWatcher.Path = fPath;
                // Only file and directory name changes and last-write changes raise events;
                // changes to attributes, size or security alone do not.
                FSWatcher.NotifyFilter =
                    NotifyFilters.FileName |
                    NotifyFilters.DirectoryName |
                    NotifyFilters.LastWrite;
                FSWatcher.Filter = "*";
                FSWatcher.IncludeSubdirectories = true;
                // The setting is counted in DEF_ONE_K units and used only when it lies between 4
                // and 64 inclusive. For example, a setting of 8 gives a buffer of 8 * DEF_ONE_K,
                // while 2 or 100 leaves the watcher's default buffer size.
                if (Properties.Settings.Default.SCSC_WATCHER_BUFFER >= 4 && Properties.Settings.Default.SCSC_WATCHER_BUFFER <= 64) {
                    FSWatcher.InternalBufferSize = Properties.Settings.Default.SCSC_WATCHER_BUFFER * SCSFileTransfer.DEF_ONE_K;
                }
                // Created, Changed and Deleted share one handler, which tells them apart by
                // ChangeType.
                FSWatcher.Changed += new FileSystemEventHandler(OnChanged);
                FSWatcher.Created += new FileSystemEventHandler(OnChanged);
                FSWatcher.Deleted += new FileSystemEventHandler(OnChanged);
                FSWatcher.Renamed += new RenamedEventHandler(OnRenamed);
                FSWatcher.Error += new ErrorEventHandler(OnError);
                FSWatcher.EnableRaisingEvents = true;
            } catch (Exception ex) {
                Logger.Error(string.Format("P_InitWatcher Error:{0}, path:{1}", ex.Message, fPath));
            }
        }

        private void CloseWatcher() {
            try {
                if (FSWatcher != null) {
                    FSWatcher.EnableRaisingEvents = false;
                    FSWatcher.Dispose();
                }
            } catch (Exception ex) {
                Logger.Error(string.Format("CloseWatcher Error:{0}", ex.Message));
            }
        }

        public void ResumeWatcher(string fPath) {
            try {
                if (FSWatcher != null) {
                    // Events are off while Path changes and are switched back on afterward, so
                    // watching restarts on the new folder.
                    FSWatcher.EnableRaisingEvents = false;
                    FSWatcher.Path = fPath;
                    FSWatcher.EnableRaisingEvents = true;
                }
            } catch (Exception ex) {
                Logger.Error(string.Format("ResumeWatcher Error:{0}, path:{1}", ex.Message, fPath));
            }
        }

        public void PauseWatcher() {
            try {
                if (FSWatcher != null) {
                    FSWatcher.EnableRaisingEvents = false;
                }
            } catch (Exception ex) {
                Logger.Error(string.Format("PauseWatcher Error:{0}, path:{1}", ex.Message, FSWatcher.Path));
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e) {
            try {
                SCSActionType actionType;
                // For a path that exists, the timestamp is its last write time in UTC; a deleted
                // item has none to read, so the Deleted case replaces it with the current UTC
                // time.
                long mtime = SCSUtilities.ConvertToTimestamp(File.GetLastWriteTimeUtc(e.FullPath));

                switch (e.ChangeType) {
                    case WatcherChangeTypes.Created:
                        actionType = SCSActionType.UPDATE_TOS;
                        break;
                    case WatcherChangeTypes.Changed:
                        actionType = SCSActionType.UPDATE_TOS;
                        break;
                    case WatcherChangeTypes.Deleted:
                        actionType = SCSActionType.DELETE_TOS;
                        mtime = SCSUtilities.ConvertToTimestamp(DateTime.UtcNow);
                        break;
                    default:
                        actionType = SCSActionType.UPDATE_TOS;
                        break;
                }

                // Every branch above yields UPDATE_TOS or DELETE_TOS, so any local change clears
                // the quota-exceeded status.
                if (actionType == SCSActionType.DELETE_TOS || actionType == SCSActionType.UPDATE_TOS) SCSStatus.ReleaseQuotaExceededStatus();

                SCSPathType pathType = SCSPathType.UNKNOWN;
                // Deleted paths cannot be inspected, so they keep pathType UNKNOWN; any other
                // event whose path cannot be classified is dropped without being queued.
                if (actionType != SCSActionType.DELETE_TOS) {
                    if (SCSPathType.UNKNOWN == (pathType= SCSUtilIO.GetLocalPathType(e.FullPath))) {
                        return;
                    }
                }

                // Events for items whose parent folder no longer exists, such as contents of a
                // folder that is already gone, are skipped.
                string parentPath = Directory.GetParent(e.FullPath).ToString();
                if (!Directory.Exists(parentPath)) {
                    Logger.Debug(string.Format("BYPASS - PARENT NOT EXISTS, path:{0}", e.FullPath));
                    return;
                }
                
                // Only Created and Changed events can reach here with FOLDER, because deletes
                // leave pathType UNKNOWN. A changed folder is ignored, and a created folder is
                // queued along with everything already inside it.
                if (pathType == SCSPathType.FOLDER) {
                    if (e.ChangeType == WatcherChangeTypes.Changed) {
                        return;
                    } 
                    else if (e.ChangeType == WatcherChangeTypes.Created) {
                        AddFolderToQueue(e.FullPath, mtime);
                        return;
                    }
                }

                AddToQueue(e.FullPath, "", mtime, actionType, pathType);
            } catch (Exception ex) {
                Logger.Error(string.Format("OnChanged Error:{0}, path:{1}", ex.Message, e.FullPath));
            }
        }

        private void OnRenamed(object source, RenamedEventArgs e) {
            try {
                Logger.Info(string.Format("File {0} renamed to {1}", e.OldFullPath, e.FullPath));
                // A rename carries both the new and the old path, the current UTC time, and
                // pathType UNKNOWN.
                AddToQueue(e.FullPath, e.OldFullPath, SCSUtilities.ConvertToTimestamp(DateTime.UtcNow), SCSActionType.RENAME_TOS, SCSPathType.UNKNOWN);
            }  catch (Exception ex) {
                Logger.Error(string.Format("OnRenamed Error:{0}, path:{1}", ex.Message, e.FullPath));
            }
        }

        private void OnError(object source, ErrorEventArgs e) {
            // A buffer overflow means some events were lost, so only the rescan flag is set and
            // watching continues; any other error shows a message and pauses sync.
            if (e.GetException().GetType() == typeof(InternalBufferOverflowException)) {
                Logger.Warn("File System Watcher internal buffer overflow.");
                SCSStatus.isNeedRescan = true;
            } else {
                Logger.Error("Watched directory not accessible.");
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_ERR_SYNCFOLDER"].ToString());
                SCSApplicationContext.PauseSync();
            }
        }

        private void AddToQueue(string localPath, string localOpath, long mtime, SCSActionType actionType, SCSPathType pathType) {
            string servPath = SCSUtilIO.ConvertToServerPath(localPath, FSWatcherSyncType);
            // An empty old path means there is no rename source, so it stays an empty string
            // instead of being converted.
            String servOpath = localOpath == "" ? "" : SCSUtilIO.ConvertToServerPath(localOpath, FSWatcherSyncType);

            SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(servPath, servOpath, mtime, actionType, SCSQueueStatusType.NEW, pathType, FSWatcherSyncType));
        }

        /// <summary>
        /// Queues the folder itself, then its files, then recurses into its subfolders, giving
        /// every entry the created folder's mtime. Subdirectories that are symbolic links are not
        /// followed, so a link that points back up the tree cannot cause endless recursion. An
        /// exception while listing propagates to OnChanged and is logged there, and entries queued
        /// before it stay queued.
        /// </summary>
        private void AddFolderToQueue(string localPath, long mtime) {
            AddToQueue(localPath, "", mtime, SCSActionType.UPDATE_TOS, SCSPathType.FOLDER);

            DirectoryInfo directory = new DirectoryInfo(localPath);
            foreach (FileInfo file in directory.GetFiles()) {
                AddToQueue(file.FullName, "", mtime, SCSActionType.UPDATE_TOS, SCSPathType.FILE);
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories()) {
                if (SCSUtilIO.IsSymbolicLink(subDirectory.FullName)) continue;
                AddFolderToQueue(subDirectory.FullName, mtime);
            }
        }
        #endregion
    };
}
