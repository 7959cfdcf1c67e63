/*
 * Keeps process-wide path registries in static Hashtables that other sync code reads and updates:
 * files done in the first pass, paths held back by queue or polling work, failed paths with their
 * event record, paths whose error was shown, and file ids being downloaded with their target path.
 * Each Add method inserts only when the key is absent, so a repeat call keeps the first value,
 * except the error list, where a repeat raises the stored item's errCount instead. Remove methods
 * check for the key first. No locking is done in this class.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace MiteNia
{
    internal class SCSFileHashList
    {
        /// <summary>
        /// Tags which source held a path back, so each source can release or clear only its own
        /// entries in sStopFileList.
        /// </summary>
        public enum StopType { QUEUE, POLLING};

        /// <summary>
        /// Keys are file paths; values are null, so only membership matters.
        /// </summary>
        public static Hashtable sDoneFileList = new Hashtable();
        /// <summary>
        /// Maps a file path to the StopType that added it.
        /// </summary>
        public static Hashtable sStopFileList = new Hashtable();
        /// <summary>
        /// Maps a file path to its SCSEventItem, whose errCount grows on each repeat failure.
        /// </summary>
        public static Hashtable sErrorFileList = new Hashtable();
        /// <summary>
        /// Maps a path to 0; only membership matters.
        /// </summary>
        public static Hashtable sShowErrorList = new Hashtable();
        /// <summary>
        /// Maps a file id to its file path.
        /// </summary>
        public static Hashtable sDownloadList = new Hashtable();

        public static void AddDoneFileList(string path, SCSPathType pathtype)
        {
            try
            {
                // Records a path only before SCSProcQueue.hasFinishedOnce is set, only for files,
                // only once, and only if SCSNoSync does not exclude it; the Contains check keeps
                // Hashtable.Add from throwing on a duplicate key.
                if (SCSProcQueue.hasFinishedOnce == false && pathtype == SCSPathType.FILE &&
                     sDoneFileList.Contains(path) == false && SCSNoSync.IsFileNoSync(path) == false)
                {
                    sDoneFileList.Add(path, null);
                }
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so the caller carries on.
                Logger.Error(string.Format("ADD DONE FILE LIST ERROR - {0}, path:{1}", e.Message, path));
            }
        }
        public static void RemoveDoneFileList(string path)
        {
            if (sDoneFileList.Contains(path))
            {
                sDoneFileList.Remove(path);
            }
        }
        public static void AddToDownList(string fileId, string filePath)
        {
            if (sDownloadList.Contains(fileId) == false)
            {
                sDownloadList.Add(fileId, filePath);
            }
        }
        public static void RemoveFromDownList(string fileId)
        {
            if (sDownloadList.Contains(fileId))
            {
                sDownloadList.Remove(fileId);
            }
        }
        public static void AddToStopList(string filePath, StopType type)
        {
            if (sStopFileList.Contains(filePath) == false)
            {
                sStopFileList.Add(filePath, type);
            }
        }
        /// <summary>
        /// Removes the entry only when the stored type matches, so a path held back by POLLING
        /// stays listed after RemoveFromStopList(path, QUEUE).
        /// </summary>
        public static void RemoveFromStopList(string filePath, StopType type)
        {
            if (sStopFileList.Contains(filePath))
            {
                if ((StopType)sStopFileList[filePath] == type)
                {
                    sStopFileList.Remove(filePath);
                }
            }
        }
        public static void ClearStopFileList(StopType type)
        {
            // Matching keys are collected first, because removing from the Hashtable while
            // enumerating its Keys would make the enumerator throw.
            List<string> pathList = new List<string>();
            foreach (string key in sStopFileList.Keys)
            {
                if ((StopType)sStopFileList[key] == type)
                {
                    pathList.Add(key);
                }
            }
            foreach (string key in pathList)
            {
                sStopFileList.Remove(key);
            }
        }
        public static void AddToShowErrorList(string path)
        {
            if (sShowErrorList.Contains(path) == false)
            {
                sShowErrorList.Add(path, 0);
            }
        }
        public static void AddToErrorList(string path, SCSEventItem.RetCode retCode)
        {
            // These overloads only build an SCSEventItem and pass it to AddToErrorList(path,
            // item).
            AddToErrorList(path, new SCSEventItem(path, retCode));
        }
        public static void AddToErrorList(string path, SCSEventItem.RetCode retCode, int errCount)
        {
            AddToErrorList(path, new SCSEventItem(path, retCode, errCount));
        }
        public static void AddToErrorList(string path, SCSEventItem.RetCode retCode, string retMsg, int errCount)
        {
            AddToErrorList(path, new SCSEventItem(path, retCode, retMsg, errCount));
        }
        /// <summary>
        /// A first failure stores the given item; later failures do not store the new item but
        /// increment errCount on the one already held, so its retCode stays that of the first
        /// failure.
        /// </summary>
        public static void AddToErrorList(string path, SCSEventItem item)
        {
            if (sErrorFileList.Contains(path) == false)
            {
                sErrorFileList.Add(path, item);
            }
            else
            {
                SCSEventItem cur = (SCSEventItem)sErrorFileList[path];
                cur.errCount++;
            }
        }
        /// <summary>
        /// Moves the entry from the old path opath to path; if path already has an entry, only that
        /// entry's errCount rises by one, and opath is removed either way.
        /// </summary>
        public static void RenameErrorList(string path, string opath)
        {
            if (sErrorFileList.Contains(opath))
            {
                AddToErrorList(path, (SCSEventItem)sErrorFileList[opath]);
                RemoveFromErrorList(opath);
            }
        }
        public static void RemoveFromErrorList(string path)
        {
            if (sErrorFileList.Contains(path))
            {
                sErrorFileList.Remove(path);
            }
        }
        /// <summary>
        /// Returns key and time pairs sorted newest first, for example 11:00 before 10:00; every
        /// value in ht must be an SCSEventItem and every key a string, or the cast throws.
        /// </summary>
        public static List<KeyValuePair<string, DateTime>> GetSortedListByValue(Hashtable ht)
        {
            Dictionary<string, DateTime> hashDictionary = new Dictionary<string, DateTime>();
            foreach (string key in ht.Keys)
            {
                var item = (SCSEventItem)ht[key];
                hashDictionary.Add(key, item.time);
            }
            //轉用List 來進行資料排序
            var hashList = new List<KeyValuePair<string, DateTime>>();
            hashList.AddRange(hashDictionary);

            //開始進行 value排序
            hashList.Sort(delegate (KeyValuePair<string, DateTime> kvp1, KeyValuePair<string, DateTime> kvp2)
            {
                //反向 desc sort
                return Comparer<DateTime>.Default.Compare(kvp2.Value, kvp1.Value);
            });

            return hashList;
        }
        public static bool IsErrorOverRetry(string path)
        {
            if (sErrorFileList.Contains(path))
            {
                SCSEventItem item = (SCSEventItem)sErrorFileList[path];
                // A count equal to DEF_MAX_RETRY already counts as over; a path not in the list
                // returns false.
                if (item.errCount >= SCSFileTransfer.DEF_MAX_RETRY)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool IsVirus(string path)
        {
            if (sErrorFileList.Contains(path))
            {
                SCSEventItem item = (SCSEventItem)sErrorFileList[path];
                // Only the stored retCode is checked, which is the code of the first failure
                // recorded for the path.
                if (item.retCode == SCSEventItem.RetCode.ERR_VIRUS_FOUND)
                {
                    return true;
                }
            }
            return false;
        }
        public static void CleanErrorList()
        {
            // Empties only the error list; the other tables are left as they are.
            sErrorFileList.Clear();
        }
    }
}
