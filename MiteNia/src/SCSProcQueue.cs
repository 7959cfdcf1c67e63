/*
 * Runs the sync engine's job loop and applies each queued action to the local disk or the web API.
 * InitProcessQueue puts ProcessQueue on a pool thread, where it loops forever: it waits while
 * syncing is paused, idles while the network, device lock or mkType WAITING blocks work, and
 * otherwise asks sQueueDB.Traverse for the next job, advancing the shared lastJobId cursor.
 * DoActionJob dispatches one job by action and path type to a helper; helpers record failures in
 * SCSFileHashList and set SCSStatus.isNeedRescan, which the loop turns into a fresh sync once no
 * transfer threads remain. Idle completion and newly marked errors are reported as tray balloons.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using System.Threading;
using System.Data.SQLite;
using Amib.Threading;

namespace MiteNia
{
	public class SCSProcQueue
	{
		// some value
		private const Int32 DEF_FINISH_CHECK_COUNT = 10;

		// variables
		public static Int64 lastJobId = 0;
		/// <summary>
		/// Once ShowSuccessMessages has run this stays true, and later idle completions clear the
		/// done list without a balloon; nothing in this class sets it back to false.
		/// </summary>
		public static bool hasFinishedOnce = false;
		/// <summary>
		/// Set right after queuing, so it means the loop was handed to the pool, not that it has
		/// begun running.
		/// </summary>
		public static bool isInited = false;

		/// <summary>
		/// Each call queues another never-ending ProcessQueue loop on a pool thread, and every such
		/// loop shares the static lastJobId and status flags.
		/// </summary>
		public static void InitProcessQueue()
		{
			// QueueUserWorkItem
			ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessQueue));

			// Check Flag
			isInited = true;
		}

		private static void ProcessQueue(Object obj)
		{
			// Counts consecutive passes with an empty queue and no active or waiting transfers; a
			// found job, a rescan or a waiting transfer resets it to 0.
			Int32 finCheckCnt = 0;

			// Never exits; each pass either sleeps SCSC_QUEUE_INTV or goes straight to the next
			// job when Traverse found work.
			while (true)
			{
				try
				{
					// Pause/Continue Event
					if (SCSStatus.IsNotSyncing())
					{
						Logger.Debug("Pause Queue Processing...");
						// Blocks this pool thread until eventPauseQueue is signalled by other
						// code.
						SCSApplicationContext.eventPauseQueue.WaitOne();
						Logger.Debug("Continue Queue Processing...");

						// Resuming clears the quota and network flags and rewinds lastJobId to 0
						// so traversal starts again from the first job; continue then rechecks the
						// syncing state before any job runs.
						SCSStatus.isQuotaExceeded = false;
						SCSStatus.isNetworkError = false;
						lastJobId = 0;
						continue;
					}

					// new step
					if (SCSStatus.isNetworkError ||
						SCSStatus.isDeviceLocked ||
						SCSStatus.mkType == SCSStatus.MKType.WAITING)
					{
						// The blocking flags are not cleared here; the loop only refreshes status
						// and sleeps each interval until other code clears them.
						SCSStatus.RefreshStatus();
						Thread.Sleep(Properties.Settings.Default.SCSC_QUEUE_INTV);
						continue;
					}

					// Traverse. if nothing to do - wait and recheck queue.
					if (!SCSApplicationContext.sQueueDB.Traverse(ref lastJobId))
					{
						SCSStatus.RefreshStatus();

						// check if all thread has finished
						if (SCSFileTransfer.nDownloadThread == 0 &&
							SCSFileTransfer.nUploadThread == 0)
						{
							// check if there is syncing error
							if (SCSStatus.isNeedRescan)
							{
								// rescan
								Logger.Debug("Restart sync...");
								// Cleared before InitSync so that failures during the new sync can
								// set it again and cause another restart.
								SCSStatus.isNeedRescan = false;
								SCSApplicationContext.InitSync(true, false);
								finCheckCnt = 0;
							}
							else if (SCSFileTransfer.nDownloadWaitingThread == 0 &&
									SCSFileTransfer.nUploadWaitingThread == 0)
							{
								// wait for a number of attempts to confirm it's really finished
								finCheckCnt++;
								// The counter must exceed 10, so with every transfer counter at
								// zero the success balloon and cache cleanup happen on the
								// eleventh idle pass, about eleven queue intervals after the last
								// activity, and then counting starts over.
								if (finCheckCnt > DEF_FINISH_CHECK_COUNT)
								{
									// status success event
									ShowSuccessMessages();

									// clean up cache
									SCSUtilIO.CleanDir(SCSApplicationContext.fPathCache);

									// init
									finCheckCnt = 0;
								}
							}
							else
							{
								// reset
								finCheckCnt = 0;
							}
						}

						// sleep for queue checking interval
						Thread.Sleep(Properties.Settings.Default.SCSC_QUEUE_INTV);
					}
					else
					{
						// reset
						finCheckCnt = 0;
					}

					// Show Error Messages (Non-block)
					ShowErrorMessages();
				}
				catch (Exception e)
				{
					// Any exception from a pass is logged and followed by a full interval sleep,
					// so an exception that repeats every pass does not spin the thread.
					Logger.Error(string.Format("PROCESS QUEUE ERROR - {0}", e.Message));
					Thread.Sleep(Properties.Settings.Default.SCSC_QUEUE_INTV);
				}
			}
		}

		/// <summary>
		/// Converts the job's server paths to local ones, drops or flags jobs whose local parent
		/// folder is missing, then dispatches on action and path type to one helper and returns
		/// that helper's flag. The flag's meaning follows each helper: CreateRemoteDir always
		/// returns true while RenameLocalPath always returns false. An action matching no branch
		/// leaves it false but still refreshes status and the parent icon.
		/// </summary>
		public static bool DoActionJob(SCSActionJob job)
		{
			bool needSkip = false;
			string	path = job.path;
			string	opath = job.opath;
			Int64	mtime = job.mtime;
			SCSActionType	action = job.action;
			SCSPathType		pathType = job.pathtype;
			SCSSyncType		syncType = job.synctype;

			try
			{
				// invalid path
				if (string.IsNullOrEmpty(path))
				{
					// Caught by the generic handler below, so an empty path is recorded as
					// ERR_UNKNOWN and the job returns true.
					throw new ArgumentNullException("NULL PATH");
				}

				// Path.GetFullPath can throw PathTooLongException for over-long paths, which lands
				// in the dedicated catch and records ERR_INVALID_NAME.
				string localPath = Path.GetFullPath(SCSUtilIO.ConvertToLocalPath(path, syncType));
				string localOPath = Path.GetFullPath(SCSUtilIO.ConvertToLocalPath(opath, syncType));
				if (string.IsNullOrEmpty(localPath) || string.IsNullOrEmpty(localOPath))
				{
					throw new ArgumentNullException("NULL LOCAL PATH");
				}
				// Parent of the local target; checked below and, after a handled action, passed to
				// the shell icon refresh.
				string localPPath = SCSUtilIO.GetParentOfLocalPath(localPath);

				// Check if parent path exists
				if (!Directory.Exists(localPPath))
				{
					// check jobs that should have parent path - pass create / need rescan
					if (action != SCSActionType.UPDATE_FROMS || pathType != SCSPathType.FOLDER)
					{
						// Only a folder download may proceed without its parent, because
						// Directory.CreateDirectory creates every missing ancestor. For other jobs
						// a delete is dropped since there is nothing to remove, other actions
						// request a rescan, and both return true without touching the cache.
						if (action == SCSActionType.DELETE_TOS || action == SCSActionType.DELETE_FROMS)
						{
							Logger.Debug(string.Format("NO PARENT FOLDER - PASS DELETE, path:{0}, action:{1}", path, action));
						}
						else
						{
							Logger.Debug(string.Format("NO PARENT FOLDER - RESCAN, path:{0}, opath:{1}, action:{2}", path, opath, action));
							SCSStatus.isNeedRescan = true;
						}

						// works done
						return true;
					}
				}

				// check value
				if (action == SCSActionType.UPDATE_FROMS)
				{
					// A remote folder becomes a local directory and a remote file starts a
					// download; any other type is logged and marked skipped.
					if (pathType == SCSPathType.FOLDER)
					{
						// create dir
						needSkip = CreateLocalDir(path, localPath, syncType);
					}
					else if (pathType == SCSPathType.FILE)
					{
						// file download
						needSkip = SCSFileDownload.InitFileDownload(localPath, path, syncType);
					}
					else
					{
						Logger.Warn(string.Format("PASS UNKNOWN TYPE, action:{0}, pathtype: {1}, " +
							"path:{2}, opath:{3}, localPath:{4}, localOPath:{5}",
							action, pathType, path, opath, localPath, localOPath));
						needSkip = true;
					}
				}
				else if (action == SCSActionType.UPDATE_TOS)
				{
					// An upload may arrive without a type, so it is taken from what is on disk
					// before choosing between folder creation and upload.
					if (pathType == SCSPathType.UNKNOWN)
					{
						pathType = SCSUtilIO.GetLocalPathType(localPath);
					}

					if (pathType == SCSPathType.FOLDER)
					{
						// create dir
						needSkip = CreateRemoteDir(path, localPath, syncType);
					}
					else if (pathType == SCSPathType.FILE)
					{
						// upload file
						needSkip = SCSFileUpload.InitFileUpload(localPath, path, syncType);
					}
					else
					{
						Logger.Warn(string.Format("PASS UNKNOWN TYPE, action:{0}, pathtype: {1}, " +
							"path:{2}, opath:{3}, localPath:{4}, localOPath:{5}",
							action, pathType, path, opath, localPath, localOPath));
						needSkip = true;
					}
				}
				else if (action == SCSActionType.RENAME_FROMS || action == SCSActionType.MOVE_FROMS)
				{
					// Renames and moves from the server share one handler, which moves the
					// existing local path to its new location.
					needSkip = RenameLocalPath(path, opath, localPath, localOPath, pathType, syncType);
				}
				else if (action == SCSActionType.RENAME_TOS)
				{
					needSkip = RenameRemotePath(path, opath, syncType);
				}
				else if (action == SCSActionType.DELETE_FROMS)
				{
					needSkip = DeleteLocalPath(path, localPath, mtime, pathType, syncType);
				}
				else if (action == SCSActionType.DELETE_TOS)
				{
					needSkip = DeleteRemotePath(path, syncType);
				}

				// refresh status
				SCSStatus.RefreshStatus();
				// Reached only when no exception was thrown and the parent check did not return
				// early; the refresh is given the parent folder rather than the changed path.
				ShellInterop.RefreshIcon(localPPath);
			}
			catch (PathTooLongException e)
			{
				// Over-long paths are recorded as ERR_INVALID_NAME rather than ERR_UNKNOWN;
				// neither catch here requests a rescan.
				Logger.Warn(string.Format("ACTION BYPASS - {0}, path:{1}, opath:{2}, action:{3}",
							e.Message, path, opath, action));

				// bypass if path too long
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_INVALID_NAME);
				needSkip = true;
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("ACTION ERROR - {0}, path:{1}, opath:{2}, action:{3}",
							e.Message, path, opath, action));

				// unknown error on sync
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_UNKNOWN);
				needSkip = true;
			}

			// returns
			return needSkip;
		}

		/// <summary>
		/// Creates the local counterpart of a remote folder and caches it in two steps: first as a
		/// local-only row from the SCSSyncDiff defaults, then with remote metadata fetched
		/// afterwards. Returns true when the directory already exists, when a same-named file is
		/// handed to conflict resolution, or on any error, and false only after both cache steps
		/// succeed. A failure after CreateDirectory leaves the directory on disk with the
		/// local-only row and sets the rescan flag.
		/// </summary>
		private static bool CreateLocalDir(string path, string localPath, SCSSyncType synctype)
		{
			bool needSkip = false;

			try
			{
				// check if dir already exists - Skip Sync
				if (Directory.Exists(localPath))
				{
					Logger.Debug(string.Format("CREATE LOCAL DIR EXISTS, path:{0}", localPath));
					// An existing directory is skipped without touching the cache.
					return true;
				}

				// check if file with same name exists - rename! (DROP SUPPORT)
				if (File.Exists(localPath))
				{
					// (DROP SUPPORT)
					Logger.Debug(string.Format("CREATE REMOTE DIR - TYPE CONFLICT TO RENAME: path:{0}", path));
					// ResolveConflict is given FOLDER before FILE here, the reverse order of the
					// call in CreateRemoteDir; no directory is created.
					FileInfo fInfo = new FileInfo(localPath);
					SCSApplicationContext.sQueueDB.ResolveConflict(
						path, fInfo.FullName, SCSPathType.FOLDER, SCSPathType.FILE, synctype);

					// done
					return true;
				}

				// create
				Directory.CreateDirectory(localPath);
				DirectoryInfo dirInfo = new DirectoryInfo(localPath);

				// update file cache
				SCSCacheDB.RetCode rc = SCSApplicationContext.sCacheDB.Update(path, SCSUtilIO.GetDirOfPath(path),
					SCSUtilIO.GetNameOfPath(path), 0, SCSUtilities.ConvertToTimestamp(dirInfo.LastWriteTimeUtc),
					SCSUtilities.ConvertToTimestamp(dirInfo.CreationTimeUtc),
					SCSPathType.FOLDER, SCSSyncDiff.DEF_REMOTE_ID_LOCAL, SCSSyncDiff.DEF_REMOTE_ID,
					SCSSyncDiff.DEF_REMOTE_MTIME, SCSSyncDiff.DEF_REVISION, SCSSyncDiff.DEF_CHECKSUM, synctype);

				Logger.Debug(string.Format("CREATE LOCAL DIR NEW CACHE, path:{0}, rc:{1}", path, rc));

				// check metadata to get dirid, rev, boxRev
				FileMeta fileMeta = SCSFileMeta.GetFileMeta(path, synctype);
				// Without metadata the remote id and revision cannot be stored, so this counts as
				// a failure and reaches the rescan branch.
				if (fileMeta.retCode != (int)SCSWebAPI.RetCode.OK)
				{
					throw new Exception(string.Format("CANNOT GET META. retCode:{0}, retMsg:{1}",
						fileMeta.retCode, fileMeta.retMsg));
				}
				rc = SCSApplicationContext.sCacheDB.UpdateRemoteData(path, fileMeta);

				Logger.Debug(string.Format("CREATE LOCAL DIR DONE, path:{0}, rc:{1}", path, rc));
			}
			catch (PathTooLongException e)
			{
				// skip if path too long
				Logger.Warn(string.Format("CREATE LOCAL DIR BYPASS - {0}", e.Message));
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_INVALID_NAME);
				needSkip = true;
			}
			catch (Exception e)
			{
				// error. need rescan
				Logger.Error(string.Format("CREATE LOCAL DIR ERROR - {0}", e.Message));
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_CREATE_DIR);
				SCSStatus.isNeedRescan = true;
				// Unlike the path-length case, every other error also sets isNeedRescan.
				needSkip = true;
			}

			return needSkip;
		}

		/// <summary>
		/// Mirrors a new local folder on the server. Every path returns true; failures are recorded
		/// in the error list and, except for a permission denial, through isNeedRescan. The folder
		/// is cached as local-only before the server is contacted, then updated from either
		/// existing metadata or the create response.
		/// </summary>
		private static bool CreateRemoteDir(string path, string localPath, SCSSyncType synctype)
		{
			// Cleared only when the server denies permission, so the catch block does not request
			// a rescan that would meet the same denial.
			bool canReSync = true;
			try
			{
				// check if created directory is a link or not
				if (SCSUtilIO.IsSymbolicLink(localPath))
				{
					// skip
					Logger.Debug(string.Format("CREATE REMOTE DIR - BYPASS LINK, path:{0}", path));
					// Symbolic links are neither cached nor created remotely.
					return true;
				}

				// create cache - when create, just cache it as LOCAL ver
				DirectoryInfo dirInfo = new DirectoryInfo(localPath);
				SCSCacheDB.RetCode rc = SCSApplicationContext.sCacheDB.Update(path, SCSUtilIO.GetDirOfPath(path),
					SCSUtilIO.GetNameOfPath(path), 0, SCSUtilities.ConvertToTimestamp(dirInfo.LastWriteTimeUtc),
					SCSUtilities.ConvertToTimestamp(dirInfo.CreationTimeUtc),
					SCSPathType.FOLDER, SCSSyncDiff.DEF_REMOTE_ID_LOCAL, SCSSyncDiff.DEF_REMOTE_ID,
					SCSSyncDiff.DEF_REMOTE_MTIME, SCSSyncDiff.DEF_REVISION, SCSSyncDiff.DEF_CHECKSUM, synctype);

				Logger.Debug(string.Format("CREATE REMOTE DIR - NEW CACHE, path:{0}, rc:{1}", path, rc));

				// check metadata
				FileMeta fileMeta = SCSFileMeta.GetFileMeta(path, synctype);
				// Any successful metadata lookup ends the job here; only a failed lookup, whatever
				// its code, falls through to creating the folder.
				if (fileMeta.retCode == (int)SCSWebAPI.RetCode.OK)
				{
					// check if type is same
					if (fileMeta.file.type == (int)SCSPathType.FOLDER)
					{
						// dir already exists - update cache
						rc = SCSApplicationContext.sCacheDB.UpdateRemoteData(path, fileMeta);
						Logger.Debug(string.Format("CREATE REMOTE DIR - EXISTS, path:{0}, rc:{1}", path, rc));
					}
					else if (fileMeta.file.type == (int)SCSPathType.FILE)
					{
						// (DROP SUPPORT)
						Logger.Debug(string.Format("CREATE REMOTE DIR - TYPE CONFLICT TO RENAME, path:{0}", path));
						// A remote file already holds the name, so the conflict goes to the queue
						// with FILE before FOLDER.
						SCSApplicationContext.sQueueDB.ResolveConflict(
							path, localPath, SCSPathType.FILE, SCSPathType.FOLDER, synctype);
					}
					else
					{
						Logger.Debug(string.Format("CREATE REMOTE DIR - META UNKNOWN TYPE, path:{0}, rc:{1}", path, rc));
					}

					// skip
					return true;
				}

				// get parent dirid - get from cache (if not cached, skip)
				string dirPath = SCSUtilIO.GetDirOfPath(path);
				string dirId = SCSApplicationContext.sCacheDB.GetRemoteId(dirPath, synctype);
				// The parent's remote id must already be cached; if the lookup still returns the
				// default, the job fails into a rescan.
				if (dirId == SCSSyncDiff.DEF_REMOTE_ID)
				{
					throw new InvalidOperationException(string.Format("CANNOT GET DIRID, dirPath:{0}", dirPath));
				}

				// create dir
				string reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/pool/";
				// The new folder is addressed by name plus parent remote id, not by path; the
				// response body is parsed below as the new folder's metadata.
				NameValueCollection postData = new NameValueCollection();
				postData.Add("type", "dir");
				postData.Add("name", SCSUtilIO.GetNameOfPath(path));
				postData.Add("dir", dirId);
				postData.Add("rspMode", "all");

				string postDataString = SCSUtilities.ConvertNVCToString(postData);
				SCSWebResponse resp = SCSUtilities.SendWebRequest(reqUrl, "POST", postDataString);
				if (resp.retCode != SCSWebResponse.RetCode.OK)
				{
					throw new Exception(string.Format("WEB REQUEST ERROR, retCode:{0}, resMsg:{1}",
						resp.retCode, resp.retMsg));
				}

				Logger.Debug(string.Format("CREATE REMOTE DIR, reqUrl:{0}, postData:{1}, path:{2} res:{3}",
					reqUrl, postDataString, path, resp.resData));

				FileMeta retMeta = SCSFileMeta.GetFileMeta(resp.resData);
				if (retMeta.retCode != (int)SCSWebAPI.RetCode.OK)
				{
					if (retMeta.retCode == (int)SCSWebAPI.RetCode.ERR_PERM)
					{
						// A permission denial is stored with DEF_MAX_RETRY and queued for an error
						// balloon; other API errors get ERR_CREATE_DIR with the same retry value,
						// and both then throw into the catch.
						SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_PERM, SCSFileTransfer.DEF_MAX_RETRY);
						SCSFileHashList.AddToShowErrorList(path);
						canReSync = false;
					}
					else
					{
						SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_CREATE_DIR, SCSFileTransfer.DEF_MAX_RETRY);
					}

					throw new Exception(string.Format("API RET ERROR, retCode:{0}, retMsg:{1}",
						retMeta.retCode, retMeta.retMsg));
				}

				// Error List
				SCSFileHashList.RemoveFromErrorList(path);

				// done. update cache.
				rc = SCSApplicationContext.sCacheDB.UpdateRemoteData(path, retMeta);
				Logger.Debug(string.Format("CREATE REMOTE DIR DONE, path:{0}, rc:{1}", path, rc));
			}
			catch (Exception e)
			{
				// error. need rescan
				Logger.Error(string.Format("CREATE REMOTE DIR ERROR - {0}, path:{1}", e.Message, path));
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_CREATE_DIR);
				if (canReSync) SCSStatus.isNeedRescan = true;
			}

			// done
			return true;
		}

		/// <summary>
		/// Applies a server-side rename or move to the local disk, then renames the error entry and
		/// the cache row by server paths. Returns false on every path, including the same-path
		/// bypass and errors; errors record ERR_RENAME against the old server path and request a
		/// rescan.
		/// </summary>
		private static bool RenameLocalPath(string servPath, string servOPath, string localPath,
											string localOPath, SCSPathType pathType, SCSSyncType synctype)
		{
			try
			{
				// check if same path - It's evil. so bypass.
				if (localPath == localOPath)
				{
					Logger.Debug(string.Format("RENAME LOCAL BYPASS SAME PATH, path:{0}, opath:{1}",
						localPath, localOPath));
					return false;
				}

				if (pathType != SCSPathType.FOLDER && pathType != SCSPathType.FILE)
				{
					// Thrown before StopWorking, so an unknown type neither stops work on the old
					// path nor moves anything.
					throw new Exception("UNKNOWN PATH TYPE");
				}

				// Stop Working (now just this option applies to next case).
				SCSApplicationContext.sQueueDB.StopWorking(servOPath, pathType);

				// check if case insensitive map conflict local file system
				string tempPath;
				// Paths equal ignoring case, such as Docs/a.txt renamed to Docs/A.txt, name the
				// same entry on a case-insensitive disk, so the move goes through a temporary name
				// in two steps, and a delete of the old path plus an update of the new path are
				// queued first.
				if (localPath.ToLower() == localOPath.ToLower())
				{
					// ADDED - correct same case event

					// 1. DELETE Request (opath) - INTERNAL
					SCSApplicationContext.sQueueDB.InsertQueue(
						new SCSQueueItem(servOPath, SCSActionType.DELETE_FROMS, SCSQueueStatusType.PEND,
						pathType, synctype));

					// 2. UPDATE Request (path) - INTERNAL
					SCSApplicationContext.sQueueDB.InsertQueue(
						new SCSQueueItem(servPath, SCSActionType.UPDATE_FROMS, SCSQueueStatusType.PEND,
						pathType, synctype));

					// 3. set current jobs as done
					SCSApplicationContext.sQueueDB.SetAsDone(servPath, SCSActionType.RENAME_FROMS);

					// Works
					tempPath = SCSUtilIO.CreateTempPath(localPath);
					// The queue entries and SetAsDone are written before the disk move, so a
					// failed move still leaves them in the queue and reaches the rescan branch.
					if (pathType == SCSPathType.FOLDER)
					{
						Directory.Move(localOPath, tempPath);
						Directory.Move(tempPath, localPath);
					}
					else if (pathType == SCSPathType.FILE)
					{
						File.Move(localOPath, tempPath);
						File.Move(tempPath, localPath);
					}
				}
				else
				{
					// Works
					if (pathType == SCSPathType.FOLDER)
					{
						// Directory.Move and File.Move throw when the target already exists, which
						// the catch turns into a rescan.
						Directory.Move(localOPath, localPath);
					}
					else if (pathType == SCSPathType.FILE)
					{
						File.Move(localOPath, localPath);
					}
				}

				// Error List
				SCSFileHashList.RenameErrorList(servPath, servOPath);

				// UPDATE CACHEDB
				SCSCacheDB.RetCode rc = SCSApplicationContext.sCacheDB.Rename(servPath,
					servOPath, SCSUtilIO.GetNameOfPath(servPath));

				Logger.Debug(string.Format("RENAME LOCAL DONE, path:{0}, opath:{1}, rc:{2}",
					localPath, localOPath, rc));
				return false;
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("RENAME LOCAL ERROR - {0}, path:{1}, opath:{2}",
					e.Message, localPath, localOPath));
				// Keyed by the old server path, since the rename did not complete.
				SCSFileHashList.AddToErrorList(servOPath, SCSEventItem.RetCode.ERR_RENAME);
				SCSStatus.isNeedRescan = true;
				return false;
			}
		}

		/// <summary>
		/// Renames or moves a path on the server by a PUT to the old path's metadata URL carrying
		/// the new name and the new parent's remote id, then stores the returned metadata in the
		/// cache. Returns false only for identical paths and true otherwise; a permission denial is
		/// recorded without a rescan, while other failures set isNeedRescan.
		/// </summary>
		private static bool RenameRemotePath(string path, string opath, SCSSyncType synctype)
		{
			try
			{
				// check if same path - It's evil. so bypass.
				if (path == opath)
				{
					Logger.Debug(string.Format("RENAME REMOTE BYPASS SAME PATH, path:{0}, opath:{1}",
						path, opath));
					return false;
				}

				// Update CacheDB - no matter what error occurs, update cache in advance.
				string nFileName = SCSUtilIO.GetNameOfPath(path);
				SCSCacheDB.RetCode rc = SCSApplicationContext.sCacheDB.Rename(path, opath, nFileName);

				Logger.Debug(string.Format("RENAME REMOTE UPDATE CACHEDB, path:{0}, opath:{1}, rc:{2}",
					path, opath, rc));

				// get file meta (type check)
				FileMeta fileMeta = SCSFileMeta.GetFileMeta(opath, synctype);
				if (fileMeta.retCode != (int)SCSWebAPI.RetCode.OK)
				{
					// A missing old path means the cached view is stale, so a rescan is requested
					// instead of an error entry.
					if (fileMeta.retCode == (int)SCSWebAPI.RetCode.ERR_FILE_NOT_EXIST)
					{
						Logger.Debug(string.Format("RENAME REMOTE NOT EXISTS, path:{0}, opath:{1}", path, opath));

						// we need re-sync because we should get valid info about opath
						SCSStatus.isNeedRescan = true;
						return true;
					}

					throw new Exception(string.Format("CANNOT GET META, retCode:{0}, retMsg:{1}, opath:{2}",
						fileMeta.retCode, fileMeta.retMsg, opath));
				}

				// Stop Working - queue downloading on target folder
				SCSApplicationContext.sQueueDB.StopWorking(opath, (SCSPathType)fileMeta.file.type);

				// Get Parent Folder Id (Command Param)
				string dirPath = SCSUtilIO.GetDirOfPath(path);
				// The parent comes from the new path, so a move into another folder sends that
				// folder's remote id; it must already be cached.
				string dirId = SCSApplicationContext.sCacheDB.GetRemoteId(dirPath, synctype);
				if (dirId == SCSSyncDiff.DEF_REMOTE_ID)
				{
					throw new Exception(string.Format("CANNOT GET DIRID, dirPath:{0}", dirPath));
				}

				// Request webAPI /metadata (PUT)
				string reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/metadata" +
								Uri.EscapeDataString(opath);
				// name carries only the last segment of the new path; together with dir this
				// covers both rename and move.
				NameValueCollection postData = new NameValueCollection();
				postData.Add("name", nFileName);
				postData.Add("dir", dirId);
				postData.Add("rspMode", "all");

				string postDataString = SCSUtilities.ConvertNVCToString(postData);

				// Send Request
				SCSWebResponse resp = SCSUtilities.SendWebRequest(reqUrl, "PUT", postDataString);
				if (resp.retCode != SCSWebResponse.RetCode.OK)
				{
					throw new Exception(string.Format("WEB REQUEST ERROR, retCode:{0}, resMsg:{1}",
						resp.retCode, resp.retMsg));
				}

				Logger.Debug(string.Format("RENAME REMOTE reqUrl:{0}, postData:{1}, path:{2}, opath:{3}, res:{4}",
					reqUrl, postDataString, path, opath, resp.resData));

				FileMeta retMeta = SCSFileMeta.GetFileMeta(resp.resData);
				if (retMeta.retCode != (int)SCSWebAPI.RetCode.OK)
				{
					// add processing info - it will be retried @ error routine
					if (retMeta.retCode == (int)SCSWebAPI.RetCode.ERR_PERM)
					{
						Logger.Error(string.Format("RENAME REMOTE ERROR - NO PERMISSION, path:{0}, opath:{1}",
							path, opath));

						// Stored with DEF_MAX_RETRY and shown once as a balloon; returning true
						// here bypasses the catch, so no rescan is requested.
						SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_PERM, SCSFileTransfer.DEF_MAX_RETRY);
						SCSFileHashList.AddToShowErrorList(path);

						// no need to retry
						return true;
					}

					// retry
					SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_RENAME, opath, SCSFileTransfer.DEF_MAX_RETRY);

					// Other API errors were stored with opath and DEF_MAX_RETRY just above; the
					// catch then adds ERR_RENAME and requests a rescan.
					throw new Exception(string.Format("retCode:{0}, retMsg:{1}",
						retMeta.retCode, retMeta.retMsg));
				}

				// Error List
				SCSFileHashList.RemoveFromErrorList(opath);
				// Entries under both the old and new path are dropped because the server now holds
				// the new name.
				SCSFileHashList.RemoveFromErrorList(path);

				// done. update cache.
				rc = SCSApplicationContext.sCacheDB.UpdateRemoteData(path, retMeta);
				Logger.Debug(string.Format("RENAME REMOTE DONE, path:{0}, opath:{1}, rc:{2}",
					path, opath, rc));
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("RENAME REMOTE ERROR - {0}, path:{1}, opath:{2}",
					e.Message, path, opath));
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_RENAME);
				SCSStatus.isNeedRescan = true;
			}

			// done
			return true;
		}

		/// <summary>
		/// Deletes a local file or folder after the server removed it, only when sCacheDB.QueryPath
		/// returns true for servPath and the job's mtime. Returns false after a delete, on a retry
		/// of a working item and on errors, and true when nothing was deleted and nothing was
		/// working. Unknown path types delete nothing and follow the same route as a cache miss.
		/// </summary>
		private static bool DeleteLocalPath(string servPath, string localPath, Int64 mtime,
											SCSPathType pathType, SCSSyncType synctype)
		{
			try
			{
				// release quota exceeded status - delete action is done
				SCSStatus.ReleaseQuotaExceededStatus();

				// set flag
				bool isDeleted = false;

				// Stop Working (queue downloading on target folder)
				bool isWorking = SCSApplicationContext.sQueueDB.StopWorking(servPath, pathType);

				// check current path info cached - if not exists, it's not known on server, so bypass.
				if (SCSApplicationContext.sCacheDB.QueryPath(servPath, mtime))
				{
					if (pathType == SCSPathType.FOLDER)
					{
						isDeleted = SCSUtilIO.DeleteDir(localPath);
					}
					else if (pathType == SCSPathType.FILE)
					{
						isDeleted = SCSUtilIO.DeleteFile(localPath);
					}
				}

				// Cache row and error entry are removed only when the disk delete reported
				// success.
				if (isDeleted)
				{
					// remove cache and error
					SCSCacheDB.RetCode rc = SCSApplicationContext.sCacheDB.Delete(servPath);
					SCSFileHashList.RemoveFromErrorList(servPath);

					Logger.Debug(string.Format("DELETE LOCAL DONE, path {0}, rc:{1}", localPath, rc));
				}
				else
				{
					// if state is working, it's just working, so it requires refresh action
					if (isWorking)
					{
						Logger.Debug(string.Format("DELETE LOCAL WORKING RETRY, path {0}", localPath));
						// StopWorking reported an active job on this path, so the delete is set to
						// retry rather than passed.
						SCSApplicationContext.sQueueDB.SetAsRetry(servPath, SCSActionType.DELETE_FROMS);
						return false;
					}

					Logger.Debug(string.Format("DELETE LOCAL PASS, path {0}", localPath));
					// Not deleted and nothing working, either a cache miss or a failed delete: the
					// job is passed.
					return true;
				}
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("DELETE LOCAL ERROR - {0}, path:{1}", e.Message, localPath));
				SCSFileHashList.AddToErrorList(servPath, SCSEventItem.RetCode.ERR_DELETE);
				SCSStatus.isNeedRescan = true;
			}

			// done
			return false;
		}

		/// <summary>
		/// Deletes a path on the server after a local delete. The cache row is removed before the
		/// server is asked, so a remote path that no longer exists needs nothing more. Returns true
		/// on every path; a permission denial skips the rescan that other failures request.
		/// </summary>
		private static bool DeleteRemotePath(string path, SCSSyncType synctype)
		{
			try
			{
				// delete cache
				SCSCacheDB.RetCode rc = SCSApplicationContext.sCacheDB.Delete(path);
				Logger.Debug(string.Format("DELETE REMOTE UPDATE CACHEDB, path:{0}, rc:{1}",
					path, rc));

				// get file meta (type check)
				FileMeta fileMeta = SCSFileMeta.GetFileMeta(path, synctype);
                if (fileMeta.retCode != (Int32)SCSWebAPI.RetCode.OK)
				{
					// if no exists - delete cache only.
					if (fileMeta.retCode == (Int32)SCSWebAPI.RetCode.ERR_FILE_NOT_EXIST)
					{
						Logger.Debug(string.Format("DELETE REMOTE NOT EXISTS, path:{0}", path));
						return true;
					}

					throw new Exception(string.Format("CANNOT GET META. retCode:{0}, retMsg:{1}",
						fileMeta.retCode, fileMeta.retMsg));
				}

				// Stop Working (queue downloading on target folder)
				SCSApplicationContext.sQueueDB.StopWorking(path, (SCSPathType)fileMeta.file.type);

				// Request Delete (DELETE)
				string reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/pool" + Uri.EscapeDataString(path);
				// The server path is percent-encoded after /pool and no body is sent; the response
				// is still parsed as metadata to read the API result code.
				SCSWebResponse resp = SCSUtilities.SendWebRequest(reqUrl, "DELETE", null);

				if (resp.retCode != SCSWebResponse.RetCode.OK)
				{
					throw new Exception(string.Format("WEB REQUEST ERROR, retCode:{0}, resMsg:{1}",
						resp.retCode, resp.retMsg));
				}

				Logger.Debug(string.Format("DELETE REMOTE reqUrl:{0}, path:{1} res:{2}",
					reqUrl, path, resp.resData));

				FileMeta retMeta = SCSFileMeta.GetFileMeta(resp.resData);
				if (retMeta.retCode != (int)SCSWebAPI.RetCode.OK)
				{
					if (retMeta.retCode == (int)SCSWebAPI.RetCode.ERR_PERM)
					{
						Logger.Error(string.Format("DELETE REMOTE ERROR - NO PERMISSION, path:{0}", path));
						// Recorded and queued for one error balloon; returning here avoids the
						// rescan in the catch.
						SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_PERM);
						SCSFileHashList.AddToShowErrorList(path);

						// no need to retry
						return true;
					}

					throw new Exception(string.Format("retCode:({0}), retMsg:{1}",
						retMeta.retCode, retMeta.retMsg));
				}

				// release quota exceeded status - delete action is done successfully
				SCSStatus.ReleaseQuotaExceededStatus();

				// Error List (remove from error list)
				SCSFileHashList.RemoveFromErrorList(path);

				// done.
				Logger.Debug(string.Format("DELETE REMOTE DONE, path:{0}", path));
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("DELETE REMOTE ERROR - {0}, path:{1}", e.Message, path));
				SCSFileHashList.AddToErrorList(path, SCSEventItem.RetCode.ERR_DELETE);
				SCSStatus.isNeedRescan = true;
			}

			// done
			return true;
		}

		/// <summary>
		/// Called from the loop after enough idle passes. On the first call only, it drops done
		/// entries that are also in the error list and shows one balloon naming the single
		/// remaining path, or a count when more remain. Every call then clears the done list and
		/// sets hasFinishedOnce, even when no balloon was shown.
		/// </summary>
		private static void ShowSuccessMessages()
		{
			try
			{
				// done file list
				if (!hasFinishedOnce && SCSFileHashList.sDoneFileList.Count > 0)
				{
					// message template
					string msg = "";
					string lastPath = "";
					// Keys are copied first because removing from sDoneFileList while enumerating
					// it would invalidate the enumerator.
					List<string> fileList = new List<string>();

					// get keys
					foreach (DictionaryEntry kv in SCSFileHashList.sDoneFileList)
					{
						fileList.Add(kv.Key.ToString());
					}

					// build message
					foreach (string path in fileList)
					{
						// remove error items on success list
						if (SCSFileHashList.sErrorFileList.Contains(path))
						{
							SCSFileHashList.sDoneFileList.Remove(path);
						}
						else if (string.IsNullOrEmpty(lastPath))
						{
							// lastPath ends up as the first non-error key in enumeration order.
							lastPath = path;
						}
					}

					// add last item(modified) to message
					if (SCSFileHashList.sDoneFileList.Count > 0)
					{
						// Example: three done paths with one also in the error list leave two, so
						// the multiple-file message shows 2 and sBalloonPath is set to fPath.
						if (SCSFileHashList.sDoneFileList.Count == 1 && !string.IsNullOrEmpty(lastPath))
						{
							SCSStatus.sBalloonPath = SCSUtilIO.ConvertToLocalPath(lastPath);
							msg = string.Format(MsgTable.MsgHash[@"MSG_SCSC_BALLOON_UPDATED_SINGLE"].ToString(), lastPath);
						}
						else
						{
							SCSStatus.sBalloonPath = SCSApplicationContext.fPath;
							msg = string.Format(MsgTable.MsgHash[@"MSG_SCSC_BALLOON_UPDATED_MULTIPLE"].ToString(),
							SCSFileHashList.sDoneFileList.Count);
						}

						Logger.Debug(string.Format("Show Success Meesages: path:{0}, count:{1}",
							lastPath, SCSFileHashList.sDoneFileList.Count));

						// show completed balloon
						SCSStatus.ShowTrayBalloon(MsgTable.MsgHash[@"MSG_SCSC_BALLOON_UPDATED_TITLE"].ToString(),
							msg, ToolTipIcon.Info);
					}
				}

				// init
				SCSFileHashList.sDoneFileList.Clear();
				hasFinishedOnce = true;
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("Show Success Messages ERROR: {0}", e.Message));
			}
		}

		/// <summary>
		/// Shows at most one error balloon per loop pass for paths in sShowErrorList whose value is
		/// still 0, marking each as 1 so it is announced once. A single new path is named;
		/// otherwise the message carries count, the size of the whole list including entries shown
		/// earlier.
		/// </summary>
		private static void ShowErrorMessages()
		{
			try
			{
				// check count
				Int32 count = SCSFileHashList.sShowErrorList.Count;
				if (count > 0)
				{
					// message template
					string msg = "";
					string lastPath = "";
					List<string> fileList = new List<string>();

					// get non-shown items
					foreach (DictionaryEntry kv in SCSFileHashList.sShowErrorList)
					{
						string key = kv.Key.ToString();
						// The unboxing cast needs each stored value to be an Int32; any other type
						// throws and is logged by the catch.
						if ((Int32)SCSFileHashList.sShowErrorList[key] == 0)
						{
							fileList.Add(key);
						}
					}

					// build message
					foreach (string path in fileList)
					{
						// Marked as shown before the balloon is built, so an exception while
						// showing still keeps it from being announced again.
						SCSFileHashList.sShowErrorList[path] = 1;
						if (string.IsNullOrEmpty(lastPath))
						{
							lastPath = path;
						}
					}

					// add last item(modified) to message
					if (fileList.Count == 0)
					{
						// Nothing new since the last pass, so no balloon.
						return;
					}
					else if (fileList.Count == 1 && !string.IsNullOrEmpty(lastPath))
					{
						// Example: two earlier paths plus one new path give the single-path
						// message; two earlier plus two new give the multiple message with count
						// 4.
						SCSStatus.sBalloonPath = SCSUtilIO.ConvertToLocalPath(lastPath);
						msg = string.Format(MsgTable.MsgHash[@"MSG_SCSC_BALLOON_UPDATED_ERROR_SINGLE"].ToString(), lastPath);
					}
					else
					{
						SCSStatus.sBalloonPath = SCSApplicationContext.fPath;
						msg = string.Format(MsgTable.MsgHash[@"MSG_SCSC_BALLOON_UPDATED_ERROR_MULTIPLE"].ToString(),
						count);
					}

					Logger.Debug(string.Format("Show Error Meesages: path:{0}, count:{1}",
						lastPath, SCSFileHashList.sShowErrorList.Count));

					// show balloon
					SCSStatus.ShowTrayBalloon(MsgTable.MsgHash[@"MSG_SCSC_BALLOON_UPDATED_TITLE"].ToString(),
						msg, ToolTipIcon.Error);
				}
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("Show Error Messages ERROR: {0}", e.Message));
			}
		}
	}
}
