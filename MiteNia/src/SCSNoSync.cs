/*
 * Decides which server paths are kept out of sync, and how queued actions change when one side of
 * a move or rename is excluded. An instance opens a SQLite table of excluded paths seeded with
 * fixed file names, and RefreshHash copies its rows into two static hashtables. Every static check
 * reads those hashtables, so rows added or cleaned take effect only after RefreshHash. IsNoSync
 * combines the sync-mode setting, the file-name regex and table, retry errors, shared-path rules
 * and user folders, then repeats the check on the parent folder.
 */
using System;
using System.Collections;
using System.IO;

namespace MiteNia
{
    class SCSNoSync
    {
        private const string DEF_LOG_PREFIX = "[NOSYNC DB]";

        private const string DEF_NOSYNC_DB_FILE = "nosync.db";

        private string _dbPath;
        private System.Data.SQLite.SQLiteConnection _dbConnection = null;
        private System.Data.SQLite.SQLiteTransaction _dbTrac = null;
        public bool isInited { get; set; }

        /// <summary>
        /// Stored in lower case because IsNoSync lowers the file name before looking it up in
        /// noSyncFileNameTable.
        /// </summary>
        private string[] DEF_NOSYNC_STATIC_FILES = { "desktop.ini", "thumbs.db", ".ds_store", "icon\r" };
        
        /// <summary>
        /// Matches, ignoring case, names starting with "~$" or ".~" and names starting with "~" and
        /// ending in ".tmp". For example "~$Report.docx" and "~WRL0001.tmp" match, and "a~.tmp"
        /// does not.
        /// </summary>
        private const string DEF_REGEX_PATTERN = @"^\~\$|^\.\~|^\~.*\.tmp$";
        private static System.Text.RegularExpressions.Regex _regexDefault = new System.Text.RegularExpressions.Regex(DEF_REGEX_PATTERN, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        /// <summary>
        /// Static and shared by every instance; keys are paths and values are null, and RefreshHash
        /// rebuilds both tables from the database.
        /// </summary>
        public static Hashtable noSyncDirTable = new System.Collections.Hashtable();
        public static Hashtable noSyncFileNameTable = new System.Collections.Hashtable();

        public enum NoSyncType
        {
            STATIC_FILE,
            USER_DEFINED_FOLDER
        }

        /// <summary>
        /// Each new instance opens its own connection and reruns the full database initialisation
        /// on the file in the data directory; Close releases the connection.
        /// </summary>
        public SCSNoSync()
        {
            _dbPath = Path.Combine(SCSUtilIO.CreateDataDir(), DEF_NOSYNC_DB_FILE);

            InitNoSyncDB();
        }

        /// <summary>
        /// Close may be called on any instance; it also closes a connection whose init failed
        /// after it was opened.
        /// </summary>
        public void Close()
        {
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                isInited = false;
            }
        }

        /// <summary>
        /// VACUUM cannot run inside a transaction, so the drop and compaction come before
        /// BeginTransaction. The table creation and seeding then share one transaction. Because Add
        /// catches its own errors, a failed seed row is only logged and the transaction still
        /// commits. isInited becomes true only when every step before it returned.
        /// </summary>
        private void InitNoSyncDB()
        {
            try
            {
                _dbConnection = new System.Data.SQLite.SQLiteConnection("Data Source=" + _dbPath + ";" + SCSUtilities.DEF_SQLITE_DB_CONN);
                _dbConnection.Open();

                using (System.Data.SQLite.SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "DROP TABLE IF EXISTS EFS_NOSYNC_TBL";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "VACUUM";
                    cmd.ExecuteNonQuery();
                }
                
                using (System.Data.SQLite.SQLiteTransaction tran = _dbConnection.BeginTransaction())
                {
                    using (System.Data.SQLite.SQLiteCommand cmd = _dbConnection.CreateCommand())
                    {
                        cmd.CommandText = @"CREATE TABLE IF NOT EXISTS SCS_NOSYNC_TBL (
                                    path    TEXT PRIMARY KEY NOT NULL,
                                    type    INTEGER
                              )";

                        cmd.ExecuteNonQuery();
                    }

                    // REPLACE lets reseeding repeat on every start: rows left from an earlier run
                    // are overwritten, not duplicated, since path is the primary key.
                    foreach (string path in DEF_NOSYNC_STATIC_FILES)
                    {
                        Add(path, NoSyncType.STATIC_FILE);
                    }

                    tran.Commit();
                }

                // isInited stays false on any exception; Close still closes the connection.
                this.isInited = true;
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                this.isInited = false;
                Logger.Error(string.Format("Failed to Init NoSyncDB - {0}, errCode:{1}", e.Message, e.ResultCode));
            }
            catch (Exception e)
            {
                this.isInited = false;
                Logger.Error(string.Format("Failed to Init NoSyncDB - {0}", e.Message));
            }
        }

        /// <summary>
        /// Stores the transaction in _dbTrac for CommitTransaction; errors are logged and not
        /// thrown, so the caller gets no signal that none started.
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                _dbTrac = _dbConnection.BeginTransaction();
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Logger.Error(string.Format("{0} BEGIN TRANSACTION ERROR - {1}, errCode:{2}",
                    DEF_LOG_PREFIX, e.Message, e.ResultCode));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("{0} BEGIN TRANSACTION ERROR - {1}", DEF_LOG_PREFIX, e.Message));
            }
        }

        /// <summary>
        /// Commits the transaction from the last BeginTransaction, so it must follow that call; any
        /// failure is only logged.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                _dbTrac.Commit();
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Logger.Error(string.Format("{0} COMMIT TRANSACTION ERROR - {1}, errCode:{2}",
                    DEF_LOG_PREFIX, e.Message, e.ResultCode));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("{0} COMMIT TRANSACTION ERROR - {1}", DEF_LOG_PREFIX, e.Message));
            }
        }

        /// <summary>
        /// Inserts or overwrites the row for path with the numeric type, so adding the same path
        /// twice keeps one row with the latest type. A null or empty path raises
        /// ArgumentNullException, which the catch below logs, so nothing is written and the caller
        /// sees no error.
        /// </summary>
        public void Add(string path, NoSyncType type)
        {
            try
            {
                if (String.IsNullOrEmpty(path)) throw new ArgumentNullException("NULL PATH");

                using (System.Data.SQLite.SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "REPLACE INTO SCS_NOSYNC_TBL (path, type) VALUES (@p_path, @p_type)";
                    cmd.Parameters.AddWithValue("@p_path", path);
                    cmd.Parameters.AddWithValue("@p_type", (int)type);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Logger.Error(string.Format("Failed to Add NoSyncDB - {0}, path:{1}, errCode:{2}", e.Message, path, e.ResultCode));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Add NoSyncDB - {0}, path:{1}", e.Message, path));
            }
        }

        /// <summary>
        /// Deletes only USER_DEFINED_FOLDER rows and leaves the seeded file names; the hashtables
        /// keep the old folders until RefreshHash runs.
        /// </summary>
        public void Clean()
        {
            try
            {
                using (System.Data.SQLite.SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM SCS_NOSYNC_TBL WHERE type = @p_type";
                    cmd.Parameters.AddWithValue("@p_type", (int)NoSyncType.USER_DEFINED_FOLDER);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Logger.Error(string.Format("Failed to Reset NoSyncTable - {0}, errCode:{1}", e.Message, e.ResultCode));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Reset NoSyncTable - {0}, ", e.Message));
            }
        }

        /// <summary>
        /// Clears both static tables, then refills them from every row: folder rows go to
        /// noSyncDirTable, file rows go to noSyncFileNameTable, and unknown type numbers are
        /// skipped. The primary key on path keeps Hashtable.Add from meeting a duplicate key. If
        /// the read fails partway, the tables stay partly filled and the error is only logged.
        /// </summary>
        public void RefreshHash()
        {
            try
            {
                noSyncDirTable.Clear();
                noSyncFileNameTable.Clear();
                using (System.Data.SQLite.SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM SCS_NOSYNC_TBL";
                    using (System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                string path = reader.GetString(0);
                                NoSyncType type = (NoSyncType)reader.GetInt32(1);
                                switch (type)
                                {
                                    case NoSyncType.USER_DEFINED_FOLDER:
                                        noSyncDirTable.Add(path, null);
                                        break;
                                    case NoSyncType.STATIC_FILE:
                                        noSyncFileNameTable.Add(path, null);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Data.SQLite.SQLiteException e)
            {
                Logger.Error(string.Format("Failed to Refresh NoSyncTable - {0}, errCode:{1}", e.Message, e.ResultCode));
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to Refresh NoSyncTable - {0}, ", e.Message));
            }
        }
        public static bool IsFolderNoSync(string path)
        {
            return IsNoSync(path, SCSPathType.FOLDER);
        }
        public static bool IsFileNoSync(string path)
        {
            return IsNoSync(path, SCSPathType.FILE);
        }
        /// <summary>
        /// Null or empty is never excluded. The sync mode settles the two roots first: ONLY
        /// excludes "/Shared" but not "/", ALL excludes neither, and CUSTOM excludes either one
        /// exactly when it is in noSyncDirTable.
        /// </summary>
        public static bool IsNoSync(string path, SCSPathType pathType)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            else
            {
                SCSFormSettings.SyncMode syncMode = (SCSFormSettings.SyncMode)Properties.Settings.Default.SCSC_SYNC_MODE;
                if (syncMode == SCSFormSettings.SyncMode.ONLY)
                {
                    if (path == "/Shared")
                        return true;
                    else if (path == "/")
                        return false;
                }
                else if (syncMode == SCSFormSettings.SyncMode.ALL)
                {
                    if (path == "/" || path == "/Shared")
                        return false;
                }
                else if (syncMode == SCSFormSettings.SyncMode.CUSTOM)
                {
                    if (path == "/" || path == "/Shared")
                        return noSyncDirTable.Contains(path);
                }

                // File-name rules apply only to the path first asked about, because the recursive
                // parent check always passes FOLDER.
                if (pathType != SCSPathType.FOLDER)
                {
                    string fileName = SCSUtilIO.GetNameOfPath(path);

                    if (_regexDefault.IsMatch(fileName))
                    {
                        return true;
                    }
                    else
                    {
                        // A file named "Desktop.INI" is lowered to "desktop.ini", so it matches
                        // the seeded entry in any folder.
                        if (noSyncFileNameTable.Contains(fileName.ToLower()))
                        {
                            return true;
                        }
                    }
                }

                // A path for which IsErrorOverRetry is true is excluded and, as a side effect,
                // passed to AddToShowErrorList, so even a status query can add entries there.
                if (SCSFileHashList.IsErrorOverRetry(path))
                {
                    SCSFileHashList.AddToShowErrorList(path);
                    return true;
                }

                if (SCSSharedPath.IsNoSync(path))
                    return true;

                // In CUSTOM mode a listed path is excluded. Otherwise, in every mode, the check
                // repeats on GetDirOfPath(path) as a folder, so a file under a listed folder is
                // excluded through its parent.
                if (syncMode == SCSFormSettings.SyncMode.CUSTOM)
                {
                    // With no user folders, the parent walk is skipped and false is returned, so
                    // parents are not checked for retry errors or SCSSharedPath rules either.
                    if (noSyncDirTable.Count <= 0)
                    {
                        return false;
                    }
                    else
                    {
                        if (noSyncDirTable.Contains(path))
                        {
                            return true;
                        }
                    }
                }

                // 루트 또는 /Shared까지 올라감 ! 부모경로도 검색
                return IsNoSync(SCSUtilIO.GetDirOfPath(path), SCSPathType.FOLDER);
            }
        }
        /// <summary>
        /// Returns true when the queued action should be skipped. Otherwise it may rewrite path,
        /// opath and actionType so that only the side outside the exclusions is synced. opath
        /// counts only for MOVE_FROMS, RENAME_FROMS and RENAME_TOS, and only when it is non-empty.
        /// </summary>
        public static bool GetNoSyncAction(SCSPathType pathType, ref string path, ref string opath, ref SCSActionType actionType)
        {
            bool hasOpath = false;
            if ((actionType == SCSActionType.MOVE_FROMS ||
                 actionType == SCSActionType.RENAME_FROMS ||
                 actionType == SCSActionType.RENAME_TOS) &&
                 !string.IsNullOrEmpty(opath))
            {
                hasOpath = true;
            }

            // PATH체크 먼저
            if (IsNoSync(path, pathType))
            {
                // NOSYNC의 경우 SKIP을 수행 ! 이때 PATH가 NOSYNC인데 OPATH가 NOSYNC가 아닌경우 OPATH를 DELETE한다.
                if (hasOpath && !IsNoSync(opath, pathType))
                {
                    Logger.Debug(string.Format("NOSYNC - DELETE opath INSTEAD, path:{0}, opath:{1}", path, opath));
                    // Example: RENAME_TOS with path "/~$a.docx", caught by the regex, and an opath
                    // "/a.docx" that is not excluded becomes DELETE_TOS of "/a.docx" with an empty
                    // opath. MOVE_FROMS and RENAME_FROMS become DELETE_FROMS.
                    path = opath;
                    opath = "";
                    actionType = actionType == SCSActionType.RENAME_TOS ? SCSActionType.DELETE_TOS : SCSActionType.DELETE_FROMS;
                    return false;
                }
                else
                {
                    if(actionType == SCSActionType.DELETE_TOS || actionType == SCSActionType.DELETE_FROMS)
                    {
                        // An excluded path that is being deleted and is in the error file list is
                        // taken off that list, and the delete still runs because false is
                        // returned.
                        if(SCSFileHashList.sErrorFileList.Contains(path))
                        {
                            SCSFileHashList.RemoveFromErrorList(path);
                            Logger.Debug(string.Format("NOSYNC - DO DELETE ERROR FILE, path:{0}", path));
                            return false;
                        }
                    }

                    Logger.Debug(string.Format("NOSYNC - PASS, path:{0}, opath:{1}", path, opath));
                    return true;
                }
            }
            else
            {
                // NOSYNC가 아닌 경우 OPATH가 NOSYNC이면 UPDATE로 변경
                if (hasOpath && IsNoSync(opath, pathType))
                {
                    Logger.Debug(string.Format("NOSYNC - UPDATE path INSTEAD, path:{0}, opath:{1}", path, opath));
                    opath = "";
                    // Reverse case: the excluded opath is dropped and the action becomes an update
                    // of path alone, UPDATE_TOS for RENAME_TOS and UPDATE_FROMS otherwise.
                    actionType = actionType == SCSActionType.RENAME_TOS ? SCSActionType.UPDATE_TOS : SCSActionType.UPDATE_FROMS;
                }
                return false;
            }
        }

        /// <summary>
        /// Acts only in CUSTOM mode. The temporary instance reruns the database initialisation,
        /// adds path as a user folder, reloads the static tables and closes.
        /// </summary>
        public static void SetDefaultSharedNoSync(string path)
        {
            if ((SCSFormSettings.SyncMode)Properties.Settings.Default.SCSC_SYNC_MODE == SCSFormSettings.SyncMode.CUSTOM)
            {
                Logger.Debug(string.Format("ADD Shared Folder to NoSync - path:{0}", path));

                SCSNoSync nosync = new SCSNoSync();
                nosync.Add(path, NoSyncType.USER_DEFINED_FOLDER);
                nosync.RefreshHash();
                nosync.Close();
            }
        }

        public static bool ByPassNoSync(string path, SCSPathType pathType)
        {
            return ByPassNoSync(path, pathType, SCSFileStatusType.NORMAL);
        }

        /// <summary>
        /// Skips any path whose status is not NORMAL and any file whose GetDirOfPath is exactly
        /// "/Shared"; everything else is decided by IsNoSync.
        /// </summary>
        public static bool ByPassNoSync(string path, SCSPathType pathType, SCSFileStatusType status)
        {
            if (status != SCSFileStatusType.NORMAL)
                return true;

            if (pathType == SCSPathType.FILE && SCSUtilIO.GetDirOfPath(path) == "/Shared")
                return true;

            return IsNoSync(path, pathType);
        }
    }
}
