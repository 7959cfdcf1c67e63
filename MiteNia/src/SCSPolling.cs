/*
 * Keeps the local store in step with server-side changes by polling a web API for each sync type
 * and replaying the returned change list as actions. InitPollingClient starts two endless
 * thread-pool loops, one for SYNC and one for SHARED. Each loop reads its last revision from
 * application settings and requests updates since that revision. When the server answers with
 * retCode 3, UpdateByList fetches the change list and maps each entry's ids to a path through the
 * cache database. It queues the entry, commits it and runs it at once through SCSProcQueue. The
 * newest mtime seen, plus one, is saved back to settings as the next revision; StopDownload halts
 * running downloads that a newer change supersedes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MiteNia
{
    public class SCSPolling
    {
        /// <summary>
        /// Data contract for one change entry. The properties keep lower-case names, which
        /// DataContractJsonSerializer uses as JSON keys when DataMember sets no name.
        /// </summary>
        [DataContract]
        public class UpdateTpl     // Web API JSON
        {
            private string _id;              // autoinc
            private string _fileId;          // file id - 덮어쓰기일 시 이전 이력은 보존
            private string _name;            // file name
            private int _type;               // file(1) / folder(0)
            private string _oldDirId;        // (필수) (not null) (present folder) rename / change 전 현재 dir 정보 (이것이 기본이고 folder)
            private string _newDirId;        // add 시에도 들어가야 하고 이후 3, 4번 action 시 새로운 (target) folder
            /// <summary>
            /// Holds a raw UpdateAction value, cast to that enum in UpdateByList and
            /// ConvertIdToPath.
            /// </summary>
            private int _action;                // UpdateAction type
            private string _clientAddress;      // client 주소 (Web service 에서만 확인 가능)
            private string _sessionId;          // session Id. 등록된 session Id 에서 (복수인 경우 그들 중 하나) upd_path 유발 시 track 위함
            private string _author;             // author email
            /// <summary>
            /// Also serves as the revision cursor: the largest mtime in a list, plus one, becomes
            /// the next requested revision.
            /// </summary>
            private long _mtime;                // unix timestamp (기존 value 이거나, 없으면 적용시간)
            [DataMember]
            public string id
            {
                get { return _id; }
                set { _id = value; }
            }
            [DataMember]
            public string fileId
            {
                get { return _fileId; }
                set { _fileId = value; }
            }
            [DataMember]
            public string name
            {
                get { return _name; }
                set { _name = value; }
            }
            [DataMember]
            public int type
            {
                get { return _type; }
                set { _type = value; }
            }
            [DataMember]
            public string oldDirId
            {
                get { return _oldDirId; }
                set { _oldDirId = value; }
            }
            [DataMember]
            public string newDirId
            {
                get { return _newDirId; }
                set { _newDirId = value; }
            }
            [DataMember]
            public int action
            {
                get { return _action; }
                set { _action = value; }
            }
            [DataMember]
            public string clientAddress
            {
                get { return _clientAddress; }
                set { _clientAddress = value; }
            }
            [DataMember]
            public string sessionId
            {
                get { return _sessionId; }
                set { _sessionId = value; }
            }
            [DataMember]
            public string author
            {
                get { return _author; }
                set { _author = value; }
            }
            [DataMember]
            public long mtime
            {
                get { return _mtime; }
                set { _mtime = value; }
            }
        }

        /// <summary>
        /// Response of the updlist request: the inherited APIResponse fields plus the entries. A
        /// null updList is treated as an API error by UpdateByList.
        /// </summary>
        [DataContract]
        public class UpdateList : APIResponse
        {
            private UpdateTpl[] _updList;
            [DataMember]
            public UpdateTpl[] updList
            {
                get { return _updList; }
                set { _updList = value; }
            }
        }

        /// <summary>
        /// Server action codes carried in UpdateTpl.action; any other value leaves the mapped
        /// action at SCSActionType.NONE.
        /// </summary>
        private enum UpdateAction
        {
            NONE = 0,
            ADD = 1,
            UPDATE = 2,
            DELETE = 3,
            RENAME = 4,
        };

        /// <summary>
        /// Set after both polling loops are queued; nothing in this class resets it.
        /// </summary>
        public static bool isInited = false;
        public static void InitPollingClient()
        {
            // Each work item runs PollingClient forever, so these two calls hold two pool threads
            // for the life of the process.
            ThreadPool.QueueUserWorkItem(new WaitCallback(PollingClient), SCSSyncType.SYNC);
            ThreadPool.QueueUserWorkItem(new WaitCallback(PollingClient), SCSSyncType.SHARED);
            isInited = true;
        }

        /// <summary>
        /// Poll loop for one sync type. Every failure is caught inside the loop, logged and
        /// followed by a wait of SCSC_POLLING_WAIT_INTV, so the loop never exits.
        /// </summary>
        private static void PollingClient(object obj)
        {
            SCSSyncType synctype = (SCSSyncType)obj;
            while (true)
            {
                try
                {
                    bool isNosync = false;
                    long curRevision = 0L;
                    if (synctype == SCSSyncType.SYNC)
                    {
                        // A stored revision of zero or less means there is no cursor yet; it is
                        // seeded from GetWebAPIServerTimeStamp and saved before the first request.
                        if (Properties.Settings.Default.SCSC_SYNC_MTIME <= 0)
                        {
                            Properties.Settings.Default.SCSC_SYNC_MTIME = SCSWebAPI.GetWebAPIServerTimeStamp();
                            Properties.Settings.Default.Save();
                        }
                        curRevision = Properties.Settings.Default.SCSC_SYNC_MTIME;
                        // A no-sync mark on the root folder ("/" here, "/Shared" for the shared
                        // type) suspends polling for this type.
                        if(SCSNoSync.IsFolderNoSync("/"))
                            isNosync = true;
                    }
                    else
                    {
                        if (Properties.Settings.Default.SCSC_SHARED_MTIME <= 0)
                        {
                            Properties.Settings.Default.SCSC_SHARED_MTIME = SCSWebAPI.GetWebAPIServerTimeStamp();
                            Properties.Settings.Default.Save();
                        }
                        curRevision = Properties.Settings.Default.SCSC_SHARED_MTIME;
                        if (SCSNoSync.IsFolderNoSync("/Shared"))
                            isNosync = true;
                    }

                    // When syncing is off or the root is no-sync, the thread sleeps one second,
                    // then blocks on eventPausePolling until it is signalled. The loop then
                    // restarts so the revision and flags are read again.
                    if (SCSStatus.IsNotSyncing() || isNosync)
                    {
                        System.Threading.Thread.Sleep(SCSFileTransfer.DEF_ONE_SECOND);
                        Logger.Debug(String.Format("[{0}] POLL PAUSED", synctype));
                        SCSApplicationContext.eventPausePolling.WaitOne();
                        if (!isNosync)
                            Logger.Debug(String.Format("[{0}] POLL CONTINUE", synctype));
                        continue;
                    }

                    string webAPIUrl;
                    // WAITING mode polls the API URL and any other mode polls the notification
                    // URL; either request carries the current revision.
                    if (SCSStatus.mkType == SCSStatus.MKType.WAITING)
                        webAPIUrl = SCSWebAPI.GetWebAPIUrl(synctype);
                    else
                        webAPIUrl = SCSWebAPI.GetWebNTFUrl(synctype);
                    String reqUrl = webAPIUrl + "/update/?revision=" + curRevision.ToString();

                    Logger.Debug(String.Format("[{0}] POLLING, reqUrl:{1}", synctype, reqUrl));
                    SCSWebResponse webRes = SCSUtilities.SendWebRequest(reqUrl);
                    // A failed first request is retried once against the API URL, whichever URL
                    // was used first. Only a second failure sets the network error flag and throws
                    // into the catch below, which waits before the next round.
                    if (webRes.retCode != SCSWebResponse.RetCode.OK)
                    {
                        reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/update/?revision=" + curRevision.ToString();
                        webRes = SCSUtilities.SendWebRequest(reqUrl);
                        if (webRes.retCode != SCSWebResponse.RetCode.OK)
                        {
                            SCSStatus.isNetworkError = true;
                            throw new Exception(String.Format("WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webRes.retCode, webRes.retMsg));
                        }
                    }
                    SCSStatus.isNetworkError = false;

                    APIResponse apires;
                    // Responses outside WAITING mode are deserialized with the extra false
                    // argument, matching the notification URL chosen above.
                    if (SCSStatus.mkType == SCSStatus.MKType.WAITING)
                        apires = SCSUtilities.DeserializeData<APIResponse>(webRes.resData);
                    else
                        apires = SCSUtilities.DeserializeData<APIResponse>(webRes.resData, false);

                    // A pause that began during the request drops this response and starts the
                    // loop over.
                    if (SCSStatus.IsPaused())
                        continue;

                    // retCode 3 triggers a fetch of the change list from the current revision with
                    // isUpdate true. An OK code falls through, and the loop sends the next request
                    // at once without sleeping.
                    if (apires.retCode == 3)
                    {
                        UpdateByList(curRevision, synctype, true);
                    }
                    else if (apires.retCode != (int)SCSWebAPI.RetCode.OK)
                    {
                        Logger.Error(String.Format("[{0}] POLL API ERROR, reqUrl:{1}, retCode:{2}, retMsg:{3}", synctype, reqUrl, apires.retCode, apires.retMsg));
                        // -14 requests a rescan and -24 pauses syncing; every non-OK code other
                        // than 3 then waits one polling interval.
                        if (apires.retCode == -14)
                        {
                            SCSStatus.isNeedRescan = true;
                        }
                        else if (apires.retCode == -24)
                        {
                            SCSApplicationContext.PauseSync();
                        }
                        System.Threading.Thread.Sleep(Properties.Settings.Default.SCSC_POLLING_WAIT_INTV);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("[{0}] POLL ERROR - {1}", synctype, ex.Message));
                    System.Threading.Thread.Sleep(Properties.Settings.Default.SCSC_POLLING_WAIT_INTV);
                }
            }
        }

        /// <summary>
        /// Fetches the changes since revision and applies them one at a time. With isUpdate false,
        /// file updates are skipped, and an empty list leaves the saved revision alone.
        /// </summary>
        public static void UpdateByList(long revision, SCSSyncType synctype, bool isUpdate)
        {
            try
            {
                // A revision of zero or less is never requested.
                if (revision <= 0)
                    return;
                bool isMTimeUp = false;
                long newRevision = 0;

                // This client's own session id, decrypted from settings; entries carrying it are
                // skipped as changes made here.
                String sessionId = Crypto.DESDecrypt(Properties.Settings.Default.SCSC_SESSION);
                String reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/updlist/?revision=" + revision.ToString();
                SCSWebResponse webRes = SCSUtilities.SendWebRequest(reqUrl);
                // A transport failure returns without touching the saved revision, so the next
                // poll asks from the same point.
                if (webRes.retCode != SCSWebResponse.RetCode.OK)
                {
                    Logger.Error(String.Format("UPDLIST - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, retMsg:{2}", reqUrl, webRes.retCode, webRes.retMsg));
                    return;
                }

                UpdateList updlst = SCSUtilities.DeserializeData<UpdateList>(webRes.resData);
                // An API error or a missing list sets isNeedRescan instead of applying anything.
                if (updlst.retCode != (int)SCSWebAPI.RetCode.OK || updlst.updList == null)
                {
                    Logger.Error(String.Format("UPDLIST - WEB API ERROR, reqUrl:{0}, retCode:{1}, retMsg:{2}", reqUrl, updlst.retCode, updlst.retMsg));
                    SCSStatus.isNeedRescan = true;
                    return;
                }

                // An empty list in update mode moves the saved revision to the server timestamp
                // derived from revision. It then waits one polling interval before returning to
                // the poll loop.
                if (updlst.updList.Length == 0)
                {
                    Logger.Debug(String.Format("UPDLIST - NONE RESULT, reqUrl:{0}", reqUrl));
                    if (!isUpdate)
                        return;
                    isMTimeUp = true;
                    UpdateSettingMTime(SCSWebAPI.GetWebAPIServerTimeStamp(revision), synctype);
                    System.Threading.Thread.Sleep(Properties.Settings.Default.SCSC_POLLING_WAIT_INTV);
                    return;
                }

                // Ensures SCSSharedPath.Update runs at most once per call, on the first shared
                // folder entry.
                bool isScannedSharedRoot = false;
                foreach (UpdateTpl updtm in updlst.updList)
                {
                    // A pause aborts the rest of the list and clears isMTimeUp. The saved revision
                    // is therefore not advanced, and the next fetch starts from the same revision,
                    // including entries already applied.
                    if (SCSStatus.IsPaused())
                    {
                        Logger.Debug("UPDLIST - PAUSED TO STOP");
                        isMTimeUp = false;
                        break;
                    }

                    // newRevision tracks the largest mtime, and is taken before the own-session
                    // and invalid-name checks so skipped entries still advance the cursor.
                    if (updtm.mtime > newRevision)
                    {
                        newRevision = updtm.mtime;
                        isMTimeUp = true;
                    }

                    if(updtm.sessionId == sessionId)    // hashvalue 통해서 내가 보낸건지 파악
                        continue;
                    // An entry whose name IsPathInvalid rejects is recorded in the error list
                    // under its resolved path, when one is found, and is not applied.
                    if(SCSUtilIO.IsPathInvalid(updtm.name))
                    {
                        Logger.Warn(String.Format("UPDLIST - INVALID NAME, name:{0}", updtm.name));
                        String localPath = ConvertIdToPath((UpdateAction)updtm.action, updtm.fileId, updtm.newDirId, updtm.name, synctype);
                        if(!String.IsNullOrEmpty(localPath))
                            SCSFileHashList.AddToErrorList(localPath, SCSEventItem.RetCode.ERR_INVALID_NAME);
                        continue;
                    }

                    SCSPathType pathType = (SCSPathType)updtm.type;
                    SCSActionType actionType = SCSActionType.NONE;
                    // ADD and UPDATE both become UPDATE_FROMS. RENAME becomes RENAME_FROMS within
                    // the same parent folder id and MOVE_FROMS across folders.
                    switch ((UpdateAction)updtm.action)
                    {
                        case UpdateAction.ADD:
                            actionType = SCSActionType.UPDATE_FROMS;
                            break;
                        case UpdateAction.UPDATE:
                            actionType = SCSActionType.UPDATE_FROMS;
                            break;
                        case UpdateAction.DELETE:
                            actionType = SCSActionType.DELETE_FROMS;
                            break;
                        case UpdateAction.RENAME:
                            actionType = (updtm.newDirId == updtm.oldDirId) ? SCSActionType.RENAME_FROMS : SCSActionType.MOVE_FROMS;
                            break;
                    }

                    if (!isUpdate && (actionType == SCSActionType.UPDATE_FROMS && pathType == SCSPathType.FILE))
                        continue;   // 단순 비교가 목적일 경우 파일 업데이트는 제외

                    // When no path can be resolved, the entry is only logged and nothing else is
                    // done for it.
                    String path = ConvertIdToPath((UpdateAction)updtm.action, updtm.fileId, updtm.newDirId, updtm.name, synctype);
                    String oldPath = "";
                    if (String.IsNullOrEmpty(path))
                    {
                        Logger.Error(String.Format("UPDLIST - CANNOT GET PATH, fileName:{0}, fileId:{1}, newDirId:{2}, oldDirId:{3}, action:{4}, synctype:{5}", updtm.name, updtm.fileId, updtm.newDirId, updtm.oldDirId, (UpdateAction)updtm.action, synctype));
                    }
                    else
                    {
                        Logger.Debug(String.Format("UPDLIST - path:{0}, fileId:{1}, newDirId:{2}, oldDirId:{3}, mtime:{4}, action:{5}, synctype:{6}", path, updtm.fileId, updtm.newDirId, updtm.oldDirId, updtm.mtime, (UpdateAction)updtm.action, synctype));

                            if ((UpdateAction)updtm.action == UpdateAction.RENAME)
                            {
                                // find oldPath through fileId
                                oldPath = SCSApplicationContext.sCacheDB.GetPathFromId(updtm.fileId);
                                // With no cached old path, the entry goes on only if StopDownload
                                // halted a download of this file id. It is then either turned into
                                // an update or preceded by an extra UPDATE_FROMS queue item;
                                // without a halted download the rename is dropped.
                                if (String.IsNullOrEmpty(oldPath))
                                {
                                    if (StopDownload(updtm.fileId))
                                    {
                                        if (!File.Exists(SCSUtilIO.ConvertToLocalPath(oldPath)))    // check original file exists
                                        {
                                            Logger.Debug(String.Format("UPDLIST - MERGE RENAME TO UPDATE, path:{0}, opath:{1}", path, oldPath));
                                            actionType = SCSActionType.UPDATE_FROMS;
                                        }
                                        else
                                            SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, "", updtm.mtime, SCSActionType.UPDATE_FROMS, SCSQueueStatusType.NEW, pathType, synctype));
                                    }
                                    else
                                    {
                                        Logger.Error(String.Format("UPDLIST - CANNOT GET ORIGINAL PATH, path:{0}, fileId:{1}", path, updtm.fileId));
                                        continue;   // rename 인데 기존 파일 정보가 불명 -> file, sqlite 에 근거없이 이름변경하면 문제될 수 있으니 drop
                                    }
                                }
                            }

                            // A server update supersedes any download of the same file that is
                            // still running, so that download is halted before the new job is
                            // queued.
                            if (actionType == SCSActionType.UPDATE_FROMS)
                            {
                                // stop downloading file action if it might be queued
                                if (StopDownload(updtm.fileId))
                                {
                                    // just ignore dl task - no issue (enqueue next action job)
                                    Logger.Warn(String.Format("UPDLIST - MERGE UPDATE DOWNLOAD, path:{0}, fileId:{1}", path, updtm.fileId));
                                }
                            }

                            // The first shared folder entry refreshes the shared path list. A
                            // shared root folder that is added or updated and already exists
                            // locally is then scanned. Its subscribed file list is refreshed and
                            // the resulting queue committed before the entry itself is queued.
                            if (synctype == SCSSyncType.SHARED && pathType == SCSPathType.FOLDER)
                            {
                                if (!isScannedSharedRoot)
                                {
                                    SCSSharedPath.Update(); // update all shared path & list
                                    isScannedSharedRoot = true;
                                }
                                if (SCSUtilIO.IsPathSharedFolder(path) && isScannedSharedRoot)
                                {
                                    if (actionType == SCSActionType.UPDATE_FROMS)     // shared folder as root to scan - consider acceptTime
                                    {
                                        String localPath = SCSUtilIO.ConvertToLocalPath(path, synctype);
                                        if (Directory.Exists(localPath))
                                        {
                                            Logger.Debug(String.Format("UPDLIST - ADD SHARED FOLDER TO SCAN, localPath:{0}", localPath));
                                            SCSSyncDiff.ScanFolder(localPath, synctype);
                                            SCSSyncDiff.UpdateSubscribedFileList(SCSFileMeta.GetDirFileList<SubscribedFileList>(path, synctype));
                                            SCSApplicationContext.sQueueDB.CommitQueueToDB();
                                        }
                                    }
                                }
                            }

                            // The no-sync rules may rewrite path, oldPath and actionType through
                            // ref; a true result skips the entry.
                            if (SCSNoSync.GetNoSyncAction(pathType, ref path, ref oldPath, ref actionType))
                                continue;
                            // A move is queued as two pending items: a delete of the old path and
                            // an update of the new one. File updates go in as WORKING. Everything
                            // else, deletes and renames included, goes in as one pending item
                            // carrying oldPath.
                            if (actionType == SCSActionType.MOVE_FROMS)  // merge action types into effective ones (include DELETE_FROMS for oldpath)
                            {
                                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(oldPath, "", updtm.mtime, SCSActionType.DELETE_FROMS, SCSQueueStatusType.PEND, pathType, synctype));
                                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, "", updtm.mtime, SCSActionType.UPDATE_FROMS, SCSQueueStatusType.PEND, pathType, synctype));
                            }
                            else if (actionType == SCSActionType.UPDATE_FROMS && pathType == SCSPathType.FILE)
                            {
                                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, "", updtm.mtime, actionType, SCSQueueStatusType.WORKING, pathType, synctype));
                            }
                            else
                            {
                                SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(path, oldPath, updtm.mtime, actionType, SCSQueueStatusType.PEND, pathType, synctype));
                            }
                            // The queue is committed before the job runs and again after it is
                            // marked done.
                            SCSApplicationContext.sQueueDB.CommitQueueToDB();
                            // Clears the queue processor's finished flag and shows the syncing
                            // status message while the job runs.
                            SCSProcQueue.hasFinishedOnce = false;
                            SCSStatus.SetSyncStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SYNC_ING"].ToString());

                            // The entry is executed right away with job id 0 rather than left to
                            // the queue processor. The queued row is marked done only when
                            // DoActionJob reports success.
                            SCSActionJob actionJob = new SCSActionJob(0, path, oldPath, updtm.mtime, actionType, pathType, synctype);

                            // Targets other than deletes are added to the done-file list before
                            // the job runs.
                            if (actionJob.action != SCSActionType.DELETE_FROMS)
                                SCSFileHashList.AddDoneFileList(actionJob.path, actionJob.pathtype);

                            if(SCSProcQueue.DoActionJob(actionJob))
                            {
                                SCSApplicationContext.sQueueDB.SetAsDone(actionJob.path, actionJob.action);
                            }
                            SCSApplicationContext.sQueueDB.CommitQueueToDB();
                    }
                }

                // The next revision is one past the newest mtime seen; for example, mtimes 100,
                // 250 and 180 save 251.
                if (isMTimeUp)
                {
                    UpdateSettingMTime(newRevision + 1, synctype);
                }
            }
            catch (Exception ex)
            {
                // Any failure while applying is logged and followed by one polling interval wait
                // before control returns to the poll loop.
                Logger.Error(String.Format("UPDLIST ERROR - {0}, revision:{1}", ex.Message, revision));
                System.Threading.Thread.Sleep(Properties.Settings.Default.SCSC_POLLING_WAIT_INTV);
            }
        }

        /// <summary>
        /// Resolves an entry to a path through the cache database. ADD and RENAME look up the name
        /// under the new parent folder id, and every other action looks up the file id, falling
        /// back to the name under the parent. For SHARED entries other than deletes, a result that
        /// is still empty goes through SCSSharedPath; null or empty means nothing matched.
        /// </summary>
        private static String ConvertIdToPath(UpdateAction updAction, String fileId, String newDirId, String fileName, SCSSyncType synctype)
        {
            String path = null;
            if (updAction == UpdateAction.ADD || updAction == UpdateAction.RENAME)
            {
                path = SCSApplicationContext.sCacheDB.GetPathFromDirId(newDirId, fileName);//new dir면 parent에 저 이름으로 있고
            }
            else
            {
                path = SCSApplicationContext.sCacheDB.GetPathFromId(fileId);
                if (String.IsNullOrEmpty(path))
                {
                    path = SCSApplicationContext.sCacheDB.GetPathFromDirId(newDirId, fileName);    // 빨리 누른건지 rev 다르지만 꼬이는 경우도 있어서 혹시 parent 에서 파일이름으로 검색해서있으면 업뎃
                }
            }
            if (String.IsNullOrEmpty(path) && updAction != UpdateAction.DELETE && synctype == SCSSyncType.SHARED)
            {
                path = SCSSharedPath.GetPath(fileId, newDirId, fileName);
            }
            return path;
        }

        /// <summary>
        /// Stores the revision cursor in the setting for the given sync type and saves the settings
        /// at once, so it persists across restarts.
        /// </summary>
        private static void UpdateSettingMTime(long mtime, SCSSyncType synctype)
        {
            if (synctype == SCSSyncType.SYNC)
            {
                Properties.Settings.Default.SCSC_SYNC_MTIME = mtime;
            }
            else
            {
                Properties.Settings.Default.SCSC_SHARED_MTIME = mtime;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns true when a download for fileId was found and a stop was requested, even if the
        /// download had not ended after the wait. Returns false when no download was listed or an
        /// error occurred.
        /// </summary>
        private static bool StopDownload(String fileId)
        {
            try
            {
                int retry = 0;
                if (SCSFileHashList.sDownloadList.Contains(fileId))
                {
                    String path = SCSFileHashList.sDownloadList[fileId].ToString();
                    if (!String.IsNullOrEmpty(path))
                    {
                        Logger.Debug(String.Format("UPDLIST - STOP DOWNLOAD, path:{0}, fileId:{1}", path, fileId));
                        SCSFileHashList.AddToStopList(path, SCSFileHashList.StopType.POLLING);
                        // Checks once per DEF_ONE_SECOND sleep. The retry test fires on the 32nd
                        // pass, so the wait is capped at 31 sleeps.
                        while (SCSFileHashList.sDownloadList.Contains(fileId))
                        {
                            if (retry++ > 30)
                            {
                                Logger.Warn(String.Format("UPDLIST - STOP DOWNLOAD OVER RETRY, path:{0}, fileId:{1}", path, fileId));
                                break;
                            }
                            Thread.Sleep(SCSFileTransfer.DEF_ONE_SECOND);
                        }
                        // The POLLING stop entry is removed whether or not the download ended, so
                        // it does not outlive this call.
                        SCSFileHashList.RemoveFromStopList(path, SCSFileHashList.StopType.POLLING);
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error(String.Format("UPDLIST - STOP DOWNLOAD ERROR - {0}, fileId:{1}", ex.Message, fileId));
            }
            return false;
        }
    }
}
