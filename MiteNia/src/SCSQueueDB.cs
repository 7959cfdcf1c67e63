/*
 * Keeps sync actions in an SQLite table. Each row moves from NEW or RETRY to WORKING, and then to
 * DONE, PEND or a status set later by path and action. Inserts wait in an in-memory buffer that
 * CommitQueueToDB writes in one transaction. Traverse flushes that buffer, picks one row at a time
 * in id order and hands it to SCSProcQueue.DoActionJob, while SetAsDone, SetAsRetry and
 * SetAsPending settle rows afterwards. Statements run under the static lock _sLockQueueDB, and
 * Execute takes it again inside the locked blocks of the other methods. GetPaths feeds StopWorking
 * and IsPathInQueueDB, and ResolveConflict queues the rename, upload and download that settle a
 * name clash.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;

namespace MiteNia
{
    /// <summary>
    /// The queue of sync actions, in queue.db beside the cache. Inserted items are buffered until
    /// CommitQueueToDB writes them; Traverse hands them, in the order they came, to
    /// SCSProcQueue.DoActionJob. A PEND row marks a change the client itself makes in the local
    /// folder, so the watcher events it raises are dropped instead of being sent back to the server.
    /// </summary>
    public class SCSQueueDB
    {
        /// <summary>
        /// This lock is static, so every instance shares it. Monitor locks are reentrant, so the
        /// nested lock in Execute does not block a thread that already holds it.
        /// </summary>
        public static readonly Object _sLockQueueDB = new Object();

        /// <summary>
        /// Set false when InitQueueDB caught an error while opening or creating the table.
        /// </summary>
        public bool isInited { get; set; }

        const String DEF_QUEUE_DB_FILE = "queue.db";
        const String DEF_LOG_PREFIX = "[QUEUE DB]";
        /// <summary>
        /// This is the largest number of sleeps StopWorking makes while transfers under the path
        /// are still WORKING.
        /// </summary>
        const int DEF_STOP_WAIT_TIMES = 30;
        String _dbPath;

        private SQLiteConnection _dbConnection = null;
        /// <summary>
        /// Items wait here until CommitQueueToDB dequeues them into the table, in the order they
        /// were enqueued.
        /// </summary>
        private ThreadSafeQueue<SCSQueueItem> _dbQueue = new ThreadSafeQueue<SCSQueueItem>();

        public SCSQueueDB()
        {
            _dbPath = Path.Combine(SCSUtilIO.CreateDataDir(), DEF_QUEUE_DB_FILE);
            InitQueueDB();
        }

        private void InitQueueDB()
        {
            try
            {
                _dbConnection = new SQLiteConnection("Data Source=" + _dbPath + ";" + SCSUtilities.DEF_SQLITE_DB_CONN);
                _dbConnection.Open();

                // COLLATE NOCASE makes every path and opath comparison in this class ignore case,
                // so "A/b" and "a/B" count as one path. AUTOINCREMENT ids only grow and are not
                // reused, so "id > lastJobId ORDER BY id" in Traverse follows insertion order.
                Execute(@"CREATE TABLE IF NOT EXISTS SCS_QUEUE_TBL (
                            id       INTEGER PRIMARY KEY AUTOINCREMENT,
                            path     TEXT NOT NULL COLLATE NOCASE,
                            opath    TEXT NOT NULL COLLATE NOCASE,
                            mtime    INTEGER,
                            action   INTEGER,
                            status   INTEGER,
                            pathtype INTEGER,
                            synctype INTEGER
                      )");
                // Speeds up the lookups by path in Traverse, IsOwnChange, SetStatus, Delete and
                // GetPaths.
                Execute("CREATE INDEX IF NOT EXISTS SCS_QUEUE_PATH_IDX on SCS_QUEUE_TBL (path)");
                isInited = true;
            }
            catch (SQLiteException ex)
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
        /// Runs one statement with its parameters given as name, value pairs; returns the rows changed.
        /// </summary>
        private int Execute(String sql, params object[] param)
        {
            lock (_sLockQueueDB)
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // param holds pairs: an even index is a name and the next is its value. For
                    // example, ("@p_id", 5) adds @p_id = 5. An odd count makes param[i + 1] go out
                    // of range.
                    for (int i = 0; i < param.Length; i += 2)
                        cmd.Parameters.AddWithValue((String)param[i], param[i + 1]);
                    // Returns the number of rows changed; IsOwnChange relies on it to know whether
                    // any mark matched.
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Empties the queue before a full reconciliation builds it again.
        /// </summary>
        public void Clean()
        {
            try
            {
                lock (_sLockQueueDB)
                {
                    // The buffer is emptied too, so items inserted before Clean cannot reach the
                    // table through a later commit after the DELETE.
                    while (_dbQueue.Count > 0)
                        _dbQueue.Dequeue();
                    Execute("DELETE FROM SCS_QUEUE_TBL");
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} CLEAN ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} CLEAN ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Buffers the item; the buffer is written once it grows past the configured limit, and by
        /// CommitQueueToDB and Traverse.
        /// </summary>
        public void InsertQueue(SCSQueueItem item)
        {
            try
            {
                _dbQueue.Enqueue(item);
                // The commit starts only when the count passes the limit. With a limit of 100, the
                // 101st insert writes all 101 items at once.
                if (_dbQueue.Count > Properties.Settings.Default.SCSC_QUEUE_LIMIT)
                {
                    CommitQueueToDB();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} INSERT QUEUE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, item.path));
            }
        }

        public void CommitQueueToDB()
        {
            try
            {
                lock (_sLockQueueDB)
                {
                    // All buffered rows go in one transaction. If an insert throws, the
                    // transaction is disposed without Commit and its rows are rolled back.
                    using (SQLiteTransaction trac = _dbConnection.BeginTransaction())
                    {
                        while (_dbQueue.Count > 0)
                        {
                            SCSQueueItem item = _dbQueue.Dequeue();
                            // A null opath is stored as "" because the column is NOT NULL.
                            Execute(@"INSERT INTO SCS_QUEUE_TBL (path, opath, mtime, action, status, pathtype, synctype)
                                      VALUES (@p_path, @p_opath, @p_mtime, @p_action, @p_status, @p_pathtype, @p_synctype)",
                                    "@p_path", item.path, "@p_opath", item.opath ?? "", "@p_mtime", item.mtime, "@p_action", (int)item.action,
                                    "@p_status", (int)item.status, "@p_pathtype", (int)item.pathtype, "@p_synctype", (int)item.synctype);
                        }
                        trac.Commit();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} COMMIT QUEUE ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} COMMIT QUEUE ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
            }
        }

        /// <summary>
        /// Runs the next waiting item after lastJobId (NEW or RETRY, and no other item of its path
        /// at work). Returns false when the end of the queue is reached; lastJobId then starts over,
        /// so RETRY items come again on the next pass.
        /// </summary>
        public bool Traverse(ref long lastJobId)
        {
            SCSActionJob job = null;
            bool isNew = false;

            try
            {
                // Flushes the buffer first so items inserted up to now can be selected.
                CommitQueueToDB();

                lock (_sLockQueueDB)
                {
                    using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                    {
                        // Picks the first NEW or RETRY row after lastJobId whose path has no
                        // WORKING row. Take rows 5 (a.txt WORKING), 7 (a.txt NEW) and 9 (b.txt
                        // NEW) with lastJobId 0: row 9 is chosen. Row 7 waits for a later pass, so
                        // two actions on one path never run together.
                        cmd.CommandText =
                            @"SELECT id, path, opath, mtime, action, pathtype, synctype, status FROM SCS_QUEUE_TBL q
                              WHERE id > @p_id AND status IN (@p_new, @p_retry)
                              AND NOT EXISTS (SELECT 1 FROM SCS_QUEUE_TBL w WHERE w.path = q.path AND w.status = @p_working)
                              ORDER BY id LIMIT 1";
                        cmd.Parameters.AddWithValue("@p_id", lastJobId);
                        cmd.Parameters.AddWithValue("@p_new", (int)SCSQueueStatusType.NEW);
                        cmd.Parameters.AddWithValue("@p_retry", (int)SCSQueueStatusType.RETRY);
                        cmd.Parameters.AddWithValue("@p_working", (int)SCSQueueStatusType.WORKING);
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                job = new SCSActionJob(rdr.GetInt64(0), rdr.GetString(1), rdr.GetString(2), rdr.GetInt64(3),
                                    (SCSActionType)rdr.GetInt32(4), (SCSPathType)rdr.GetInt32(5), (SCSSyncType)rdr.GetInt32(6));
                                // Only NEW rows are checked by IsOwnChange; a RETRY row is never
                                // taken for a watcher echo.
                                isNew = rdr.GetInt32(7) == (int)SCSQueueStatusType.NEW;
                            }
                        }
                    }

                    if (job == null)
                    {
                        // Resetting to 0 makes the next call scan from the start, where skipped
                        // and RETRY rows are found again.
                        lastJobId = 0;
                        return false;
                    }

                    // The row becomes WORKING before the lock is released, so another Traverse
                    // cannot pick it or another row of its path.
                    lastJobId = job.jobid;
                    SetStatus(job.jobid, SCSQueueStatusType.WORKING);
                }

                // These copies go by ref to GetNoSyncAction, which may rewrite them. The job takes
                // them only when the item is not dropped.
                string path = job.path, opath = job.opath;
                SCSActionType action = job.action;
                // IsOwnChange runs first, and when it matches, GetNoSyncAction is not called. A
                // dropped item becomes DONE, and true is returned so the caller keeps traversing.
                if ((isNew && IsOwnChange(job)) || SCSNoSync.GetNoSyncAction(job.pathtype, ref path, ref opath, ref action))
                {
                    SetStatus(job.jobid, SCSQueueStatusType.DONE);
                    return true;
                }
                job.path = path;
                job.opath = opath;
                job.action = action;

                Logger.Debug(String.Format("{0} TRAVERSE, id:{1}, path:{2}, opath:{3}, action:{4}", DEF_LOG_PREFIX, job.jobid, path, opath, action));
                // When this returns false, a local delete, rename, move or folder update turns the
                // row into a PEND mark. That happens only while the row is still WORKING, so a
                // status already set through SetAsDone or SetAsRetry during the call is kept.
                if (SCSProcQueue.DoActionJob(job))
                {
                    SetStatus(job.jobid, SCSQueueStatusType.DONE);
                }
                else if (action == SCSActionType.DELETE_FROMS || action == SCSActionType.RENAME_FROMS ||
                         action == SCSActionType.MOVE_FROMS || (action == SCSActionType.UPDATE_FROMS && job.pathtype == SCSPathType.FOLDER))
                {
                    // changed in the local folder: the item now marks that change. A file download
                    // and an upload stay WORKING until their transfer ends.
                    Execute("UPDATE SCS_QUEUE_TBL SET status = @p_status WHERE id = @p_id AND status = @p_working",
                        "@p_status", (int)SCSQueueStatusType.PEND, "@p_id", job.jobid, "@p_working", (int)SCSQueueStatusType.WORKING);
                }
            }
            catch (SQLiteException ex)
            {
                // A database error returns false as the end of the queue does, but lastJobId is
                // not reset here.
                Logger.Error(String.Format("{0} TRAVERSE ERROR - {1}, errCode:{2}", DEF_LOG_PREFIX, ex.Message, ex.ResultCode));
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} TRAVERSE ERROR - {1}", DEF_LOG_PREFIX, ex.Message));
                return false;
            }

            // One item was run or dropped, so the caller may call again for the next one.
            return true;
        }

        /// <summary>
        /// True when a watcher event (a NEW UPDATE_TOS, DELETE_TOS, RENAME_TOS) was raised by a change
        /// the client made itself: a PEND item that made an item where the event sees one made, or
        /// removed one where it sees one removed. Those marks are used up.
        /// </summary>
        private bool IsOwnChange(SCSActionJob job)
        {
            // Only watcher-side actions can echo a change the client made; every other action
            // returns false at once.
            if (job.action != SCSActionType.UPDATE_TOS && job.action != SCSActionType.DELETE_TOS && job.action != SCSActionType.RENAME_TOS)
                return false;

            // Example: RENAME_TOS with path b and opath a gives created b and removed a.
            // DELETE_TOS of a gives created "" and removed a. UPDATE_TOS of a gives created a and
            // removed its opath, or "" when it is null.
            string created = job.action == SCSActionType.DELETE_TOS ? "" : job.path;
            string removed = job.action == SCSActionType.DELETE_TOS ? job.path : job.opath;
            // One UPDATE both tests and consumes the marks: every matching PEND row becomes DONE.
            // For example, a PEND RENAME_FROMS with path b and opath a matches the RENAME_TOS b/a
            // above through both its path and its opath.
            if (Execute(@"UPDATE SCS_QUEUE_TBL SET status = @p_done WHERE status = @p_pend AND (
                            (path = @p_created AND action <> @p_delete) OR
                            (path = @p_removed AND action = @p_delete) OR (opath = @p_removed AND action IN (@p_rename, @p_move)))",
                        "@p_done", (int)SCSQueueStatusType.DONE, "@p_pend", (int)SCSQueueStatusType.PEND,
                        "@p_created", created, "@p_removed", removed ?? "", "@p_delete", (int)SCSActionType.DELETE_FROMS,
                        "@p_rename", (int)SCSActionType.RENAME_FROMS, "@p_move", (int)SCSActionType.MOVE_FROMS) > 0)
            {
                Logger.Debug(String.Format("{0} OWN CHANGE, path:{1}, opath:{2}, action:{3}", DEF_LOG_PREFIX, job.path, job.opath, job.action));
                return true;
            }
            return false;
        }

        private void SetStatus(long jobid, SCSQueueStatusType status)
        {
            // This runs by id with no try; its callers are inside the try of Traverse.
            Execute("UPDATE SCS_QUEUE_TBL SET status = @p_status WHERE id = @p_id", "@p_status", (int)status, "@p_id", jobid);
        }

        private void SetStatus(string path, SCSActionType action, SCSQueueStatusType status)
        {
            try
            {
                // Every non-DONE row with this path and action changes, not just one. For example,
                // two NEW UPDATE_TOS rows of a.txt both take the new status. Errors are logged,
                // not thrown.
                Execute("UPDATE SCS_QUEUE_TBL SET status = @p_status WHERE path = @p_path AND action = @p_action AND status <> @p_done",
                    "@p_status", (int)status, "@p_path", path, "@p_action", (int)action, "@p_done", (int)SCSQueueStatusType.DONE);
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} SET {1} ERROR - {2}, path:{3}, errCode:{4}", DEF_LOG_PREFIX, status, ex.Message, path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} SET {1} ERROR - {2}, path:{3}", DEF_LOG_PREFIX, status, ex.Message, path));
            }
        }

        public void SetAsDone(string path, SCSActionType action)
        {
            SetStatus(path, action, SCSQueueStatusType.DONE);
        }

        public void SetAsRetry(string path, SCSActionType action)
        {
            SetStatus(path, action, SCSQueueStatusType.RETRY);
        }

        public void SetAsPending(string path, SCSActionType action)
        {
            SetStatus(path, action, SCSQueueStatusType.PEND);
        }

        public void Delete(string path, SCSActionType action)
        {
            try
            {
                // Removes the rows of this path and action in any status, DONE included.
                Execute("DELETE FROM SCS_QUEUE_TBL WHERE path = @p_path AND action = @p_action", "@p_path", path, "@p_action", (int)action);
            }
            catch (SQLiteException ex)
            {
                Logger.Error(String.Format("{0} DELETE ERROR - {1}, path:{2}, errCode:{3}", DEF_LOG_PREFIX, ex.Message, path, ex.ResultCode));
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} DELETE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, path));
            }
        }

        /// <summary>
        /// Paths of the path, or of everything under a folder, that are in the given states;
        /// isTransfer keeps only uploads and downloads.
        /// </summary>
        private List<string> GetPaths(string path, SCSPathType pathType, bool isTransfer, params SCSQueueStatusType[] states)
        {
            List<string> ret = new List<string>();
            lock (_sLockQueueDB)
            {
                using (SQLiteCommand cmd = _dbConnection.CreateCommand())
                {
                    // One parameter is added per state. For example, NEW, RETRY and WORKING give
                    // "status IN (@p_status0,@p_status1,@p_status2)".
                    string[] names = new string[states.Length];
                    for (int i = 0; i < states.Length; i++)
                    {
                        names[i] = "@p_status" + i;
                        cmd.Parameters.AddWithValue(names[i], (int)states[i]);
                    }
                    // The isTransfer filter keeps only UPDATE_TOS and UPDATE_FROMS rows. A folder
                    // matches itself and any path below it, so "/docs/" is trimmed to "/docs" and
                    // gives the pattern "/docs/%", which matches "/docs/a.txt" but not "/docsx".
                    cmd.CommandText = "SELECT path FROM SCS_QUEUE_TBL WHERE status IN (" + String.Join(",", names) + ")" +
                        (isTransfer ? " AND action IN (@p_update_tos, @p_update_froms)" : "") +
                        (pathType == SCSPathType.FOLDER ? " AND (path = @p_path OR path LIKE @p_path_like ESCAPE '\\')" : " AND path = @p_path");
                    cmd.Parameters.AddWithValue("@p_update_tos", (int)SCSActionType.UPDATE_TOS);
                    cmd.Parameters.AddWithValue("@p_update_froms", (int)SCSActionType.UPDATE_FROMS);
                    cmd.Parameters.AddWithValue("@p_path", path);
                    // The prefix goes through SCSCacheDB.EscapeLike before the "/%" is added, and
                    // the query names '\' as the escape character.
                    cmd.Parameters.AddWithValue("@p_path_like", SCSCacheDB.EscapeLike(path.TrimEnd('/')) + "/%");
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                            ret.Add(rdr.GetString(0));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Stops the uploads and downloads of the path (or under the folder) before it is renamed
        /// or deleted, and waits until they have ended. Returns true when one was at work.
        /// </summary>
        public bool StopWorking(string path, SCSPathType pathType)
        {
            try
            {
                // The WORKING list is taken once, and each path in it is put on the QUEUE stop
                // list.
                List<string> workingList = GetPaths(path, pathType, true, SCSQueueStatusType.WORKING);
                foreach (string workingPath in workingList)
                {
                    Logger.Debug(String.Format("{0} STOP WORKING, path:{1}", DEF_LOG_PREFIX, workingPath));
                    SCSFileHashList.AddToStopList(workingPath, SCSFileHashList.StopType.QUEUE);
                }
                // The loop re-queries after each sleep and stops once nothing under the path is
                // WORKING. It does not wait at all when nothing was working at the start. The
                // return value reports only the first list, so it is true even when the wait ran
                // out.
                for (int retry = 0; workingList.Count > 0 && retry < DEF_STOP_WAIT_TIMES &&
                     GetPaths(path, pathType, true, SCSQueueStatusType.WORKING).Count > 0; retry++)
                {
                    Thread.Sleep(SCSFileTransfer.DEF_ONE_SECOND);
                }
                // The stop list is cleared on both the normal and the error path, so stale entries
                // cannot stop later transfers.
                SCSFileHashList.ClearStopFileList(SCSFileHashList.StopType.QUEUE);
                return workingList.Count > 0;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} STOP WORKING ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, path));
                SCSFileHashList.ClearStopFileList(SCSFileHashList.StopType.QUEUE);
            }
            return false;
        }

        /// <summary>
        /// True while the path (or something under the folder) waits in the queue or is at work.
        /// </summary>
        public bool IsPathInQueueDB(string serverPath, SCSPathType pathType)
        {
            try
            {
                // PEND and DONE rows do not count. A database error reports false.
                return GetPaths(serverPath, pathType, false, SCSQueueStatusType.NEW, SCSQueueStatusType.RETRY, SCSQueueStatusType.WORKING).Count > 0;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("{0} IS PATH IN QUEUE ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, serverPath));
            }
            return false;
        }

        /// <summary>
        /// The server has a remoteType item where the local folder has a localType item of the same
        /// name: the local one is renamed to "name (n)" and uploaded, the server's one downloaded.
        /// </summary>
        public void ResolveConflict(string servPath, string localPath, SCSPathType remoteType, SCSPathType localType, SCSSyncType synctype)
        {
            try
            {
                // The renamed local copy and its server form are derived from the clashing local
                // path.
                string duplPath = SCSUtilIO.CreateDuplicatePath(localPath, synctype);
                string servDuplPath = SCSUtilIO.ConvertToServerPath(duplPath, synctype);
                // The same timestamp, taken from the current UTC time, is used for all three
                // queued items.
                long mtime = SCSUtilities.ConvertToTimestamp(DateTime.UtcNow);
                Logger.Debug(String.Format("{0} RESOLVE CONFLICT, path:{1}, newPath:{2}", DEF_LOG_PREFIX, localPath, duplPath));

                // The PEND rename mark is committed before the move, so it is already in the table
                // when the watcher's event for the move is traversed and IsOwnChange can use it
                // up.
                InsertQueue(new SCSQueueItem(servDuplPath, servPath, mtime, SCSActionType.RENAME_FROMS, SCSQueueStatusType.PEND, localType, synctype));
                CommitQueueToDB();
                if (localType == SCSPathType.FOLDER)
                {
                    Directory.Move(localPath, duplPath);
                    // the content of the moved folder is uploaded by the rescan
                    SCSStatus.isNeedRescan = true;
                }
                else
                {
                    File.Move(localPath, duplPath);
                }
                // The cache entry of servPath is dropped before the server's item is queued for
                // download.
                SCSApplicationContext.sCacheDB.Delete(servPath);

                // The upload is queued as RETRY rather than NEW, so IsOwnChange is not run on it
                // and cannot use up the PEND mark meant for the watcher's event.
                InsertQueue(new SCSQueueItem(servDuplPath, "", mtime, SCSActionType.UPDATE_TOS, SCSQueueStatusType.RETRY, localType, synctype));
                InsertQueue(new SCSQueueItem(servPath, mtime, SCSActionType.UPDATE_FROMS, remoteType, synctype));
            }
            catch (Exception ex)
            {
                // Items queued before the failure stay in the queue, and servPath is added to the
                // error list with ERR_RENAME.
                Logger.Error(String.Format("{0} RESOLVE CONFLICT ERROR - {1}, path:{2}", DEF_LOG_PREFIX, ex.Message, localPath));
                SCSFileHashList.AddToErrorList(servPath, SCSEventItem.RetCode.ERR_RENAME);
            }
        }
    }
}
