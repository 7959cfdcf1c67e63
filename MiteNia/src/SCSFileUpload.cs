/*
 * Uploads a local file to the cloud service, either as one multipart POST or as a begin/exec/end
 * sequence of gzip-compressed chunks. InitFileUpload hashes the file and compares it with the
 * server's metadata. From that it chooses add, update, skip or a folder/file conflict, writes the
 * cache row, and queues a FileUploadTpl on the upload thread pool. Upload then runs ChunkUpload or
 * FullUpload with retries, re-sends when the local file changed meanwhile, and maps the final code
 * onto error lists, status flags and queue removal. Both modes send bodies through HttpUploadFile,
 * which blocks on an event while two asynchronous callbacks write the request and parse the reply
 * into a shared UploadRequestState.
 */
namespace MiteNia
{
    /// <summary>
    /// Holds only constants and static methods, so the state of each upload travels in its
    /// FileUploadTpl and, per HTTP request, in an UploadRequestState.
    /// </summary>
    internal class SCSFileUpload
    {
        /// <summary>
        /// Stored in upFile.cmd and sent as the "cmd" form field of a full upload.
        /// </summary>
        public const string DEF_STR_UPLOAD = "upload";
        /// <summary>
        /// Action for a path the server has no entry for; switched to DEF_STR_ACTION_UPDATE when
        /// the server already holds a differing file.
        /// </summary>
        public const string DEF_STR_ACTION_ADD = "add";
        public const string DEF_STR_ACTION_UPDATE = "update";
        /// <summary>
        /// The three "cmd" values of a chunked upload: the begin request that returns a token, each
        /// chunk POST, and the final request listing all chunks.
        /// </summary>
        public const string DEF_STR_BEGIN = "bgn";
        public const string DEF_STR_EXEC = "exec";
        public const string DEF_STR_END = "end";
        /// <summary>
        /// Form field name under which the file or chunk bytes are posted.
        /// </summary>
        public const string DEF_STR_FILE_PARAM = "chunkFile";
        public const string DEF_STR_CONTYPE = "application/octet-stream";

        public const string DEF_STR_CHUNK_INIT = "0";
        public const string DEF_STR_CHUNK_WORK = "1";
        public const string DEF_STR_CHUNK_DONE = "2";

        public const int DEF_EXPIRED_SECOND = 1200;
        public const int DEF_WAIT_CHUNK_INTV = 2000;

        /// <summary>
        /// Returns true when no upload is needed: the local file is missing, a folder conflict was
        /// handed off, or the server already has identical content. Returns false when an upload
        /// was queued, a checksum retry was scheduled, or an error occurred. Callers therefore
        /// cannot read false as failure.
        /// </summary>
        public static bool InitFileUpload(string localPath, string servPath, SCSSyncType synctype)
        {
            try
            {
                // A vanished local file counts as handled, so it is not retried.
                if (!System.IO.File.Exists(localPath))
                {
                    Logger.Warn(string.Format("INIT UPLOAD FILE NOT EXISTS, path:{0}", localPath));
                    return true;
                }

                bool isSameFile = false;
                // Defaults written into the cache row when the server has no metadata for the
                // path.
                long lastMtime = SCSSyncDiff.DEF_REMOTE_MTIME;
                long lastRevision = SCSSyncDiff.DEF_REVISION;

                FileUploadTpl upFile = new FileUploadTpl();
                System.IO.FileInfo localFile = new System.IO.FileInfo(localPath);

                upFile.reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + @"/pool/";
                upFile.localPath = localPath;
                upFile.servPath = servPath;

                upFile.fileName = localFile.Name;
                upFile.size = localFile.Length;
                upFile.action = DEF_STR_ACTION_ADD;
                upFile.cmd = DEF_STR_UPLOAD;

                // MD5 of the whole file; an empty result is treated below as an unreadable file.
                upFile.checkSum = SCSUtilIO.GetMD5Hash(localPath);
                // Marker ids: a fileId equal to DEF_REMOTE_ID_LOCAL makes IsRemoteFileId false, so
                // no fileId is posted and no chunk resume is looked up. A dirId equal to
                // DEF_REMOTE_ID triggers the parent lookup further down.
                upFile.fileId = SCSSyncDiff.DEF_REMOTE_ID_LOCAL;
                upFile.dirId = SCSSyncDiff.DEF_REMOTE_ID;
                upFile.status = 1;
                upFile.synctype = synctype;

                // Without a checksum the upload cannot be described to the server, so the queue
                // entry is marked for retry instead.
                if (string.IsNullOrEmpty(upFile.checkSum))
                {
                    Logger.Warn(string.Format("CANNOT GET CHECKSUM - RETRY, path:{0}", servPath));
                    SCSApplicationContext.sQueueDB.SetAsRetry(servPath, SCSActionType.UPDATE_TOS);
                    return false;
                }

                // default flag - DEF_ACTION_ADD
                FileMeta metaFile = SCSFileMeta.GetFileMeta(servPath, synctype);
                // Only when the server knows the path are its mtime, revision and ids taken over;
                // otherwise the action stays add.
                if (metaFile.retCode == (int)SCSWebAPI.RetCode.OK)
                {
                    lastMtime = metaFile.file.mtime;
                    lastRevision = metaFile.file.revision;
                    upFile.dirId = metaFile.file.dirId;
                    upFile.fileId = metaFile.file.id;

                    // cloud disk exists, version item
                    if (metaFile.file.type == (int)SCSPathType.FOLDER)
                    {
                        // The server holds a folder where the local side has a file, so the
                        // conflict is resolved through the queue database and nothing is uploaded.
                        Logger.Debug(string.Format("INIT UPLOAD - TYPE CONFLICT TO RENAME: path:{0}", servPath));
                        SCSApplicationContext.sQueueDB.ResolveConflict(servPath, localPath, SCSPathType.FOLDER, SCSPathType.FILE, synctype);
                        return true;
                    }
                    else if (metaFile.file.checkSum == upFile.checkSum &&
                        metaFile.file.size == upFile.size &&
                        metaFile.file.status == (short)SCSFileStatusType.NORMAL)
                    {
                        // Same checksum, same size and normal status mean the upload is skipped,
                        // but the cache row below is still refreshed.
                        isSameFile = true;
                    }
                    else
                    {
                        upFile.action = DEF_STR_ACTION_UPDATE;
                        Logger.Debug(string.Format("INIT UPLOAD - UPDATE, path:{0}, fileId:{1}, dirId:{2} ", servPath, upFile.fileId, upFile.dirId));
                    }
                }

                // Parent directory of the server path, used both for the dirId lookup and for the
                // cache row.
                string dir = SCSUtilIO.GetDirOfPath(upFile.servPath);
                // A file the server does not know needs its parent folder's remote id from the
                // cache; if that is missing too, the exception lands in the catch, which requests
                // a rescan.
                if (upFile.dirId == SCSSyncDiff.DEF_REMOTE_ID)
                {
                    upFile.dirId = SCSApplicationContext.sCacheDB.GetRemoteId(dir, synctype);
                    if (upFile.dirId == SCSSyncDiff.DEF_REMOTE_ID)
                    {
                        throw new System.Exception("CANNOT GET DIRID");
                    }
                }
                // The cache row is written before any transfer, with the local write and creation
                // times and the remote mtime and revision from the metadata or the defaults.
                SCSApplicationContext.sCacheDB.Update(upFile.servPath, dir, upFile.fileName, upFile.size,
                    SCSUtilities.ConvertToTimestamp(localFile.LastWriteTimeUtc),
                    SCSUtilities.ConvertToTimestamp(localFile.CreationTimeUtc),
                    SCSPathType.FILE, upFile.fileId, upFile.dirId,
                    lastMtime, lastRevision, upFile.checkSum, upFile.synctype);

                // An identical remote file clears any earlier error entry for the path.
                if (isSameFile)
                {
                    SCSFileHashList.RemoveFromErrorList(servPath);
                    Logger.Debug(string.Format("INIT UPLOAD - EXISTS, path:{0}", servPath));
                    return true;
                }

                // Only sizes strictly above DEF_CHUNK_SIZE go chunked. A file of exactly
                // DEF_CHUNK_SIZE bytes is sent whole; one byte more gives two chunks.
                upFile.uploadType = upFile.size > SCSFileTransfer.DEF_CHUNK_SIZE ? (int)UploadType.CHUNK : (int)UploadType.FULL;

                Logger.Debug(string.Format("INIT UPLOAD BEGIN, servPath:{0}, localPath:{1}", servPath, localPath));
                // Registers the pending upload and its size before the work item enters the pool;
                // Upload pairs this with StartThread and EndThread.
                SCSFileTransfer.QueueThread(TransType.UPLOAD, (ulong)upFile.size);
                SCSApplicationContext.sFileTrans.uploadThreadPool.QueueWorkItem<FileUploadTpl>(Upload, upFile);
            }
            catch (System.Exception e)
            {
                // Any failure here only logs and flags a rescan, and the method falls through to
                // return false.
                Logger.Error(string.Format("INIT UPLOAD ERROR - {0}, path:{1}", e.Message, servPath));
                SCSStatus.isNeedRescan = true;
            }
            return false;
        }

        /// <summary>
        /// A virus-flagged result still counts as success, because the server accepted the upload
        /// and returned metadata.
        /// </summary>
        private static bool IsFileUploadOK(TransRetCode retCode)
        {
            return (retCode == TransRetCode.OK || retCode == TransRetCode.WARN_VIRUS);
        }

        /// <summary>
        /// Called after a successful transfer. Re-reads size and MD5, and when either differs
        /// stores the new values in upFile so the next attempt describes the current content. If
        /// the server now has metadata for the path, the action becomes update with the server's
        /// id, so the re-send replaces the version just uploaded. Any exception is logged and
        /// reported as unchanged.
        /// </summary>
        private static bool IsFileUpdated(ref FileUploadTpl upFile)
        {
            try
            {
                // check if file updated during upload
                System.IO.FileInfo localFile = new System.IO.FileInfo(upFile.localPath);
                string checkSum = SCSUtilIO.GetMD5Hash(upFile.localPath);

                // a file that can't be hashed now (locked) is not taken for changed
                if (!string.IsNullOrEmpty(checkSum) && (upFile.size != localFile.Length || upFile.checkSum != checkSum))
                {
                    upFile.size = localFile.Length;
                    upFile.checkSum = checkSum;

                    FileMeta metaFile = SCSFileMeta.GetFileMeta(upFile.servPath, upFile.synctype);
                    if (metaFile.retCode == (int)SCSWebAPI.RetCode.OK)
                    {
                        upFile.action = DEF_STR_ACTION_UPDATE;
                        upFile.fileId = metaFile.file.id;
                    }

                    return true;
                }
            }
            catch (System.Exception e)
            {
                Logger.Warn(string.Format("UPLOAD CHECK FILE UPDATED ERROR - {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Pool worker for one file. Repeats the chosen transfer while it returns RETRY, at most
        /// DEF_MAX_RETRY attempts in total, then records the outcome. The thread counter and icon
        /// refresh in finally run on every path.
        /// </summary>
        private static void Upload(object obj)
        {
            int nThread = SCSFileTransfer.StartThread(TransType.UPLOAD);
            TransRetCode retCode = TransRetCode.OK;

            FileUploadTpl upFile = (FileUploadTpl)obj;
            try
            {
                Logger.Debug(string.Format("UPLOAD BEGIN, path:{0}, nThread:{1}", upFile.servPath, nThread));

                int retry = 0;
                // retry counts attempts that ended in RETRY, whether from the transfer itself or
                // from a detected file change.
                do
                {
                    if (upFile.uploadType == (int)UploadType.CHUNK)
                    {
                        retCode = ChunkUpload(upFile);
                    }
                    else if (upFile.uploadType == (int)UploadType.FULL)
                    {
                        retCode = FullUpload(upFile);
                    }

                    // A file changed during upload is re-sent, and that uses up one of the three
                    // retries too, so a file that keeps changing is not sent forever.
                    if (IsFileUploadOK(retCode) && IsFileUpdated(ref upFile))
                    {
                        retCode = TransRetCode.RETRY;
                        retry += 1;
                        Logger.Debug(string.Format("UPLOAD FILE UPDATED RETRY, url:{0}, path:{1}", upFile.reqUrl, upFile.servPath));
                        continue;
                    }
                    else if (retCode == TransRetCode.RETRY)
                    {
                        retry += 1;
                        Logger.Warn(string.Format("UPLOAD RETRY, url:{0}, path:{1}, RETRY {2}", upFile.reqUrl, upFile.servPath, retry));
                    }
                }
                while (retCode == TransRetCode.RETRY && retry < SCSFileTransfer.DEF_MAX_RETRY);

                // handle errors
                if (retCode == TransRetCode.STOP)
                {
                    SCSFileHashList.RemoveDoneFileList(upFile.servPath);
                    SCSStatus.isNeedRescan = true;
                }
                else if (IsFileUploadOK(retCode))
                {
                    // A virus-flagged file keeps its error-list entry; only a clean OK clears it.
                    if (retCode != TransRetCode.WARN_VIRUS)
                    {
                        SCSFileHashList.RemoveFromErrorList(upFile.servPath);
                    }

                    // A successful update releases the quota-exceeded status.
                    if (upFile.action == DEF_STR_ACTION_UPDATE)
                    {
                        SCSStatus.ReleaseQuotaExceededStatus();
                    }
                }
                else
                {
                    // Quota, permission and file-size errors pass DEF_MAX_RETRY to AddToErrorList;
                    // the generic failure below uses that method's default. Permission and size
                    // errors are also put on the shown error list.
                    if (retCode == TransRetCode.ERR_QUOTA_EXCEED)
                    {
                        SCSStatus.isQuotaExceeded = true;
                        SCSFileHashList.AddToErrorList(upFile.servPath, SCSEventItem.RetCode.ERR_QUOTA_EXCEED, SCSFileTransfer.DEF_MAX_RETRY);
                    }
                    else if (retCode == TransRetCode.ERR_PERM)
                    {
                        SCSFileHashList.AddToShowErrorList(upFile.servPath);
                        SCSFileHashList.AddToErrorList(upFile.servPath, SCSEventItem.RetCode.ERR_PERM, SCSFileTransfer.DEF_MAX_RETRY);
                    }
                    else if (retCode == TransRetCode.ERR_FILESIZE_EXCEED)
                    {
                        SCSFileHashList.AddToShowErrorList(upFile.servPath);
                        SCSFileHashList.AddToErrorList(upFile.servPath, SCSEventItem.RetCode.ERR_FILESIZE_EXCEED, SCSFileTransfer.DEF_MAX_RETRY);
                    }
                    else
                    {
                        SCSStatus.isNeedRescan = true;
                        SCSFileHashList.AddToErrorList(upFile.servPath, SCSEventItem.RetCode.ERR_UPLOAD);
                    }
                }
                // The queue entry is deleted after success and after every mapped failure. An
                // exception before this line leaves it in place.
                SCSApplicationContext.sQueueDB.Delete(upFile.servPath, SCSActionType.UPDATE_TOS);
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("UPLOAD ERROR - {0}, path:{1}", e.Message, upFile.servPath));
                SCSStatus.isNeedRescan = true;
            }
            finally
            {
                // EndThread runs even after an exception, keeping the counter matched with
                // StartThread.
                nThread = SCSFileTransfer.EndThread(TransType.UPLOAD);
                Logger.Debug(string.Format("UPLOAD END, path:{0}, nThread:{1}", upFile.servPath, nThread));
                ShellInterop.RefreshIcon(upFile.servPath, upFile.synctype);
            }
        }

        /// <summary>
        /// Builds the describing fields shared by the full upload and the chunk begin request.
        /// fileId is included only for a real remote id, and rspMode only when non-empty:
        /// FullUpload passes "all", the begin request passes null.
        /// </summary>
        private static System.Collections.Specialized.NameValueCollection GetNameValueCollection(
            string cmd, string action, string fileName, string fileId, string dirId,
            long size, string checkSum, string rspMode)
        {
            System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
            nvc.Add("cmd", cmd);
            nvc.Add("action", action);
            nvc.Add("fileName", fileName);
            if (IsRemoteFileId(fileId))
            {
                nvc.Add("fileId", fileId);
            }
            nvc.Add("dir", dirId);
            nvc.Add("size", size.ToString());
            nvc.Add("checkSum", checkSum);
            if (!string.IsNullOrEmpty(rspMode))
            {
                nvc.Add("rspMode", rspMode);
            }
            return nvc;
        }

        /// <summary>
        /// Sends the whole file in one multipart request. OK and WARN_VIRUS are returned as-is,
        /// STOP as STOP, and the four non-retryable codes through the catch. Anything else becomes
        /// RETRY so Upload tries again. An exception from elsewhere returns the initial
        /// ERR_NOT_RETRY.
        /// </summary>
        private static TransRetCode FullUpload(FileUploadTpl upFile)
        {
            TransRetCode retCode = TransRetCode.ERR_NOT_RETRY;

            try
            {
                Logger.Debug(string.Format("FULL UPLOAD BEGIN, path:{0}", upFile.servPath));
                System.Collections.Specialized.NameValueCollection nvc = GetNameValueCollection(upFile.cmd, upFile.action, upFile.fileName, upFile.fileId, upFile.dirId, upFile.size, upFile.checkSum, "all");

                // upload file
                TransRetCode retHttpVal = HttpUploadFile(upFile.reqUrl, upFile.localPath, upFile.servPath, DEF_STR_FILE_PARAM, DEF_STR_CONTYPE, (int)UploadType.FULL, 0, nvc, upFile.synctype);
                if (IsFileUploadOK(retHttpVal))
                {
                    Logger.Debug(string.Format("FULL UPLOAD DONE, path:{0}", upFile.servPath));
                    return retHttpVal;
                }
                else if (retHttpVal == TransRetCode.ERR_NOT_RETRY ||
                         retHttpVal == TransRetCode.ERR_QUOTA_EXCEED ||
                         retHttpVal == TransRetCode.ERR_PERM ||
                         retHttpVal == TransRetCode.ERR_FILESIZE_EXCEED)
                {
                    retCode = retHttpVal;
                    // retCode is set before the throw, so the catch only logs and the specific
                    // code still reaches Upload.
                    throw new System.Exception("ERROR WITHOUT RETRY");
                }
                else if (retHttpVal == TransRetCode.STOP)
                {
                    Logger.Debug(string.Format("FULL UPLOAD STOP, path:{0}", upFile.servPath));
                    return TransRetCode.STOP;
                }
                else
                {
                    return TransRetCode.RETRY;
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("FULL UPLOAD ERROR - {0}, path:{1}", e.Message, upFile.servPath));
            }
            return retCode;
        }

        /// <summary>
        /// Base64-decodes the token with the system default encoding, splits it on tabs and returns
        /// the second field. For example, a decoded "x\ty\tz" yields "y". It returns null when
        /// there is no tab, and FromBase64String throws on malformed input, which ChunkUpload's
        /// catch turns into ERR_NOT_RETRY.
        /// </summary>
        private static string Token2FileId(string token)
        {
            string str = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(token));
            string[] s = str.Split('\t');
            if (s.Length > 1)
            {
                return s[1];
            }
            return null;
        }

        /// <summary>
        /// True only for a non-empty id that is not the local marker.
        /// </summary>
        private static bool IsRemoteFileId(string fileId)
        {
            return (!string.IsNullOrEmpty(fileId) && fileId != SCSSyncDiff.DEF_REMOTE_ID_LOCAL);
        }

        /// <summary>
        /// Chunked protocol: begin (or resume from the cache), one exec POST per chunk with its own
        /// retry loop, then an end request listing every chunk, whose reply must name the same
        /// path. Failures of the begin or end requests are not retried by Upload, since they return
        /// ERR_NOT_RETRY.
        /// </summary>
        private static TransRetCode ChunkUpload(FileUploadTpl upFile)
        {
            TransRetCode retCode = TransRetCode.ERR_NOT_RETRY;

            long chunkId = 0;
            string postData;
            string token = null;

            string key = "";

            try
            {
                // Number of chunks, rounded up. For example, a size of 10 with a chunk size of 4
                // gives ceil(2.5) = 3 chunks at offsets 0, 4 and 8, the last one holding 2 bytes.
                long nParts = (long)System.Math.Ceiling((double)upFile.size / SCSFileTransfer.DEF_CHUNK_SIZE);

                // get upload resume from local cache
                if (IsRemoteFileId(upFile.fileId))
                {
                    key = SCSUtilIO.GetMD5Hash(System.Text.Encoding.Default.GetBytes(upFile.fileId + upFile.checkSum));
                    UploadResume uploadResume = SCSApplicationContext.sCacheDB.GetUploadResume(key);
                    token = uploadResume.token;
                    chunkId = uploadResume.chunkId;
                }

                // A stored token skips the begin request, and the loop continues from the saved
                // chunkId.
                if (!string.IsNullOrEmpty(token))
                {
                    Logger.Debug(string.Format("CHUNK UPLOAD RESUME, path:{0}, checkSum:{1}, token:{2}", upFile.servPath, upFile.checkSum, token));
                }
                else
                {
                    // The begin request is a plain POST string, not multipart, and its reply
                    // carries the token used by every later request.
                    postData = SCSUtilities.ConvertNVCToString(GetNameValueCollection(DEF_STR_BEGIN, upFile.action, upFile.fileName, upFile.fileId, upFile.dirId, upFile.size, upFile.checkSum, null));
                    Logger.Debug(string.Format("CHUNK UPLOAD BEGIN, path:{0}, reqUrl:{1}, postData:{2}", upFile.servPath, upFile.reqUrl, postData));

                    // begin chunk
                    SCSWebResponse wr = SCSUtilities.SendWebRequest(upFile.reqUrl, "POST", postData);
                    if (wr.retCode != SCSWebResponse.RetCode.OK)
                    {
                        throw new System.Exception(string.Format("BEGIN WEB REQUEST ERROR, retCode:{0}, resMsg:{1}", wr.retCode, wr.retMsg));
                    }

                    BeginChunkResponse apiVal = SCSUtilities.DeserializeData<BeginChunkResponse>(wr.resData);
                    // Quota, permission and file-size codes are mapped. Any other API error keeps
                    // ERR_NOT_RETRY; either way the throw ends the upload.
                    if (apiVal.retCode != (int)SCSWebAPI.RetCode.OK)
                    {
                        if (apiVal.retCode == (int)SCSWebAPI.RetCode.EXCEEDED_QUOTA)
                        {
                            retCode = TransRetCode.ERR_QUOTA_EXCEED;
                        }
                        else if (apiVal.retCode == (int)SCSWebAPI.RetCode.NO_PERMISSION)
                        {
                            retCode = TransRetCode.ERR_PERM;
                        }
                        else if (apiVal.retCode == (int)SCSWebAPI.RetCode.EXCEEDED_FILESIZE)
                        {
                            retCode = TransRetCode.ERR_FILESIZE_EXCEED;
                        }
                        throw new System.Exception(string.Format("BEGIN API ERROR, retCode:({0}), retMsg:{1}", apiVal.retCode, apiVal.retMsg));
                    }

                    token = apiVal.token;

                    // For a new file the remote id is taken from the token, which also makes the
                    // resume record below possible.
                    if (!IsRemoteFileId(upFile.fileId))
                    {
                        upFile.fileId = Token2FileId(token);
                    }

                    // insert upload resume to local cache
                    if (IsRemoteFileId(upFile.fileId))
                    {
                        key = SCSUtilIO.GetMD5Hash(System.Text.Encoding.Default.GetBytes(upFile.fileId + upFile.checkSum));
                        SCSApplicationContext.sCacheDB.BeginChunk(key, token);
                    }

                    Logger.Debug(string.Format("CHUNK UPLOAD BEGIN DONE, path:{0}, token:{1}, nParts:{2}", upFile.servPath, token, nParts));
                }

                // Starts at 0, or at the chunk after the last one confirmed in an earlier run.
                for ( ; chunkId < nParts; ++chunkId)
                {
                    // Checked before every chunk so a stop takes effect between chunks.
                    if (SCSFileTransfer.IsNeedStopped(upFile.servPath))
                    {
                        Logger.Debug(string.Format("CHUNK UPLOAD STOP, path:{0}", upFile.servPath));
                        return TransRetCode.STOP;
                    }

                    // Byte offset of this chunk. The checksum covers the chunk's bytes as read
                    // from the file, before the gzip compression in HttpUploadFile.
                    long chunkBegin = chunkId * SCSFileTransfer.DEF_CHUNK_SIZE;
                    string checkSum = SCSUtilIO.GetChunkMD5Hash(upFile.localPath, chunkBegin, SCSFileTransfer.DEF_CHUNK_SIZE);

                    // HttpUploadFile adds compressedSize and compression to this same collection
                    // by indexer, so a retried chunk overwrites those fields instead of adding
                    // duplicates.
                    System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
                    nvc.Add("cmd", DEF_STR_EXEC);
                    nvc.Add("token", token);
                    nvc.Add("chunkId", chunkId.ToString());
                    nvc.Add("checkSum", checkSum);
                    nvc.Add("dir", upFile.dirId);

                    Logger.Debug(string.Format("CHUNK UPLOAD EXEC ({0}), url:{1}, path:{2}", chunkId, upFile.reqUrl, upFile.servPath));
                    // Per-chunk retry: OK breaks out, and non-retryable codes delete the resume
                    // record and abort. STOP returns while keeping the record, so a later run can
                    // resume; other codes try again.
                    int tryCount = 0;
                    do
                    {
                        TransRetCode retInnerCode = HttpUploadFile(upFile.reqUrl, upFile.localPath, upFile.servPath, DEF_STR_FILE_PARAM, DEF_STR_CONTYPE, (int)UploadType.CHUNK, chunkBegin, nvc, upFile.synctype);
                        if (retInnerCode == TransRetCode.OK)
                        {
                            break;
                        }
                        else if (retInnerCode == TransRetCode.ERR_NOT_RETRY ||
                                 retInnerCode == TransRetCode.ERR_QUOTA_EXCEED ||
                                 retInnerCode == TransRetCode.ERR_PERM ||
                                 retInnerCode == TransRetCode.ERR_FILESIZE_EXCEED)
                        {
                            retCode = retInnerCode;
                            SCSApplicationContext.sCacheDB.DeleteChunk(key);
                            throw new System.Exception(string.Format("EXEC ({0}) ERROR WITHOUT RETRY", chunkId));
                        }
                        else if (retInnerCode == TransRetCode.STOP)
                        {
                            Logger.Debug(string.Format("CHUNK UPLOAD EXEC ({0}) STOP, path:{1}", chunkId, upFile.servPath));
                            return TransRetCode.STOP;
                        }
                        ++tryCount;
                        Logger.Warn(string.Format("CHUNK UPLOAD EXEC ({0}) FAILED, url:{1}, path:{2}, RETRY {3}", chunkId, upFile.reqUrl, upFile.servPath, tryCount));
                    }
                    while (tryCount < SCSFileTransfer.DEF_MAX_RETRY);

                    // tryCount reaches the limit only when every try failed; a break leaves it
                    // below.
                    if (tryCount >= SCSFileTransfer.DEF_MAX_RETRY)
                    {
                        throw new System.Exception(string.Format("EXEC ({0}) FAILED AFTER RETRY {1} TIMES", chunkId, SCSFileTransfer.DEF_MAX_RETRY));
                    }

                    // update upload resume chunk id to local cache
                    SCSApplicationContext.sCacheDB.UpdateChunk(key, chunkId + 1);

                    Logger.Debug(string.Format("CHUNK UPLOAD EXEC ({0}) DONE, path:{1}", chunkId, upFile.servPath));
                }

                // Lists every index from 0 to nParts-1, joined by tabs (3 chunks give "0\t1\t2"),
                // even when earlier chunks were sent in a previous run.
                System.Collections.Generic.List<long> chunkList = new System.Collections.Generic.List<long>();
                for (long i = 0; i < nParts; ++i)
                {
                    chunkList.Add(i);
                }

                postData = SCSUtilities.ConvertNVCToString(new System.Collections.Specialized.NameValueCollection()
                {
                    { "cmd", DEF_STR_END },
                    { "token", token },
                    { "chunkList", string.Join("\t", chunkList.ToArray()) },
                    { "dir", upFile.dirId },
                    { "rspMode", "all" }
                });
                Logger.Debug(string.Format("CHUNK UPLOAD END, path:{0}, reqUrl:{1}, postData:{2}", upFile.servPath, upFile.reqUrl, postData));

                // The end request returns the file metadata, parsed below.
                SCSWebResponse wr2 = SCSUtilities.SendWebRequest(upFile.reqUrl, "POST", postData);
                if (wr2.retCode != SCSWebResponse.RetCode.OK)
                {
                    throw new System.Exception(string.Format("END WEB REQUEST ERROR, retCode:{0}, resMsg:{1}", wr2.retCode, wr2.retMsg));
                }

                // delete chunk to local cache
                SCSApplicationContext.sCacheDB.DeleteChunk(key);

                FileMeta apiVal2 = SCSFileMeta.GetFileMeta(wr2.resData);
                if (apiVal2.retCode != (int)SCSWebAPI.RetCode.OK)
                {
                    throw new System.Exception(string.Format("END API ERROR, retCode:({0}), retMsg:{1}", apiVal2.retCode, apiVal2.retMsg));
                }

                // The server may store the file under another name. In that case the cache is not
                // updated and ERR_NOT_RETRY is returned.
                string serverPath = apiVal2.file.path + apiVal2.file.name;
                if (serverPath != upFile.servPath)
                {
                    Logger.Error(string.Format("CHUNK UPLOAD END ERROR - NAME CHANGED, path:{0}, metaPath:{1}", upFile.servPath, serverPath));
                    return TransRetCode.ERR_NOT_RETRY;
                }
                else
                {
                    // The cache takes the server metadata before the virus check, so a flagged
                    // file is recorded too.
                    SCSApplicationContext.sCacheDB.UpdateRemoteData(upFile.servPath, apiVal2.file);

                    if (SCSWebAPI.IsBlockVirusFlag(apiVal2.file.flag))
                    {
                        Logger.Debug(string.Format("CHUNK UPLOAD END - VIRUS FOUND, path:{0}", upFile.servPath));
                        return TransRetCode.WARN_VIRUS;
                    }

                    Logger.Debug(string.Format("CHUNK UPLOAD END DONE, path:{0}", upFile.servPath));
                    retCode = TransRetCode.OK;
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("CHUNK UPLOAD ERROR - {0}, path:{1}", e.Message, upFile.servPath));
            }
            return retCode;
        }

        /// <summary>
        /// Builds one multipart POST from the fields in nvc plus a file part. For FULL the file
        /// part holds the whole file as read; for CHUNK it holds a gzip of the chunk starting at
        /// begin. Sends it asynchronously and blocks until a callback signals. Returns the
        /// callback's code, or RETRY after an exception here.
        /// </summary>
        private static TransRetCode HttpUploadFile(string reqUrl, string localPath, string servPath, string paramName, string contentType,
                                                   int uType, long begin, System.Collections.Specialized.NameValueCollection nvc, SCSSyncType synctype)
        {
            System.Net.HttpWebRequest request = null;
            System.IO.MemoryStream outputStream = null;
            TransRetCode retCode = TransRetCode.RETRY;

            try
            {
                // A stop requested before the request is built returns STOP without opening the
                // file.
                if (SCSFileTransfer.IsNeedStopped(servPath))
                {
                    Logger.Debug(string.Format("UPLOAD STOP, path:{0}", servPath));
                    return TransRetCode.STOP;
                }
                //formdata话参数
                string boundry = "---------------------------" + System.DateTime.Now.Ticks.ToString("x");
                //请求
                request = (System.Net.HttpWebRequest)SCSUtilities.SetRequest(reqUrl, "POST", "multipart/form-data; boundary=" + boundry, true);

                //--分隔符
                string formdataTemplate = "\r\n--" + boundry + "\r\n";
                //--参数尾
                string footerData = "\r\n--" + boundry + "--\r\n";

                //form 数据头
                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                string fileHeaderTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type:{2}\r\n\r\n";

                // Opened with shared read, write and delete, so other programs can keep changing
                // the file during the upload; Upload detects that afterwards through
                // IsFileUpdated.
                using (System.IO.FileStream inputStream = SCSUtilIO.OpenFileStream(localPath, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete))
                {
                    if (inputStream == null)
                    {
                        throw new System.Exception("NULL FILE STREAM");
                    }

                    // ONESHOT - read the whole file, CHUNK - read specific length
                    if (uType == (int)UploadType.FULL)
                    {
                        outputStream = new System.IO.MemoryStream();
                        outputStream.SetLength(inputStream.Length);
                        inputStream.Read(outputStream.GetBuffer(), 0, (int)outputStream.Length);
                    }
                    else if (uType == (int)UploadType.CHUNK)
                    {
                        long compressedSize = 0;
                        // Bytes to read: the rest of the file for the last chunk, otherwise a full
                        // chunk. With length 10 and chunk size 4, begin 8 gives 2 and begin 4
                        // gives 4.
                        long readLen = (begin + SCSFileTransfer.DEF_CHUNK_SIZE >= inputStream.Length) ?
                                inputStream.Length - begin : SCSFileTransfer.DEF_CHUNK_SIZE;
                        using (System.IO.MemoryStream readStream = new System.IO.MemoryStream())
                        {
                            readStream.SetLength(readLen);
                            inputStream.Seek(begin, System.IO.SeekOrigin.Begin);
                            if (inputStream.Read(readStream.GetBuffer(), 0, (int)readStream.Length) != 0)
                            {
                                // gzip compress
                                using (System.IO.MemoryStream chunkStream = new System.IO.MemoryStream())
                                {
                                    using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(chunkStream, System.IO.Compression.CompressionMode.Compress))
                                    {
                                        // readStream's position is still 0 after SetLength, so
                                        // CopyTo compresses the full chunk.
                                        readStream.CopyTo(gzip);
                                    }
                                    // Taken after the gzip stream is disposed, so the gzip trailer
                                    // has been flushed. ToArray still works although disposing the
                                    // gzip stream closed chunkStream.
                                    byte[] srcBytes = chunkStream.ToArray();
                                    outputStream = new System.IO.MemoryStream(srcBytes);
                                    compressedSize = srcBytes.Length;
                                }
                            }
                        }
                        // chunk modify param
                        nvc["compressedSize"] = compressedSize.ToString();
                        nvc["compression"] = "gzip";
                    }
                    inputStream.Close();
                }

                // Shared with both callbacks, which write the bytes from it and report the result
                // back through its retCode.
                UploadRequestState state = new UploadRequestState();
                state.uploadType = uType;
                state.request = request;
                state.path = servPath;
                state.synctype = synctype;

                System.Text.StringBuilder sbHeader = new System.Text.StringBuilder();
                // Each field becomes its own form-data part, followed by the file part's header,
                // whose filename carries the local path.
                foreach (string key in nvc.Keys)
                {
                    sbHeader.Append(formdataTemplate);
                    sbHeader.Append(string.Format(headerTemplate, key, nvc[key]));
                }
                sbHeader.Append(formdataTemplate);
                sbHeader.Append(string.Format(fileHeaderTemplate, paramName, localPath, contentType));

                byte[] bPostHeader = System.Text.Encoding.UTF8.GetBytes(sbHeader.ToString());
                byte[] bPostTrailer = System.Text.Encoding.UTF8.GetBytes(footerData);

                // Must equal the bytes written by UploadGetRequestStreamCallback: header, body and
                // trailer.
                request.ContentLength = bPostHeader.Length + outputStream.Length + bPostTrailer.Length;

                state.header = bPostHeader;
                state.outputStream = outputStream;
                state.trailer = bPostTrailer;
                state.retCode = retCode;

                Logger.Debug(string.Format("HTTPUPLOAD path:{0}, postData:{1}", servPath, SCSUtilities.ConvertNVCToString(nvc)));

                // The callbacks set allDone on every path that ends the request, so this wait
                // returns after a success, a stop or an error.
                request.BeginGetRequestStream(new System.AsyncCallback(UploadGetRequestStreamCallback), state);
                state.allDone.WaitOne();

                Logger.Debug(string.Format("HTTPUPLOAD DONE, path:{0}", servPath));
                retCode = state.retCode;
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("HTTPUPLOAD ERROR - {0}, path:{1}", e.Message, servPath));
            }
            finally
            {
                if (outputStream != null) outputStream.Close();
                request = null;
            }
            return retCode;
        }

        /// <summary>
        /// Writes the header, the body in DEF_BUFFER_SIZE blocks, and the trailer, then starts
        /// reading the response. On the success path it does not signal allDone;
        /// UploadGetResponseCallback does that. A stop between blocks or an exception signals here
        /// instead.
        /// </summary>
        private static void UploadGetRequestStreamCallback(System.IAsyncResult asyncResult)
        {
            UploadRequestState state = (UploadRequestState)asyncResult.AsyncState;
            System.Net.HttpWebRequest request = state.request;
            try
            {
                // Every write goes through a ThrottledStream wrapper created for the upload direction.
                using (System.IO.Stream stream = new ThrottledStream(request.EndGetRequestStream(asyncResult), (int)TransType.UPLOAD))
                {
                    stream.Write(state.header, 0, state.header.Length);

                    int bytesRead;
                    byte[] buffer = new byte[SCSFileTransfer.DEF_BUFFER_SIZE];
                    while ((bytesRead = state.outputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (SCSFileTransfer.IsNeedStopped(state.path))
                        {
                            Logger.Debug(string.Format("UPLOAD STOP, path:{0}", state.path));
                            state.retCode = TransRetCode.STOP;
                            state.allDone.Set();
                            return;
                        }
                        stream.Write(buffer, 0, bytesRead);
                    }
                    stream.Write(state.trailer, 0, state.trailer.Length);
                    stream.Close();
                }
                request.BeginGetResponse(new System.AsyncCallback(UploadGetResponseCallback), state);
            }
            catch (System.Exception e)
            {
                // A failure raised after a stop was recorded is not logged as an error.
                if (state.retCode != TransRetCode.STOP)
                {
                    Logger.Error(string.Format("UPLOAD ERROR - {0}, path:{1}", e.Message, state.path));
                }
                state.allDone.Set();
            }
        }

        /// <summary>
        /// Reads the whole reply and interprets it by upload type. A full upload expects file
        /// metadata and writes it to the cache; a chunk only needs a return code. An exception
        /// leaves state.retCode at the RETRY that HttpUploadFile stored. The finally signal always
        /// wakes the waiting caller.
        /// </summary>
        private static void UploadGetResponseCallback(System.IAsyncResult asyncResult)
        {
            UploadRequestState state = (UploadRequestState)asyncResult.AsyncState;
            System.Net.HttpWebRequest request = state.request;

            string resData = "";
            try
            {
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.EndGetResponse(asyncResult))
                {
                    using (System.IO.Stream streamResponse = response.GetResponseStream())
                    {
                        using (System.IO.StreamReader streamRead = new System.IO.StreamReader(streamResponse))
                        {
                            resData = streamRead.ReadToEnd();
                        }
                    }
                }

                // analyze response upload data
                if (state.uploadType == (int)UploadType.FULL)
                {
                    // A full upload's reply is file metadata. Both OK and virus results update the
                    // cache row below.
                    FileMeta apiVal = SCSFileMeta.GetFileMeta(resData);

                    if (apiVal.retCode == (int)SCSWebAPI.RetCode.OK)
                    {
                        if (SCSWebAPI.IsBlockVirusFlag(apiVal.file.flag))
                        {
                            Logger.Debug(string.Format("FULL UPLOAD - VIRUS FOUND, path:{0}", state.path));
                            state.retCode = TransRetCode.WARN_VIRUS;
                        }
                        else
                        {
                            Logger.Debug(string.Format("FULL UPLOAD OK, path:{0}", state.path));
                            state.retCode = TransRetCode.OK;
                        }

                        SCSApplicationContext.sCacheDB.UpdateRemoteData(state.path, apiVal.file);
                    }
                    else
                    {
                        Logger.Error(string.Format("FULL UPLOAD ERROR, path:{0}, retCode:{1}, retMsg:{2}", state.path, apiVal.retCode, apiVal.retMsg));
                        // The API error code is translated into a transfer code, which FullUpload
                        // then sorts into retryable or not.
                        state.retCode = SCSFileTransfer.ConvertWebAPIRetCode(apiVal.retCode);
                    }
                }
                else if (state.uploadType == (int)UploadType.CHUNK)
                {
                    // A chunk reply only carries a return code; the metadata arrives with the end
                    // request in ChunkUpload.
                    APIResponse apiVal = SCSUtilities.DeserializeData<APIResponse>(resData);

                    if (apiVal.retCode == (int)SCSWebAPI.RetCode.OK)
                    {
                        state.retCode = TransRetCode.OK;
                    }
                    else
                    {
                        Logger.Error(string.Format("CHUNK UPLOAD ERROR - path:{0}, retCode:{1}, retMsg:{2}", state.path, apiVal.retCode, apiVal.retMsg));
                        state.retCode = SCSFileTransfer.ConvertWebAPIRetCode(apiVal.retCode);
                    }
                }
                else
                {
                    throw new System.Exception("unknow upload type");
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(string.Format("UPLOAD ERROR - {0}, path:{1}", e.Message, state.path));
            }
            finally
            {
                state.allDone.Set();
            }
        }
    }
}
