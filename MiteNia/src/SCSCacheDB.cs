/*
 * Keeps a local SQLite cache of synced paths and the remote data that belongs to each one, and
 * keeps resume data for chunked uploads in a second table. The constructor opens and prepares the
 * database, so any other call first needs a successful InitCacheDB, which isInited reports. Remote
 * listings reach UpdateRemote, which compares each entry with its cached row. Depending on the
 * result it queues downloads, deletes, renames or conflict handling through
 * SCSApplicationContext.sQueueDB, and it stages cache changes in _dbQueue. WorkingQueueToCacheDB
 * writes the staged changes in one transaction under the static lock that Refresh, InitCacheDB and
 * Rename also take.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Timers;
using Microsoft.Win32;
using System.Net.Security;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Data;
using System.Data.SQLite;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices.ComTypes;

namespace MiteNia
{
    /// <summary>
    /// Wraps one SQLiteConnection that is opened in the constructor and released by Close. Every
    /// public method catches and logs its own exceptions and returns a FAILED, empty or default
    /// value instead of throwing, so callers must check return values.
    /// </summary>
    public class SCSCacheDB
    {
        /// <summary>
        /// Static, so every instance shares this one lock. Refresh, the schema setup, Rename and
        /// the batch flush take it; the single-statement methods run without it.
        /// </summary>
        public static readonly Object _sLockCacheDB = new Object();

        /// <summary>
        /// Set true only after the tables and indexes are created and committed, and set false
        /// again by Close or by any failure during setup.
        /// </summary>
        public bool isInited { get; set; }

        /// <summary>
        /// Result of a write. UPDATED means the statement changed the expected number of rows,
        /// NOUPDATE means it ran but changed a different number, and FAILED means validation failed
        /// or an exception was caught.
        /// </summary>
        public enum RetCode
        {
            UPDATED=1, NOUPDATE=0, FAILED=-1
        };

        /// <summary>
        /// File name only; the constructor joins it to the directory returned by
        /// SCSUtilIO.CreateDataDir.
        /// </summary>
        const String DEF_CACHE_DB_FILE = "cache.db";
        const String DEF_LOG_PREFIX = "[CACHE DB]";
        const String DEF_QUERY_NOCASE = " COLLATE NOCASE";
        String _dbPath;

        /// <summary>
        /// Stays null if the constructor never reached Open, and is reused by every command until
        /// Close.
        /// </summary>
        private SQLiteConnection _dbConnection = null;
        /// <summary>
        /// Holds the transaction between BeginTransaction and CommitTransaction. It is null until
        /// BeginTransaction succeeds.
        /// </summary>
        private SQLiteTransaction _dbTrac = null;
        /// <summary>
        /// Cache items staged by WorkingQueueToCacheDB(item) and written in one batch by
        /// WorkingQueueToCacheDB().
        /// </summary>
        private ThreadSafeQueue<SCSCacheItem> _dbQueue = new ThreadSafeQueue<SCSCacheItem>();

        public SCSCacheDB()
        {
            // The database file lives in the application's data directory; InitCacheDB then opens
            // it or creates it.
            _dbPath = Path.Combine(SCSUtilIO.CreateDataDir(), DEF_CACHE_DB_FILE);
            // InitCacheDB catches its own errors, so construction never throws for database
            // problems; isInited tells the caller whether the cache is usable.
            InitCacheDB();
        }

        /// <summary>
        /// Closes the connection only when setup succeeded, so a second call, or a call after a
        /// failed init, does nothing.
        /// </summary>
        public void Close()
        {
            if(isInited)
            {
                _dbConnection.Close();
                isInited = false;
            }
        }

        /// <summary>
        /// Empties the file cache table under the shared lock and then compacts the file. The chunk
        /// table is left as it is, so upload resume data survives a refresh.
        /// </summary>
        public void Refresh()
        {
            try
            {
                lock (_sLockCacheDB)
                {
                    using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM SCS_FLCACHE_TBL";
                        cmd.ExecuteNonQuery();

                        // VACUUM runs after the DELETE commits, so the freed pages are given back
                        // to the file system.
                        cmd.CommandText = "VACUUM";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} REFRESH ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Opens the connection, drops a table left by an older schema, then creates both tables
        /// and three indexes in one transaction. Both catch blocks set isInited to false, so any
        /// failure leaves the instance marked unusable.
        /// </summary>
        private void InitCacheDB()
        {
            try
            {
                // The path is joined to the shared connection options from
                // SCSUtilities.DEF_SQLITE_DB_CONN to form the connection string.
                _dbConnection = new SQLiteConnection("Data Source=" + _dbPath + ";" + SCSUtilities.DEF_SQLITE_DB_CONN);
                _dbConnection.Open();

                // force remove old cache.db version
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // Drops the table kept by an older schema. IF EXISTS makes this a no-op on a
                    // fresh or already cleaned database.
                    cmd.CommandText = "DROP TABLE IF EXISTS EFS_FLCACHE_TBL";
                    cmd.ExecuteNonQuery();

                    // Runs outside the transaction below, because SQLite refuses VACUUM inside an
                    // open transaction.
                    cmd.CommandText = "VACUUM";
                    cmd.ExecuteNonQuery();
                }

                // The schema is built under the shared lock and in one transaction, so either
                // every table and index exists afterwards or none of the new ones do.
                lock (_sLockCacheDB)
                {
                    using (SQLiteTransaction trac = _dbConnection.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                        {
                            // full_path is the key and compares case-insensitively, as does
                            // parent_path. The equality lookups, Delete's match on parent_path and
                            // Rename's subtree matching all rely on these two path columns.
                            cmd.CommandText =
                                @"CREATE TABLE IF NOT EXISTS SCS_FLCACHE_TBL (
                                    full_path    TEXT PRIMARY KEY NOT NULL COLLATE NOCASE,
                                    parent_path	 TEXT NOT NULL COLLATE NOCASE,
                                    file_name	 TEXT,
                                    file_size	 INTEGER,
                                    file_mtime	 INTEGER,
                                    file_ctime	 INTEGER,
                                    file_type	 INTEGER,
                                    remote_id    TEXT,
                                    remote_dirid TEXT,
                                    remote_mtime INTEGER,
                                    revision     INTEGER,
                                    checksum     TEXT,
                                    synctype     INTEGER
                              )";
                            cmd.ExecuteNonQuery();

                            // The three indexes serve the lookups by remote id (GetPathFromId,
                            // GetPathFromDirId, ResetRemoteId and CleanRemoteId), the remote_mtime
                            // filter and sort in GetRecentFilesList, and the synctype filter in
                            // UpdateLocal.
                            cmd.CommandText = "CREATE INDEX IF NOT EXISTS SCS_FLCACHE_REMOTE_ID_IDX on SCS_FLCACHE_TBL (remote_id)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX IF NOT EXISTS SCS_FLCACHE_REMOTE_MTIME_IDX on SCS_FLCACHE_TBL (remote_mtime)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX IF NOT EXISTS SCS_FLCACHE_SYNCTYPE_IDX on SCS_FLCACHE_TBL (synctype)";
                            cmd.ExecuteNonQuery();

                            // One row per upload id. The row holds the upload token, the last
                            // chunk number and the time of the last write; GetUploadResume uses
                            // that time to purge expired rows.
                            cmd.CommandText =
                                @"CREATE TABLE IF NOT EXISTS SCS_FLCHUNK_TBL (
                                    id          TEXT PRIMARY KEY NOT NULL,
                                    token       TEXT,
                                    chunk_id    INTEGER,
                                    mtime       INTEGER
                              )";
                            cmd.ExecuteNonQuery();
                        }

                        trac.Commit();
                    }
                    // Reached only after Commit succeeds, so isInited true means the schema is in
                    // place.
                    isInited = true;
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                isInited = false;
                Logger.Error(String.Format("{0} INIT ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                isInited = false;
                Logger.Error(String.Format("{0} INIT ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Starts a transaction that stays open in _dbTrac until CommitTransaction. It takes no
        /// lock, so the caller must pair the two calls itself.
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                _dbTrac = _dbConnection.BeginTransaction();
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} BEGIN TRANSACTION ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} BEGIN TRANSACTION ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Commits whatever BeginTransaction opened. If no transaction was started, _dbTrac is null
        /// and the resulting exception is only logged.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                _dbTrac.Commit();
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} COMMIT TRANSACTION ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} COMMIT TRANSACTION ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Writes a full cache row with REPLACE, which inserts a new row or overwrites the row that
        /// has the same full_path. A null or empty full_path is rejected before any SQL runs and
        /// yields FAILED.
        /// </summary>
        public RetCode Update(String full_path, String parent_path, String file_name, long file_size, long file_mtime, long file_ctime, SCSPathType file_type, String remote_id, String remote_dirid,
                            long remote_mtime, long revision, String checksum, SCSSyncType synctype)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                // The exception is caught below, logged and turned into FAILED; it never reaches
                // the caller.
                if (String.IsNullOrEmpty(full_path))
                    throw (new System.ArgumentNullException("NULL PATH"));

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText =
                        @"REPLACE INTO SCS_FLCACHE_TBL (
                                                        full_path, 
                                                        parent_path, 
                                                        file_name, 
                                                        file_size, 
                                                        file_mtime, 
                                                        file_ctime, 
                                                        file_type,
                                                        remote_id,
                                                        remote_dirid,
                                                        remote_mtime, 
                                                        revision, 
                                                        checksum,
                                                        synctype
                                                  ) VALUES (
                                                        @p_full_path, 
                                                        @p_parent_path, 
                                                        @p_file_name, 
                                                        @p_file_size, 
                                                        @p_file_mtime, 
                                                        @p_file_ctime, 
                                                        @p_file_type,
                                                        @p_remote_id,
                                                        @p_remote_dirid,
                                                        @p_remote_mtime,  
                                                        @p_revision, 
                                                        @p_checksum,
                                                        @p_synctype)";

                    cmd.Parameters.AddWithValue("@p_full_path", full_path);
                    cmd.Parameters.AddWithValue("@p_parent_path", parent_path);
                    cmd.Parameters.AddWithValue("@p_file_name", file_name);
                    cmd.Parameters.AddWithValue("@p_file_size", file_size);
                    cmd.Parameters.AddWithValue("@p_file_mtime", file_mtime);
                    cmd.Parameters.AddWithValue("@p_file_ctime", file_ctime);
                    cmd.Parameters.AddWithValue("@p_file_type", file_type);
                    cmd.Parameters.AddWithValue("@p_remote_id", remote_id);
                    cmd.Parameters.AddWithValue("@p_remote_dirid", remote_dirid);
                    cmd.Parameters.AddWithValue("@p_remote_mtime", remote_mtime);
                    cmd.Parameters.AddWithValue("@p_revision", revision);
                    cmd.Parameters.AddWithValue("@p_checksum", checksum);
                    // synctype is stored as its integer value, the same form that UpdateLocal
                    // filters on and that GetRecentFilesList casts back.
                    cmd.Parameters.AddWithValue("@p_synctype", (int)synctype);

                    cmd.ExecuteNonQuery();
                }

                // Changes is the row count of the last statement on this connection. A single-row
                // REPLACE normally reports 1, which maps to UPDATED.
                ret = _dbConnection.Changes == 1 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} UPDATE ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, full_path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} UPDATE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, full_path));
            }

            return ret;
        }

        /// <summary>
        /// Forwards the meta's file record to the FileTpl overload.
        /// </summary>
        public RetCode UpdateRemoteData(String path, FileMeta meta)
        {
            return (UpdateRemoteData(path, meta.file));
        }

        /// <summary>
        /// A file that carries the virus block flag is added to the error list, but its remote data
        /// is still written to the cache below.
        /// </summary>
        public RetCode UpdateRemoteData(String path, FileTpl file)
        {
            if (SCSWebAPI.IsBlockVirusFlag(file.flag))
            {
                SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_VIRUS_FOUND);
                Logger.Debug(String.Format("UPDATE CACHE - VIRUS FOUND, path:{0}", path));
            }

            // Only the remote fields are written; local size, times and type stay as they are.
            return (UpdateRemoteData(path, file.id, file.dirId, file.mtime, file.revision, file.checkSum));
        }

        /// <summary>
        /// Overwrites only the remote columns of an existing row and never inserts one. A path with
        /// no row gives Changes 0, so the result is NOUPDATE.
        /// </summary>
        public RetCode UpdateRemoteData(String full_path, String remote_id, String remote_dirid, long remote_mtime, long revision, String checksum)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                if (String.IsNullOrEmpty(full_path))
                    throw (new System.ArgumentNullException("NULL PATH"));

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText =
                        @"UPDATE OR ABORT SCS_FLCACHE_TBL SET 
                                                        remote_id = @p_remote_id, 
                                                        remote_dirid = @p_remote_dirid,
                                                        remote_mtime = @p_remote_mtime,
                                                        revision = @p_revision,
                                                        checksum = @p_checksum
                                                        WHERE full_path = @p_full_path";

                    cmd.Parameters.AddWithValue("@p_full_path", full_path);
                    cmd.Parameters.AddWithValue("@p_remote_id", remote_id);
                    cmd.Parameters.AddWithValue("@p_remote_dirid", remote_dirid);
                    cmd.Parameters.AddWithValue("@p_remote_mtime", remote_mtime);
                    cmd.Parameters.AddWithValue("@p_revision", revision);
                    cmd.Parameters.AddWithValue("@p_checksum", checksum);

                    cmd.ExecuteNonQuery();
                }

                // Because full_path is the key, at most one row can match, so the result is
                // UPDATED or NOUPDATE.
                ret = _dbConnection.Changes == 1 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} UPDATE REMOTE ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, full_path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} UPDATE REMOTE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, full_path));
            }

            return ret;
        }

        /// <summary>
        /// Moves a cached entry from opath to path together with its whole subtree. Three
        /// statements run in one transaction under the shared lock: deeper descendants first, then
        /// direct children, then the entry itself.
        /// </summary>
        public RetCode Rename(String path, String opath, String file_name)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                if (String.IsNullOrEmpty(opath) || String.IsNullOrEmpty(path))
                    throw (new System.ArgumentNullException("NULL PATH"));

                // Unused below; the third statement computes the new parent again with the same
                // call.
                String parent_path = SCSUtilIO.GetDirOfPath(path);

                lock (_sLockCacheDB)
                {
                    using (SQLiteTransaction trac = _dbConnection.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                        {
                            // The new path keeps the part after the old prefix. For opath "/A" and
                            // path "/B", a row "/A/C/f" becomes "/B/" plus SUBSTR("/A/C/f", 4),
                            // which is "/B/C/f", and its parent "/A/C" becomes "/B/C".
                            cmd.CommandText =
                                @"UPDATE OR ABORT SCS_FLCACHE_TBL SET 
                                                        full_path = @p_new_folder || SUBSTR(full_path, LENGTH(@p_old_folder) + 1),
                                                        parent_path = @p_new_folder || SUBSTR(parent_path, LENGTH(@p_old_folder) + 1)
                                                        WHERE parent_path LIKE @p_path_like ESCAPE '\'";

                            // The trailing slash is included so that LENGTH("/A/") + 1 = 4 points
                            // at the first character after the old folder.
                            cmd.Parameters.AddWithValue("@p_old_folder", opath + "/");
                            cmd.Parameters.AddWithValue("@p_new_folder", path + "/");
                            // The LIKE pattern "opath/%" matches only rows whose parent lies
                            // strictly below opath. Direct children, whose parent equals opath,
                            // are left for the next statement. A '_' or '%' in opath is escaped.
                            cmd.Parameters.AddWithValue("@p_path_like", EscapeLike(opath) + "/%");
                            cmd.ExecuteNonQuery();

                            // Direct children are rebuilt from their own file_name, so a child
                            // "/A/x" whose parent is "/A" becomes "/B/x" with parent "/B".
                            cmd.CommandText =
                                @"UPDATE OR ABORT SCS_FLCACHE_TBL SET 
                                                        full_path = @p_new_folder || file_name,
                                                        parent_path = @p_new_path
                                                        WHERE parent_path = @p_old_path";

                            cmd.Parameters.AddWithValue("@p_old_path", opath);
                            cmd.Parameters.AddWithValue("@p_new_folder", path + "/");
                            cmd.Parameters.AddWithValue("@p_new_path", path);
                            cmd.ExecuteNonQuery();

                            // Renames the entry itself and stores the new name and parent.
                            cmd.CommandText =
                                 @"UPDATE OR ABORT SCS_FLCACHE_TBL SET 
                                                        full_path = @p_new_path,
                                                        parent_path = @p_new_parent,
                                                        file_name = @p_file_name
                                                        WHERE full_path = @p_old_path";

                            cmd.Parameters.AddWithValue("@p_old_path", opath);
                            cmd.Parameters.AddWithValue("@p_new_path", path);
                            cmd.Parameters.AddWithValue("@p_new_parent", SCSUtilIO.GetDirOfPath(path));
                            cmd.Parameters.AddWithValue("@p_file_name", file_name);
                            cmd.ExecuteNonQuery();
                        }

                        trac.Commit();
                    }
                }

                // Changes reflects only this last statement, so UPDATED means a row for opath
                // itself existed. Subtree rows moved by the first two statements are not counted.
                ret = _dbConnection.Changes == 1 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} RENAME ERROR - {1}, path:{2}, opath:{3}, filename:{4}, errCode:{5}", DEF_LOG_PREFIX,
                    ex.Message, path, opath, file_name, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} RENAME ERROR - {1}, path:{2}, opath:{3}, filename:{4}", DEF_LOG_PREFIX,
                    ex.Message, path, opath, file_name));
            }

            return ret;
        }

        // A path as a LIKE pattern's literal part, escaped with '\'.
        internal static string EscapeLike(string path)
        {
            // The backslash is doubled first, so the escapes added for '%' and '_' are not doubled
            // again. For example, "/dir_1" becomes "/dir\_1", and with "/%" appended the pattern
            // matches "/dir_1/x" but not "/dirX1/x".
            return path.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        /// <summary>
        /// Removes an entry and everything below it. The result is UPDATED if at least one row went
        /// away, NOUPDATE if none matched, and FAILED for an empty path or an error.
        /// </summary>
        public RetCode Delete(String full_path)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                if (String.IsNullOrEmpty(full_path))
                    throw (new System.ArgumentNullException("NULL PATH"));

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // The three conditions match the entry itself, its direct children and all
                    // deeper descendants. Delete("/A") removes "/A", "/A/x" and "/A/B/y", but not
                    // "/AB".
                    cmd.CommandText = "DELETE FROM SCS_FLCACHE_TBL WHERE full_path = @p_full_path OR parent_path = @p_full_path OR parent_path LIKE @p_full_path_like ESCAPE '\\'";
                    cmd.Parameters.AddWithValue("@p_full_path", full_path);
                    cmd.Parameters.AddWithValue("@p_full_path_like", EscapeLike(full_path) + "/%");
                    cmd.ExecuteNonQuery();
                }

                // Unlike the other writes, any positive count counts as success, because one call
                // can remove many rows.
                ret = _dbConnection.Changes > 0 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} DELETE ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, full_path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} DELETE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, full_path));
            }

            return ret;
        }

        /// <summary>
        /// Marks every cached row with the DEF_REMOTE_ID placeholder. A row keeps the placeholder
        /// until UpdateRemoteData or Update writes a real id into it.
        /// </summary>
        public void ResetRemoteId()
        {
            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "UPDATE OR ABORT SCS_FLCACHE_TBL SET remote_id = @p_remote_id";
                    cmd.Parameters.AddWithValue("@p_remote_id", SCSSyncDiff.DEF_REMOTE_ID);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} RESET REMOTE ID ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} RESET REMOTE ID ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Deletes every row that still carries the DEF_REMOTE_ID placeholder. After a
        /// ResetRemoteId, these are the rows that no remote id was written to in between.
        /// </summary>
        public void CleanRemoteId()
        {
            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM SCS_FLCACHE_TBL WHERE remote_id = @p_remote_id";
                    cmd.Parameters.AddWithValue("@p_remote_id", SCSSyncDiff.DEF_REMOTE_ID);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} CLEAN REMOTE ID ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} CLEAN REMOTE ID ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Returns the cached type of a path, or UNKNOWN when there is no row or the query fails.
        /// </summary>
        public SCSPathType GetPathType(String path)
        {
            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT file_type FROM SCS_FLCACHE_TBL WHERE full_path = @p_path";
                    cmd.Parameters.AddWithValue("@p_path", path);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                // Returning inside the using blocks still disposes the reader and
                                // the command.
                                return ((SCSPathType)rdr.GetInt16(0));
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} GET PATH TYPE ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} GET PATH TYPE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, path));
            }

            return SCSPathType.UNKNOWN;
        }

        /// <summary>
        /// Reports whether a local file differs from its cached state. It returns false only when a
        /// row matches the path, mtime and size exactly, and then sets checksum to the cached
        /// value.
        /// </summary>
        public bool IsFileUpdated(String path, long mtime, long size, out String checksum)
        {
            // Defaults to "updated", so a missing row or a query error makes the caller treat the
            // file as changed, with an empty checksum.
            bool ret = true;
            checksum = "";

            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // Both values must match. A file with the same size but a different mtime
                    // still counts as updated.
                    cmd.CommandText = "SELECT checksum FROM SCS_FLCACHE_TBL WHERE full_path = @p_path AND file_mtime = @p_mtime AND file_size = @p_size";
                    cmd.Parameters.AddWithValue("@p_path", path);
                    cmd.Parameters.AddWithValue("@p_mtime", mtime);
                    cmd.Parameters.AddWithValue("@p_size", size);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                ret = false;
                                checksum = rdr.GetString(0);
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} CHECK IF FILE UPDATED ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX,
                    ex.Message, path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} CHECK IF FILE UPDATED ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, path));
            }

            return ret;
        }

        /// <summary>
        /// True when the cached remote_mtime for the path is strictly older than mtime. With a
        /// cached value of 100, mtime 150 gives true and mtime 100 gives false; a path with no row
        /// gives false.
        /// </summary>
        public bool QueryPath(String full_path, long mtime)
        {
            bool ret = false;

            try
            {
                if (String.IsNullOrEmpty(full_path))
                {
                    throw (new System.ArgumentNullException("NULL PATH"));
                }

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT 1 FROM SCS_FLCACHE_TBL WHERE full_path = @p_full_path AND remote_mtime < @p_remote_mtime";
                    cmd.Parameters.AddWithValue("@p_full_path", full_path);
                    cmd.Parameters.AddWithValue("@p_remote_mtime", mtime);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            ret = true;
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} QUERY PATH ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, full_path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} QUERY PATH ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, full_path));
            }

            return ret;
        }

        /// <summary>
        /// Resolves a path to its real remote id. The cache is read first, and the file meta
        /// service is asked only when the cached value is missing or a placeholder; synctype is
        /// used only for that fallback.
        /// </summary>
        public String GetRemoteId(String full_path, SCSSyncType synctype)
        {
            // Starts with the placeholder, so a path with no cached row goes to the meta lookup
            // below.
            String ret = SCSSyncDiff.DEF_REMOTE_ID;

            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT remote_id FROM SCS_FLCACHE_TBL WHERE full_path = @p_full_path";
                    cmd.Parameters.AddWithValue("@p_full_path", full_path);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                ret = rdr.GetString(0);
                            }
                        }
                        rdr.Close();
                    }
                }

                // A row that holds either placeholder (the reset marker or the local-only marker)
                // does not count as a known id, so the meta service is asked.
                if (ret == SCSSyncDiff.DEF_REMOTE_ID || ret == SCSSyncDiff.DEF_REMOTE_ID_LOCAL)
                {
                    FileMeta meta = SCSFileMeta.GetFileMeta(full_path, synctype);

                    if (meta.file != null)
                        ret = meta.file.id;
                    else
                        throw (new Exception("NULL META"));
                }

                // Any result that is still empty or a placeholder is an error, so the caller never
                // gets an empty id: failures come back as DEF_REMOTE_ID.
                if (String.IsNullOrEmpty(ret) || ret == SCSSyncDiff.DEF_REMOTE_ID || ret == SCSSyncDiff.DEF_REMOTE_ID_LOCAL)
                    throw (new Exception("INVALID REMOTE ID"));

                return ret;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} GET REMOTE ID ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, full_path, ex.ResultCode));
                return SCSSyncDiff.DEF_REMOTE_ID;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} GET REMOTE ID ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, full_path));
                return SCSSyncDiff.DEF_REMOTE_ID;
            }
        }

        /// <summary>
        /// Builds a path from a parent folder's remote id and a child name. "/" short-circuits to
        /// the root, and an unknown folder id yields "".
        /// </summary>
        public String GetPathFromDirId(String remote_dirid, String fname)
        {
            if (fname == "/")
                return "/";

            String ret = "";

            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // The folder is found by comparing remote_dirid with the remote_id column,
                    // meaning the cache row of the folder itself. LIMIT 1 takes the first match if
                    // several rows share the id.
                    cmd.CommandText = "SELECT full_path FROM SCS_FLCACHE_TBL WHERE remote_id = @p_remote_dirid LIMIT 1";
                    cmd.Parameters.AddWithValue("@p_remote_dirid", remote_dirid);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                ret = rdr.GetString(0);
                            }
                        }
                        rdr.Close();
                    }
                }

                // Joins with exactly one slash. Folder "/Docs" and name "a.txt" give
                // "/Docs/a.txt", folder "/" gives "/a.txt", and an empty name returns the folder
                // path unchanged.
                if (!String.IsNullOrEmpty(ret) && !String.IsNullOrEmpty(fname))
                    ret = ret.EndsWith("/") ? ret + fname : ret + "/" + fname;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} GET PATH FROM DIRID ERROR - {1}, remote_dirid:{2}, fname:{3}, errCode:{4}", DEF_LOG_PREFIX,
                    ex.Message, remote_dirid, fname, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} GET PATH FROM DIRID ERROR - {1}, remote_dirid:{2}, fname:{3}", DEF_LOG_PREFIX,
                    ex.Message, remote_dirid, fname));
            }

            return ret;
        }

        /// <summary>
        /// Returns the cached path of the first row with this remote id, or "" if none exists or
        /// the query fails.
        /// </summary>
        public String GetPathFromId(String remote_id)
        {
            String ret = "";

            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT full_path FROM SCS_FLCACHE_TBL WHERE remote_id = @p_remote_id LIMIT 1";
                    cmd.Parameters.AddWithValue("@p_remote_id", remote_id);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                ret = rdr.GetString(0);
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} GET PATH FROM ID ERROR - {1}, remote_id:{2}, errCode:{3}", DEF_LOG_PREFIX,
                    ex.Message, remote_id, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} GET PATH FROM ID ERROR - {1}, remote_id:{2}", DEF_LOG_PREFIX, ex.Message, remote_id));
            }

            return ret;
        }

        /// <summary>
        /// Builds the list of recently changed items for display, newest first. The result may be
        /// shorter than the setting because entries are filtered and de-duplicated after the query.
        /// </summary>
        public List<RecentFile> GetRecentFilesList()
        {
            List<RecentFile> ret = new List<RecentFile>();

            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // Selects files, plus folders whose ctime equals their mtime, and only those
                    // with a positive remote_mtime. They are ordered by the latest of the three
                    // times; for times 10, 30 and 20 the sort key is 30.
                    cmd.CommandText = @"SELECT full_path, file_name, synctype FROM SCS_FLCACHE_TBL WHERE (file_type = @p_type_file OR (file_type = @p_type_folder AND file_ctime = file_mtime)) AND remote_mtime > 0 ORDER BY max(file_mtime, file_ctime, remote_mtime) DESC LIMIT @p_limit";
                    cmd.Parameters.AddWithValue("@p_type_file", (int)SCSPathType.FILE);
                    cmd.Parameters.AddWithValue("@p_type_folder", (int)SCSPathType.FOLDER);
                    // The row limit comes from the SCSC_RECENT_SHOWN application setting.
                    cmd.Parameters.AddWithValue("@p_limit", Properties.Settings.Default.SCSC_RECENT_SHOWN);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                String full_path = "";
                                String local_path = "";
                                String file_name = "";

                                full_path = rdr.IsDBNull(0) ? "" : rdr.GetString(0);

                                // Column 2 is synctype. It picks which local root
                                // ConvertToLocalPath maps the cache path under.
                                SCSSyncType synctype = (SCSSyncType)rdr.GetInt32(2);
                                if (!String.IsNullOrEmpty(full_path))
                                {
                                    local_path = SCSUtilIO.ConvertToLocalPath(full_path, synctype);
                                }

                                file_name = rdr.IsDBNull(1) ? "" : rdr.GetString(1);

                                // Entries with no name, no local path, or the name "/" are
                                // dropped.
                                if (!String.IsNullOrEmpty(file_name) && !String.IsNullOrEmpty(local_path) && (file_name != "/"))
                                {
                                    RecentFile itemInfo = new RecentFile(file_name, local_path);
                                    // List.Contains compares by RecentFile's Equals, so rows that
                                    // yield equal items appear once.
                                    if (!ret.Contains(itemInfo))
                                    {
                                        ret.Add(itemInfo);
                                    }
                                }
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} GET RECENT FILE LIST ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} GET RECENT FILE LIST ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }

            return ret;
        }

        /// <summary>
        /// Goes through rows of one sync type that still carry the local-only remote id. It queues
        /// an upload for those that still exist on disk and deletes the cache rows of those that do
        /// not; the loop stops early when syncing is paused.
        /// </summary>
        public void UpdateLocal(SCSSyncType synctype)
        {
            try
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // SELECT * returns columns in the CREATE TABLE order, which the index-based
                    // reads below depend on.
                    cmd.CommandText = "SELECT * FROM SCS_FLCACHE_TBL WHERE remote_id = @p_remote_id AND synctype = @p_synctype";
                    cmd.Parameters.AddWithValue("@p_remote_id", SCSSyncDiff.DEF_REMOTE_ID_LOCAL);
                    cmd.Parameters.AddWithValue("@p_synctype", synctype);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // Returns straight out of the loop. The rows not yet read are
                                // handled on a later call.
                                if (SCSStatus.IsPaused())
                                    return;

                                String cache_path = rdr.GetString(0);
                                // Column 4 is file_mtime and column 6 is file_type.
                                long cache_mtime = rdr.GetInt32(4);
                                SCSPathType cache_type = ((SCSPathType)rdr.GetInt32(6));
                                String local_path = SCSUtilIO.ConvertToLocalPath(cache_path, synctype);
                                // Column 7 is remote_id in the table's column order.
                                String remote_id = rdr.GetString(7);

                                // Entries excluded by the no-sync rules are skipped; they are
                                // neither uploaded nor deleted.
                                if (SCSNoSync.ByPassNoSync(cache_path, cache_type))
                                    continue;
                                // The "/Shared" root itself is skipped for the shared sync type.
                                if (cache_path.CompareTo("/Shared") == 0 && synctype == SCSSyncType.SHARED)
                                    continue;

                                // file or folder exists
                                if ((cache_type == SCSPathType.FOLDER && Directory.Exists(local_path)) ||
                                    (cache_type == SCSPathType.FILE && File.Exists(local_path)))
                                {
                                    Logger.Debug(String.Format("UPDATE FROM LOCAL - UPLOAD, path:{0}, synctype:{1}", cache_path, synctype));
                                    // Queues an upload with the cached mtime and type. The cache
                                    // row stays until the queue processes the upload.
                                    SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(cache_path, cache_mtime,
                                                                                SCSActionType.UPDATE_TOS, cache_type, synctype));
                                }
                                else
                                {
                                    Logger.Debug(String.Format("NOT EXISTS ON LOCAL, path:{0}, synctype:{1}", cache_path, synctype));
                                    // Goes through the application-wide cache instance. Its Delete
                                    // also removes any cached descendants of the missing path.
                                    SCSApplicationContext.sCacheDB.Delete(cache_path);
                                }
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} UPDATE LOCAL ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} UPDATE LOCAL ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Reconciles one remote entry with its cache row. The outcome is one of: a normal download
        /// when the path is not cached, a remote delete when the row holds a real remote id,
        /// conflict handling when the types differ, rename and download queueing for local-only
        /// rows, or a staged cache update. All changes are queued or staged; this method writes
        /// nothing to the database itself.
        /// </summary>
        public void UpdateRemote(String path, SCSSyncType synctype, FileTpl file)
        {
            SCSPathType pathType;
            String cache_path;
            String cache_checksum;
            String cache_remote_id;
            long cache_file_mtime;
            int cache_type;

            try
            {
                // The remote type is converted once and used for every queue item built below.
                pathType = ((SCSPathType)file.type);

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText =
                        @"SELECT full_path, checksum, remote_id, file_mtime, file_type FROM SCS_FLCACHE_TBL WHERE full_path = @p_full_path";

                    cmd.Parameters.AddWithValue("@p_full_path", path);

                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // already in cache
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                cache_path = rdr.IsDBNull(0) ? "" : rdr.GetString(0);
                                cache_checksum = rdr.IsDBNull(1) ? "" : rdr.GetString(1);
                                cache_remote_id = rdr.IsDBNull(2) ? "" : rdr.GetString(2);
                                // Column 3 is file_mtime and column 4 is file_type, as listed in
                                // the SELECT above.
                                cache_file_mtime = rdr.GetInt32(3);
                                cache_type = rdr.GetInt32(4);

                                // Throwing here skips all handling for this path; the catch below
                                // only logs it.
                                if (String.IsNullOrEmpty(cache_remote_id))
                                {
                                    throw (new Exception(string.Format("CACHE DATA NULL, path:{0}, remote_id:{1}", path, cache_remote_id)));
                                }

                                // local update
                                if (cache_remote_id != SCSSyncDiff.DEF_REMOTE_ID_LOCAL)
                                {
                                    // file or folder exists in sync folder -> just delete file on cloud
                                    if (Directory.Exists(SCSUtilIO.ConvertToLocalPath(SCSUtilIO.GetDirOfPath(path), synctype)))
                                    {
                                        // Reached for rows that already hold a real remote id. A
                                        // delete of the remote path is queued only if the parent
                                        // folder exists locally.
                                        Logger.Debug(String.Format("UPDATE FROM REMOTE - DELETE, path:{0}, synctype:{1}", path, synctype));

                                        SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, file.mtime, SCSActionType.DELETE_TOS, pathType, synctype));
                                    }
                                }
                                else
                                {
                                    // The remaining branches handle rows still marked local-only.
                                    // A type mismatch (file against folder) is passed to
                                    // ResolveConflict, and nothing further is done for this path.
                                    if (file.type != cache_type)
                                    {
                                        // This overload takes no sync type, unlike the other
                                        // ConvertToLocalPath calls in this class.
                                        String opath = SCSUtilIO.ConvertToLocalPath(cache_path);
                                        Logger.Debug(String.Format("UPDATE FROM REMOTE - TYPE CONFLICT TO RENAME, path:{0}, cache_path:{1}", path, cache_path));

                                        // rename local path
                                        SCSApplicationContext.sQueueDB.ResolveConflict(path, opath, (SCSPathType)file.type, (SCSPathType)cache_type, synctype);
                                        // The remote data is staged even in the conflict case, and
                                        // the return skips the rename and checksum checks.
                                        WorkingQueueToCacheDB(new SCSCacheItem(path, synctype, file));
                                        return;
                                    }

                                    // Full_path compares case-insensitively, so the row found can
                                    // differ from path only in letter case. A rename is considered
                                    // only when the final names differ as .NET strings.
                                    if (path != cache_path)
                                    {
                                        if (SCSUtilIO.GetNameOfPath(path) != SCSUtilIO.GetNameOfPath(cache_path))
                                        {
                                            // The newer side wins. With a remote mtime of 200 and
                                            // a cached mtime of 150, the rename is applied locally
                                            // (RENAME_FROMS); with 150 against 200, the local name
                                            // is pushed to the remote (RENAME_TOS).
                                            if (file.mtime > cache_file_mtime)
                                            {
                                                Logger.Debug(String.Format("UPDATE FROM REMOTE - RENAME, path:{0}, opath:{1}, mtime:{2}, cache_mtime:{3}",
                                                                           path, cache_path, file.mtime, cache_file_mtime));

                                                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, cache_path, file.mtime, SCSActionType.RENAME_FROMS,
                                                                                           SCSQueueStatusType.NEW, pathType, synctype));
                                            }
                                            else
                                            {
                                                Logger.Debug(String.Format("UPDATE FROM LOCAL - RENAME, path:{0}, opath:{1}, mtime:{2}, cache_mtime:{3}",
                                                                            cache_path, path, file.mtime, cache_file_mtime));
                                                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(cache_path, path, file.mtime,SCSActionType.RENAME_TOS,
                                                                                           SCSQueueStatusType.NEW, pathType, synctype));
                                            }


                                        }
                                    }

                                    // checksum same -> just update remote data
                                    if (file.checkSum == cache_checksum)
                                    {
                                        // The checksum check runs even after a rename was queued.
                                        // Matching checksums mean only the remote fields need
                                        // updating, and that update is staged rather than written
                                        // at once.
                                        WorkingQueueToCacheDB(new SCSCacheItem(path, synctype, file));
                                    }
                                    else
                                    {
                                        // A different checksum with a remote mtime that is not
                                        // newer leaves everything as it is: nothing is queued or
                                        // staged.
                                        Logger.Debug(String.Format("CHECKSUM NOT MATCH, path:{0}, remote-checksum:{1}, local-checksum:{2}",
                                                     path, file.checkSum, cache_checksum));
                                        // checksum different -> compare mtime
                                        if (file.mtime > cache_file_mtime)
                                        {
                                            Logger.Debug(String.Format("UPDATE FROM REMOTE - DOWNLOAD, remote-mtime: {0}, local-mtime: {1}", file.mtime, cache_file_mtime));
                                            // remote newer
                                            // a. download if local checksum embedded in cache meta, otherwise
                                            // b. make local checksum by FileUploader until normalized after first upload
                                            file.checkSum = cache_checksum;
                                            // The cached checksum is copied onto the remote record
                                            // before staging, so the row keeps the local checksum
                                            // while the download is queued.
                                            WorkingQueueToCacheDB(new SCSCacheItem(path, synctype, file));
                                            AddQueueToDownload(file, path, pathType, synctype);
                                        }
                                    }
                                }
                            }
                        }
                        // not found in cache -> normal download
                        else
                        {
                            // A path with no cache row is a plain download, still subject to the
                            // virus check.
                            AddQueueToDownload(file, path, pathType, synctype);
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} UPDATE REMOTE ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX,
                    ex.Message, path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} UPDATE REMOTE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, path));
            }
        }

        /// <summary>
        /// Queues a download unless the remote entry has the virus block flag set. A flagged entry
        /// is only recorded in the error list and is never queued.
        /// </summary>
        private void AddQueueToDownload(FileTpl file, String path, SCSPathType pathType, SCSSyncType synctype)
        {
            if (SCSWebAPI.IsBlockVirusFlag(file.flag))
            {
                SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_VIRUS_FOUND);
                Logger.Debug(String.Format("BYPASS DOWNLOAD VIRUS: path:{0}, synctype:{1}", path, synctype));
            }
            else
            {
                Logger.Debug(String.Format("UPDATE FROM REMOTE TO DOWNLOAD: path:{0}, synctype:{1}", path, synctype));

                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, file.mtime, SCSActionType.UPDATE_FROMS, pathType, synctype));
                // After queueing, the path is also added to the done list with its type.
                SCSFileHashList.AddDoneFileList(path, pathType);
            }
        }

        /// <summary>
        /// Reports a download conflict when the local file is newer than its cached mtime, when the
        /// cached remote time is newer than the given meta time, or when the cached remote time is
        /// still the DEF_REMOTE_MTIME placeholder.
        /// </summary>
        public bool CheckIfConflict(String path, long fileMtime, long metaMtime)
        {
            try
            {
                // Both values stay 0 when no row exists, so any positive fileMtime is then
                // reported as a conflict.
                long cacheFileMtime = 0;
                long cacheRemoteMtime = 0;

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = @"SELECT file_mtime, remote_mtime FROM SCS_FLCACHE_TBL WHERE full_path = @p_path LIMIT 1";
                    cmd.Parameters.AddWithValue("@p_path", path);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                cacheFileMtime = rdr.GetInt64(0);
                                cacheRemoteMtime = rdr.GetInt64(1);
                            }
                        }
                        rdr.Close();
                    }
                }


                // For example, with fileMtime 120, a cached file mtime of 100, a cached remote
                // time of 50 and a meta time of 60, the first test alone makes it a conflict.
                if ((fileMtime > cacheFileMtime) || (cacheRemoteMtime > metaMtime) || (cacheRemoteMtime == SCSSyncDiff.DEF_REMOTE_MTIME))
                {
                    Logger.Debug(String.Format("DOWNLOAD FILE CONFLICT - fileMtime:{0}, cacheFileMtime:{1}, cacheRemoteMtime:{2}, metaMtime:{3}",
                                                fileMtime, cacheFileMtime, cacheRemoteMtime, metaMtime));
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} CHECK CONFLICT ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} CHECK CONFLICT ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, path));
            }

            // Also reached after a logged exception, so errors count as no conflict.
            return false;
        }

        /// <summary>
        /// Stages one cache item. The batch is flushed only once the queue grows past
        /// SCSC_QUEUE_LIMIT, so smaller batches wait for an explicit call to the parameterless
        /// overload.
        /// </summary>
        public void WorkingQueueToCacheDB(SCSCacheItem cacheItem)
        {
            try
            {
                _dbQueue.Enqueue(cacheItem);
                // With a limit of 100, the 101st item triggers the flush, which empties the queue.
                if (_dbQueue.Count > Properties.Settings.Default.SCSC_QUEUE_LIMIT)
                {
                    WorkingQueueToCacheDB();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} WORKING QUEUE ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Drains every staged item under the shared lock and inside one transaction, so the batch
        /// is committed with a single Commit.
        /// </summary>
        public void WorkingQueueToCacheDB()
        {
            try
            {
                lock (_sLockCacheDB)
                {
                    using (SQLiteTransaction trac = _dbConnection.BeginTransaction())
                    {
                        while (_dbQueue.Count > 0)
                        {
                            SCSCacheItem cacheItem = _dbQueue.Dequeue();
                            // UpdateRemoteData returns a RetCode, which is ignored here. An item
                            // whose path has no row is simply skipped, and virus-flagged items
                            // also go to the error list.
                            UpdateRemoteData(cacheItem.path, cacheItem.file);
                        }

                        trac.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends the loop, and disposing the transaction without Commit
                // rolls back the rows written so far in this batch.
                Logger.Error(String.Format("{0} WORKING QUEUE ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Starts or restarts the resume record for an upload id: the token is stored, the chunk
        /// counter is set to 0 and the timestamp to now. An empty id returns FAILED without an
        /// error log; an empty token is logged as an error.
        /// </summary>
        public RetCode BeginChunk(String id, string token)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                if (String.IsNullOrEmpty(id))
                {
                    Logger.Debug("NULL ID - NO BEGIN CHUNK");
                    return ret;
                }

                if(String.IsNullOrEmpty(token))
                {
                    throw (new Exception("INVALID NULL TOKEN"));
                }

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText =
                        @"REPLACE INTO SCS_FLCHUNK_TBL (
                                                        id,
                                                        token,
                                                        chunk_id,
                                                        mtime
                                                  ) VALUES ( 
                                                        @p_id,
                                                        @p_token,
                                                        @p_chunk_id,
                                                        @p_mtime)";

                    cmd.Parameters.AddWithValue("@p_id", id);
                    cmd.Parameters.AddWithValue("@p_token", token);
                    // Chunk number 0 marks an upload that has no chunk recorded yet.
                    cmd.Parameters.AddWithValue("@p_chunk_id", 0);
                    cmd.Parameters.AddWithValue("@p_mtime", SCSUtilities.ConvertToTimestamp(DateTime.UtcNow));
                    cmd.ExecuteNonQuery();
                }

                // REPLACE overwrites an earlier record for the same id, so a restarted upload
                // begins again at chunk 0.
                ret = _dbConnection.Changes == 1 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} BEGIN CHUNK ERROR - {1}, id:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, id, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} BEGIN CHUNK ERROR - {1}, id:{2}", DEF_LOG_PREFIX, ex.Message, id));
            }

            return ret;
        }

        /// <summary>
        /// Records the last chunk reached and refreshes the timestamp, which keeps an active upload
        /// from being purged by GetUploadResume. An unknown id gives NOUPDATE and a negative chunk
        /// id gives FAILED.
        /// </summary>
        public RetCode UpdateChunk(String id, long chunkId)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                if (String.IsNullOrEmpty(id))
                {
                    Logger.Debug("NULL ID - NO UPDATE CHUNK");
                    return ret;
                }

                // 0 is allowed, matching the starting value written by BeginChunk.
                if(chunkId < 0)
                {
                    throw (new Exception(String.Format("INVALID CHUNK ID ({0})", chunkId)));
                }

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText =
                        @"UPDATE OR ABORT SCS_FLCHUNK_TBL SET chunk_id = @p_chunk_id, mtime = @p_mtime WHERE id = @p_id";

                    cmd.Parameters.AddWithValue("@p_id", id);
                    cmd.Parameters.AddWithValue("@p_chunk_id", chunkId);
                    cmd.Parameters.AddWithValue("@p_mtime", SCSUtilities.ConvertToTimestamp(DateTime.UtcNow));
                    cmd.ExecuteNonQuery();
                }

                ret = _dbConnection.Changes == 1 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} UPDATE CHUNK ERROR - {1}, id:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, id, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} UPDATE CHUNK ERROR - {1}, id:{2}", DEF_LOG_PREFIX, ex.Message, id));
            }

            return ret;
        }

        /// <summary>
        /// Removes the resume record for one id. The result is NOUPDATE if none existed and FAILED
        /// for an empty id.
        /// </summary>
        public RetCode DeleteChunk(String id)
        {
            RetCode ret = RetCode.FAILED;

            try
            {
                if (String.IsNullOrEmpty(id))
                {
                    Logger.Debug("NULL ID - NO DELETE CHUNK");
                    return ret;
                }

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM SCS_FLCHUNK_TBL WHERE id = @p_id";
                    cmd.Parameters.AddWithValue("@p_id", id);
                    cmd.ExecuteNonQuery();
                }

                ret = _dbConnection.Changes == 1 ? RetCode.UPDATED : RetCode.NOUPDATE;
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} DELETE CHUNK ERROR - {1}, id:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, id, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} DELETE CHUNK ERROR - {1}, id:{2}", DEF_LOG_PREFIX, ex.Message, id));
            }

            return ret;
        }

        /// <summary>
        /// First purges every expired resume record, then returns the token and chunk number stored
        /// for id. An empty id returns null, while an unknown id or an error returns a fresh
        /// UploadResume with its default fields.
        /// </summary>
        public UploadResume GetUploadResume(String id)
        {
            UploadResume ret = new UploadResume();

            try
            {
                if (String.IsNullOrEmpty(id))
                    return null;

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM SCS_FLCHUNK_TBL WHERE mtime < @p_mtime";
                    // Rows are expired when their timestamp is more than DEF_EXPIRED_SECOND before
                    // now. If that limit were 3600, a row last written 3601 seconds ago would be
                    // deleted before the lookup.
                    cmd.Parameters.AddWithValue("@p_mtime", SCSUtilities.ConvertToTimestamp(DateTime.UtcNow) - SCSFileUpload.DEF_EXPIRED_SECOND);
                    cmd.ExecuteNonQuery();
                }

                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT token, chunk_id FROM SCS_FLCHUNK_TBL WHERE id = @p_id LIMIT 1";
                    cmd.Parameters.AddWithValue("@p_id", id);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Reads the stored token and chunk number when a row exists.
                        if (rdr.HasRows)
                        {
                            if (rdr.Read())
                            {
                                ret.token = rdr.GetString(0);
                                ret.chunkId = rdr.GetInt64(1);
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} GET UPLOAD TOKEN ERROR - {1}, id:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, id, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} GET UPLOAD TOKEN ERROR - {1}, id:{2}", DEF_LOG_PREFIX, ex.Message, id));
            }

            return ret;
        }
    }
}
