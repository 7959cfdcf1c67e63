/*
 * Downloads a server file into the local synced folder through a cache file that outlives failed
 * attempts. InitFileDownload reads the file's metadata and skips virus-blocked files, identical
 * local files and file/folder clashes. It works out a resume offset from the cache file, then
 * either finishes at once from a complete cache or queues Download on the download thread pool.
 * Download drives asynchronous response and read callbacks that write into the cache file and
 * signal it through a shared RequestState. FinishDownload then moves the verified cache into place
 * by add, overwrite or conflict rename, and records the result in the cache database.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace MiteNia
{
	public class SCSFileDownload
	{

		#region Download

		/// <summary>
		/// Returns true only when no download is needed: the file is virus-blocked, an identical
		/// local file exists, or a folder occupies the path. It returns false when it finished from
		/// a complete cache, queued a download, or failed.
		/// </summary>
		public static bool InitFileDownload(string localPath, string servPath, SCSSyncType synctype)
		{
			bool isCacheComplete = false;
			long startPoint = 0;

			try
			{
				Logger.Debug(string.Format("INIT DOWNLOAD, path:{0}", servPath));

				// get metadata from db
				FileMeta fileMeta = SCSFileMeta.GetFileMeta(servPath, synctype);
				// Any exception in this method lands in the catch below, which sets the rescan
				// flag and records ERR_DOWNLOAD for servPath.
				if (fileMeta.retCode != 0 || fileMeta.file == null)
					throw new Exception(string.Format("CANNOT GET META, retCode:{0}, retMsg:{1}", fileMeta.retCode, fileMeta.retMsg));

				// check if blocked by virus found
				if (SCSWebAPI.IsBlockVirusFlag(fileMeta.file.flag))
				{
					SCSFileHashList.AddToErrorList(servPath, SCSEventItem.RetCode.ERR_VIRUS_FOUND);
					Logger.Debug(string.Format("INIT DOWNLOAD - BLOCK VIRUS, path:{0}", servPath));
					return true;
				}

				// check if same file exists
				if (File.Exists(localPath))
				{
					// Size is compared before the hash, so the MD5 of the local file is computed
					// only when the lengths already match.
					FileInfo fileInfo = new FileInfo(localPath);

					// check file size and hash value
					if (fileMeta.file.size == fileInfo.Length && fileMeta.file.checkSum == SCSUtilIO.GetMD5Hash(localPath))
					{
						SCSFileHashList.RemoveFromErrorList(servPath);
						Logger.Debug(string.Format("INIT DOWNLOAD - SAME FILE EXISTS, path:{0}", servPath));
						return true;
					}

				}
				else if (Directory.Exists(localPath))
				{
					// A folder sits where the server has a file, so the clash goes to the queue
					// database's conflict handling and nothing is downloaded.
					Logger.Debug(string.Format("INIT DOWNLOAD - TYPE CONFLICT TO RENAME, path:{0}", servPath));
					SCSApplicationContext.sQueueDB.ResolveConflict(servPath, localPath, SCSPathType.FILE, SCSPathType.FOLDER, synctype);
					return true;
				}

				// check if file exists in cache and can resume
				string cachePath = Path.Combine(SCSApplicationContext.fPathCache, SCSUtilIO.GetMD5Hash(Encoding.Default.GetBytes(fileMeta.file.id + fileMeta.file.checkSum)));

				// The cache name is an MD5 of file id plus checksum, so a new server revision gets
				// a fresh cache file while a partial one of the same revision is resumed. For a
				// 1000-byte file, a 400-byte cache gives startPoint 400, and a 1000-byte cache
				// with the right hash counts as complete. A cache longer than 1000 bytes, or 1000
				// bytes with the wrong hash, leaves startPoint at 0, so Download recreates it.
				if (File.Exists(cachePath))
				{
					FileInfo cacheInfo = new FileInfo(cachePath);
					if (cacheInfo.Length < fileMeta.file.size)
					{
						startPoint = cacheInfo.Length;
					}
					else if (cacheInfo.Length == fileMeta.file.size && fileMeta.file.checkSum == SCSUtilIO.GetMD5Hash(cachePath))
					{
						isCacheComplete = true;
					}
				}

				FileDownloadTpl downFile = new FileDownloadTpl();
				downFile.cachePath = cachePath;
				downFile.localPath = localPath;
				downFile.servPath = servPath;
				downFile.reqUrl = string.Format("{0}/pool{1}", SCSWebAPI.GetWebAPIUrl(synctype), Uri.EscapeDataString(servPath));
				// A zero-byte file passes -1 instead of 0. Download still opens the cache with
				// FileMode.Create, because -1 is not above 0.
				downFile.startPoint = (fileMeta.file.size > 0) ? startPoint : -1;
				downFile.synctype = synctype;
				downFile.meta = fileMeta;

				if (isCacheComplete)
				{
					// Finishing from a complete cache runs on the calling thread and never touches
					// the transfer thread counters.
					FinishDownload(downFile);
					return false;
				}

				// The transfer is registered with the bytes still to fetch; a 1000-byte file
				// resumed at 400 queues 600.
				SCSFileTransfer.QueueThread(TransType.DOWNLOAD, (ulong)(fileMeta.file.size - startPoint));
				SCSApplicationContext.sFileTrans.downloadThreadPool.QueueWorkItem(new Action<FileDownloadTpl>(Download), downFile);

			}
			catch (Exception e)
			{
				SCSStatus.isNeedRescan = true;
				SCSFileHashList.AddToErrorList(servPath, SCSEventItem.RetCode.ERR_DOWNLOAD);
				Logger.Error(string.Format("INIT DOWNLOAD ERROR - {0}, path:{1}", e.Message, servPath));
			}

			return false;
		}

		/// <summary>
		/// Download the File from REST API
		/// </summary>
        private static void Download(object obj)
        {
			// StartThread here is paired with EndThread in the finally block, and AddToDownList
			// with RemoveFromDownList, so both run whichever way the method exits.
			int nThread = SCSFileTransfer.StartThread(TransType.DOWNLOAD);
			HttpWebRequest httpRequest = null;
			FileDownloadTpl downFile = (FileDownloadTpl)obj;
			SCSFileHashList.AddToDownList(downFile.meta.file.id, downFile.servPath);
            
            try
            {
				Logger.Debug(string.Format("DOWNLOAD BEGIN, path:{0}, point:{1}, threads:{2}", downFile.servPath, downFile.startPoint, nThread));

				// create request object with ranges
				httpRequest = (HttpWebRequest)SCSUtilities.SetRequest(downFile.reqUrl, "GET", downFile.startPoint, true);

				// create file stream 
				using (FileStream fileStream = new FileStream(downFile.cachePath, (downFile.startPoint > 0) ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None))
				{
					// create RequestState object
					RequestState transItem = new RequestState();
					// This RequestState is shared with the callbacks, which report back only
					// through retCode and the allDone handle that this thread waits on.
					transItem.request = httpRequest;
					transItem.fileStream = fileStream;
					transItem.path = downFile.servPath;

					// retry 3 times, if failed
					int retry = 0;
					// Each attempt starts as RETRY with allDone unset; a retry sends a request of its
					// own that resumes after what the cache file already holds.
					do
					{
						transItem.retCode = TransRetCode.RETRY;
						if (retry > 0)
						{
							transItem.allDone.Reset();
							// The request stored in transItem is replaced as well, so
							// DownloadResponseCallback ends the request that was actually sent.
							transItem.request = httpRequest = (HttpWebRequest)SCSUtilities.SetRequest(downFile.reqUrl, "GET", fileStream.Length, true);
						}

						// get http response
						httpRequest.BeginGetResponse(new AsyncCallback(DownloadResponseCallback), transItem);

						// wait finish read
						transItem.allDone.WaitOne();

						// close response
						if (transItem.response != null) transItem.response.Close();

						// OK is set only when the response stream reaches its end.
						if (transItem.retCode == TransRetCode.OK)
						{
							break;
						}
						else if (transItem.retCode == TransRetCode.STOP)
						{
							// A stop marks the download item done and requests a rescan. It
							// returns before any checksum check, leaving the partial cache for a
							// later resume, and the finally block still runs.
							Logger.Info(string.Format("DOWNLOAD STOP, path:{0}", downFile.servPath));
							// set as done
							SCSApplicationContext.sQueueDB.SetAsDone(downFile.servPath, SCSActionType.UPDATE_FROMS);
							SCSFileHashList.RemoveDoneFileList(downFile.servPath);
							SCSStatus.isNeedRescan = true;
							return;
						}
						else if (transItem.retCode == TransRetCode.ERR_NOT_RETRY)
						{
							throw new Exception("ERROR WITHOUT RETRY");
						}

						// Connection failures and read errors leave retCode at RETRY and loop
						// again, for at most DEF_MAX_RETRY attempts in all.
						Logger.Warn(string.Format("DOWNLOAD FAILED url:{0}, path:{1}, RETRY {2}", downFile.reqUrl, downFile.servPath, retry));
					} while (++retry < SCSFileTransfer.DEF_MAX_RETRY);

					// A break on OK leaves retry below the limit; only an exhausted loop reaches
					// it and throws.
					if (retry >= SCSFileTransfer.DEF_MAX_RETRY)
						throw new Exception(string.Format("DOWNLOAD FAILED after RETRY {0} times", SCSFileTransfer.DEF_MAX_RETRY));
					Logger.Debug(string.Format("DOWNLOAD CACHE END, path:{0}, size:{1}", downFile.servPath, fileStream.Length));

					fileStream.Close();
				}
            
				if (downFile.meta.file == null)
					throw new Exception("NULL METADATA");


				// Compare checksum between cache and meta
				if (File.Exists(downFile.cachePath))
				{
					// if hash is different, check file size 
					string cacheHash = SCSUtilIO.GetMD5Hash(downFile.cachePath);
					// The hash is read after the using block has released the cache file.
					if (downFile.meta.file.checkSum != cacheHash)
					{
						FileInfo cacheInfo = new FileInfo(downFile.cachePath);
						// A short cache is put back in the queue as a retry and is not an error
						// here: the method goes on to clear the error entry. A cache that is
						// full-sized or longer with a wrong hash throws.
						if (downFile.meta.file.size > cacheInfo.Length)
						{
							Logger.Debug(string.Format("DOWNLOAD FILE NOT COMPLETE -> RESUME, path:{0}", downFile.servPath));
							SCSApplicationContext.sQueueDB.SetAsRetry(downFile.servPath, SCSActionType.UPDATE_FROMS);
						}
						else
						{
							throw new Exception(string.Format("CHECKSUM NOT MATCH, cache:{0}, meta:{1}", cacheHash, downFile.meta.file.checkSum));
						}
					}
					else
					{
						// When FinishDownload does not place the file (conflict, folder clash or
						// move failure), the return skips clearing the error entry.
						if (!FinishDownload(downFile))
							return;
					}
				}
				else
				{
					throw new Exception(string.Format("CACHE FILE NOT EXISTS, cachePath:{0}", downFile.cachePath));
				}
				SCSFileHashList.RemoveFromErrorList(downFile.servPath);
				Logger.Debug(string.Format("DOWNLOAD DONE, path:{0}, nThread:{1}", downFile.servPath, nThread));
			}
			catch (PathTooLongException e)
			{
				// set as done in queuedb
				SCSApplicationContext.sQueueDB.SetAsDone(downFile.servPath, SCSActionType.UPDATE_FROMS);
				// A path that is too long is marked done so it is not retried. It is recorded as
				// an invalid name, without requesting a rescan.
				SCSFileHashList.AddToErrorList(downFile.servPath, SCSEventItem.RetCode.ERR_INVALID_NAME);
				Logger.Error(string.Format("DOWNLOAD ERROR - {0}, path:{1}, fileId:{2}, nThread:{3}", e.Message, downFile.servPath, downFile.meta.file.id, nThread));
			}
			catch (Exception e)
			{
				SCSStatus.isNeedRescan = true;
				SCSFileHashList.AddToErrorList(downFile.servPath, SCSEventItem.RetCode.ERR_DOWNLOAD);
				Logger.Error(string.Format("DOWNLOAD ERROR - {0}, path:{1}, fileId:{2}, nThread:{3}", e.Message, downFile.servPath, downFile.meta.file.id, nThread));
			}
			finally
			{
				httpRequest = null;
				SCSFileHashList.RemoveFromDownList(downFile.meta.file.id);
				ShellInterop.RefreshIcon(downFile.servPath, downFile.synctype);
				nThread = SCSFileTransfer.EndThread(TransType.DOWNLOAD);
				Logger.Debug(string.Format("DOWNLOAD END, path:{0}, nThread:{1}", downFile.servPath, nThread));
			}
        }

		/// <summary>
		/// Move file to local synced folder and update db
		/// </summary>
		/// <param name="downFile"></param>
		private static bool FinishDownload(FileDownloadTpl downFile)
		{
			// FinishDownload has three outcomes: an identical local file is kept as is, a
			// differing one is overwritten or renamed on conflict, and a missing one is added. The
			// cache database is updated only on true.
			SCSCacheDB.RetCode ret = SCSCacheDB.RetCode.NOUPDATE;

			if (File.Exists(downFile.localPath))
			{
				FileInfo fileInfo = new FileInfo(downFile.localPath);

				// check file size and hash value
				if (downFile.meta.file.size == fileInfo.Length && downFile.meta.file.checkSum == SCSUtilIO.GetMD5Hash(downFile.localPath))
				{
					// if same, just update db and return
					Logger.Debug(string.Format("DOWNLOAD FILE ALREADY EXISTS -> SAME FILE, path:{0}", downFile.servPath));
				}
				else
				{
					// check if conflict
					if (SCSApplicationContext.sCacheDB.CheckIfConflict(downFile.servPath, SCSUtilities.ConvertToTimestamp(fileInfo.LastWriteTimeUtc), downFile.meta.file.mtime))
					{
						// CheckIfConflict gets the local last-write time as a timestamp and the
						// server mtime. On conflict the server copy goes to a duplicate name, and
						// a failed rename requests a rescan. Either way false is returned, so the
						// cache database is not updated.
						Logger.Debug(string.Format("DOWNLOAD FILE CONFLICT, path:{0}", downFile.servPath));
						if (!FileConflictRename(downFile, fileInfo))
							SCSStatus.isNeedRescan = true;
						return false;
					}

					// Not a conflict, so the server version replaces the differing local file.
					Logger.Debug(string.Format("DOWNLOAD FILE OVERWRITE, path:{0}", downFile.servPath));
					if (!FileOverWrite(downFile))
						return false;
				}
			}
			else
			{
				// The cache is complete but a folder now holds the target path, so conflict
				// handling takes over as in InitFileDownload.
				if (Directory.Exists(downFile.localPath))
				{
					Logger.Debug(string.Format("DOWNLOAD - TYPE CONFLICT TO RENAME, path:{0}", downFile.servPath));
					SCSApplicationContext.sQueueDB.ResolveConflict(downFile.servPath, downFile.localPath, SCSPathType.FILE, SCSPathType.FOLDER, downFile.synctype);
					return false;
				}

				// add file, move cache to target
				if (!FileAdd(downFile))
					return false;
			}

			// update metadata to cachedb
			FileInfo newFileInfo = new FileInfo(downFile.localPath);

			// The record mixes local facts from the placed file (name, length, write and creation
			// times) with server facts (type, ids, mtime, revision, checksum). The return code is
			// only logged.
			ret = SCSApplicationContext.sCacheDB.Update(downFile.servPath,
				 SCSUtilIO.GetDirOfPath(downFile.servPath), newFileInfo.Name, newFileInfo.Length,
				 SCSUtilities.ConvertToTimestamp(newFileInfo.LastWriteTimeUtc), SCSUtilities.ConvertToTimestamp(newFileInfo.CreationTimeUtc),
				 (SCSPathType)downFile.meta.file.type, downFile.meta.file.id, downFile.meta.file.dirId, downFile.meta.file.mtime, downFile.meta.file.revision, downFile.meta.file.checkSum, downFile.synctype);

			Logger.Debug(string.Format("DOWNLOAD DONE, path:{0}, rc:{1}", downFile.servPath, ret));

			return true;
		}

		/// <summary>
		/// A pending DELETE_FROMS item is committed before anything moves. The local file is then
		/// moved to a temp path, UPDATE_FROMS is set pending, the cache is moved into place, and
		/// the temp copy is deleted.
		/// </summary>
		private static bool FileOverWrite(FileDownloadTpl downFile)
		{
			string tempPath = null;
			try
			{
				tempPath = SCSUtilIO.CreateTempPath(downFile.localPath);

				// insert to queuedb, add delete queue
				SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(downFile.servPath, SCSActionType.DELETE_FROMS, SCSQueueStatusType.PEND, SCSPathType.FILE, downFile.synctype));
				SCSApplicationContext.sQueueDB.CommitQueueToDB();

				// replace file, move target to temp
				File.Move(downFile.localPath, tempPath);

				// set update queue only on pending status
				SCSApplicationContext.sQueueDB.SetAsPending(downFile.servPath, SCSActionType.UPDATE_FROMS);

				// move file, cache to target
				File.Move(downFile.cachePath, downFile.localPath);

				SCSUtilIO.DeleteFile(tempPath);
				
				return true;
			}
			catch (Exception e)
			{
				// remove queue by inserted item
				SCSApplicationContext.sQueueDB.SetAsDone(downFile.servPath, SCSActionType.DELETE_FROMS);
				// On failure the inserted delete item is marked done and the download is set to
				// retry. If the cache move failed after the local file went to temp, localPath is
				// empty, so the temp file is moved back.
				SCSApplicationContext.sQueueDB.SetAsRetry(downFile.servPath, SCSActionType.UPDATE_FROMS);
				// the local file goes back in place when the cache could not take its place
				if (tempPath != null && File.Exists(tempPath) && !File.Exists(downFile.localPath))
					File.Move(tempPath, downFile.localPath);
				Logger.Error(string.Format("DOWNLOAD FILE OVERWRITE ERROR - {0}, path:{1}", e.Message, downFile.servPath));
			}
			return false;
		}

		/// <summary>
		/// The server version is written to a duplicate path and the local file is left untouched.
		/// An UPDATE_TOS item with the local last-write time is then committed in RETRY status, and
		/// the download item is marked done.
		/// </summary>
		private static bool FileConflictRename(FileDownloadTpl downFile, FileInfo fileInfo)
		{
			try
			{
				string duplPath = SCSUtilIO.CreateDuplicatePath(downFile.localPath, downFile.synctype);
				Logger.Debug(string.Format("DOWNLOAD FILE CONFLICT RENAME, path:{0}, newPath:{1}", downFile.servPath, duplPath));
				File.Move(downFile.cachePath, duplPath);

				// add upload queue
				SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem(downFile.servPath, "",
					SCSUtilities.ConvertToTimestamp(File.GetLastWriteTimeUtc(downFile.localPath)), SCSActionType.UPDATE_TOS,
					SCSQueueStatusType.RETRY, SCSPathType.FILE, downFile.synctype));
				// The commit happens before the download item is marked done.
				SCSApplicationContext.sQueueDB.CommitQueueToDB();

				// remove download queue for overwrite
				SCSApplicationContext.sQueueDB.SetAsDone(downFile.servPath, SCSActionType.UPDATE_FROMS);

				return true;
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("DOWNLOAD FILE CONFLICT RENAME ERROR - {0}, path:{1}", e.Message, downFile.servPath));
			}
			return false;
		}

		/// <summary>
		/// UPDATE_FROMS is set pending before the move; if the move fails it is set to retry
		/// instead.
		/// </summary>
		private static bool FileAdd(FileDownloadTpl downFile)
		{
			try
			{
				// set update queue only on pending status
				SCSApplicationContext.sQueueDB.SetAsPending(downFile.servPath, SCSActionType.UPDATE_FROMS);

				// move downloaded file, cache to target
				File.Move(downFile.cachePath, downFile.localPath);
				return true;
			}
			catch (Exception e)
			{
				SCSApplicationContext.sQueueDB.SetAsRetry(downFile.servPath, SCSActionType.UPDATE_FROMS);
				Logger.Error(string.Format("DOWNLOAD FILE ADD ERROR - {0}, path:{1}", e.Message, downFile.servPath));
			}
			return false;
		}

		/// <summary>
		/// Runs on a callback thread once the response headers arrive. It wraps the body in a
		/// ThrottledStream for the download transfer type and starts the read chain. Every path
		/// that does not start reading sets allDone, so the waiting Download call always resumes.
		/// </summary>
		private static void DownloadResponseCallback(IAsyncResult asynchronousResult)
		{
			RequestState transItem = (RequestState)asynchronousResult.AsyncState;
			HttpWebRequest request = transItem.request;

			try
			{
				// get response, and begin async read stream
				transItem.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
				Stream throttleStream = new ThrottledStream(transItem.response.GetResponseStream(), (int)TransType.DOWNLOAD);
				transItem.resStream = throttleStream;

				// The attempt stays at RETRY until the read chain reaches end of stream.
				transItem.retCode = TransRetCode.RETRY;
				throttleStream.BeginRead(transItem.BufferRead, 0, SCSFileTransfer.DEF_BUFFER_SIZE, new AsyncCallback(DownloadReadCallback), transItem);
			}
			catch (WebException exception) 
			{
				// HTTP errors from the server, 404 included, are not retried; connection-level
				// failures keep RETRY and are retried.
				if (exception.Status == WebExceptionStatus.ProtocolError && exception.Response != null)
				{
					var response = (HttpWebResponse)exception.Response;
					if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
					{
						Logger.Error(string.Format("DOWNLOAD ERROR - 404 NOT FOUND {0}, path:{1}", exception.Message, transItem.path));
					}
					else
					{
						Logger.Error(string.Format("DOWNLOAD ERROR - PROTOCOL {0}, path:{1}", exception.Message, transItem.path));
					}
					response.Close();
					// Server-side HTTP errors, 404 included, stop the retry loop at once.
					transItem.retCode = TransRetCode.ERR_NOT_RETRY; 
					transItem.allDone.Set();
				}
				else
				{
					// Here retCode stays RETRY, so the attempt counts as retryable.
					Logger.Error(string.Format("DOWNLOAD ERROR - WEB EXCEPTION {0}, path:{1}", exception.Message, transItem.path));
					transItem.allDone.Set();
				}
			}
			catch (Exception exception)
			{
				Logger.Error(string.Format("DOWNLOAD ERROR - {0}, path:{1}", exception.Message, transItem.path));

				transItem.allDone.Set();
			}
		}

		/// <summary>
		/// Each completed read writes its chunk to the cache file and then starts the next read,
		/// until a zero-byte read signals end of stream.
		/// </summary>
		private static void DownloadReadCallback(IAsyncResult asyncResult)
		{
			RequestState transItem = (RequestState)asyncResult.AsyncState;
			Stream resStream = transItem.resStream;

			try
			{
				int read = resStream.EndRead(asyncResult);

				if (read > 0)
				{
					// write file stream
					if (transItem.fileStream != null && transItem.fileStream.CanWrite)
					{
						transItem.fileStream.Write(transItem.BufferRead, 0, read);
						// Flushing every chunk keeps fileStream.Length equal to the bytes
						// received, and a retry uses that length as its resume offset.
						transItem.fileStream.Flush();
					}

					// check if stop flag on
					if (SCSFileTransfer.IsNeedStopped(transItem.path))
					{
						Logger.Debug(string.Format("DOWNLOAD STOP, path:{0}", transItem.path));
						transItem.retCode = TransRetCode.STOP;
						transItem.allDone.Set();
						return;
					}

					// continue read
					resStream.BeginRead(transItem.BufferRead, 0, SCSFileTransfer.DEF_BUFFER_SIZE, new AsyncCallback(DownloadReadCallback), transItem);
				}
				else
				{
					resStream.Close();
					transItem.retCode = TransRetCode.OK;
					transItem.allDone.Set();
				}
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("DOWNLOAD ERROR - {0}, path:{1}", e.Message, transItem.path));
				if (resStream != null) resStream.Close();
				// A read error leaves retCode at RETRY, so Download retries from the current cache
				// length.
				transItem.allDone.Set();
			}
		}

		#endregion

	}
}
