/*
 * Keeps a static table that maps server-side shared folder paths to local folder paths. The table
 * is rebuilt from the subscription list that SCSFileMeta returns for /Shared. Each rebuild also
 * creates missing local folders and records them in the cache database. GetPath fetches a fresh
 * list, rebuilds the table and then resolves an id to a server path, while IsNoSync reads the
 * table to decide whether a /Shared path belongs to a subscribed folder.
 */
using System;
using System.IO;
using System.Collections;

namespace MiteNia 
{
    class SCSSharedPath
    {
        /// <summary>
        /// Keys are the path plus name of each subscribed entry, and values are their local paths;
        /// the table is empty until the first successful Update.
        /// </summary>
        public static Hashtable sSharedPathHash = new Hashtable();    
        

        public static string GetPath(string fileId, string dirId, string fileName)
        { 
            // Every failure returns null: a null list, no matching id, or an exception.
            try
            {
                SubscribedFileList scsSubscribedFileList = SCSFileMeta.GetDirFileList<SubscribedFileList>("/Shared", SCSSyncType.SHARED);

                if (scsSubscribedFileList.subscribedFileList == null)
                {
                    Logger.Debug(string.Format("NULL SUBSCRIBE LIST - retCode:{0}, retMsg:{1}, fileId:{2}, dirId:{3}", scsSubscribedFileList.retCode, scsSubscribedFileList.retMsg, fileId, dirId));
                    return null;
                }                    

                Update(scsSubscribedFileList);

                // The first matching entry in list order wins. A file id match returns the entry's
                // own path, and a dir id match puts fileName under that folder. Example: path
                // "/Shared/", name "Docs" and fileName "a.txt" with a dir id match give
                // "/Shared/Docs/a.txt".
                foreach (SubscribedFileTpl scsSubscribedFile in scsSubscribedFileList.subscribedFileList)
                {
                    if (scsSubscribedFile.id == fileId)                         
                        return scsSubscribedFile.path + scsSubscribedFile.name;
                    else if (scsSubscribedFile.id == dirId)
                        return scsSubscribedFile.path + scsSubscribedFile.name + "/" + fileName;
                }

                Logger.Debug(string.Format("NOT FOUND IN SUBSCRIBE LIST - retCode:{0}, retMsg:{1}, fileId:{2}, dirId:{3}", scsSubscribedFileList.retCode, scsSubscribedFileList.retMsg, fileId, dirId));
                return null;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("GET SHARED PATH ERROR - {0}, fileId:{1}, dirId:{2}", e.Message, fileId, dirId));
                return null;
            }
        }


        #region SHARED PATH MANIPULATION

        public static void Update()
        {
            try
            {
                SubscribedFileList scsSubscribedFileList = SCSFileMeta.GetDirFileList<SubscribedFileList>("/Shared", SCSSyncType.SHARED);

                if (scsSubscribedFileList.subscribedFileList == null)
                {
                    Logger.Debug(string.Format("NULL SUBSCRIBE LIST - retCode:{0}, retMsg:{1}", scsSubscribedFileList.retCode, scsSubscribedFileList.retMsg));
                    return;
                }
                    

                Update(scsSubscribedFileList);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("UPDATE SHARED PATH ERROR - {0}", e.Message));                
            }
        }

        public static void Update(SubscribedFileList list)
        {
            try
            {
                // A null list is thrown and then caught below, so it is only logged and the table
                // stays as it was.
                if (list == null || list.subscribedFileList == null)
                    throw new ArgumentNullException("NULL SUBSCRIBED LIST");

                // The table is cleared before the loop, so an exception on any entry leaves only
                // the entries added before it.
                sSharedPathHash.Clear();

                foreach (SubscribedFileTpl scsSubscribedFile in list.subscribedFileList)
                {
                    string path = scsSubscribedFile.path + scsSubscribedFile.name;
                    string localPath = SCSUtilIO.ConvertToLocalPath(path, SCSSyncType.SHARED);
                                
                    if (!Directory.Exists(localPath))
                    {                        
                        // Default no-sync settings are applied only when the folder is newly
                        // created locally.
                        if (SCSUtilIO.IsPathSharedFolder(path))        
                            SCSNoSync.SetDefaultSharedNoSync(path);

                        Directory.CreateDirectory(localPath);
                        Logger.Debug(string.Format("CREATE LOCAL SHARED FOLDER, path:{0}", path));
                    }

                    DirectoryInfo di = new DirectoryInfo(localPath);
                    // Each entry is recorded as a folder under /Shared, with the local folder's
                    // UTC times and the server's id, dir id, mtime, revision and checksum.
                    SCSApplicationContext.sCacheDB.Update(path, "/Shared", di.Name, 0, SCSUtilities.ConvertToTimestamp(di.LastWriteTimeUtc), SCSUtilities.ConvertToTimestamp(di.CreationTimeUtc), SCSPathType.FOLDER, scsSubscribedFile.id, scsSubscribedFile.dirId, scsSubscribedFile.mtime, scsSubscribedFile.revision, scsSubscribedFile.checkSum, SCSSyncType.SHARED);

                    // For duplicate paths the first local path is kept.
                    if (!sSharedPathHash.Contains(path))
                        sSharedPathHash.Add(path, localPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("UPDATE SHARED PATH ERROR - {0}", e.Message));
            }
        }



        public static bool IsNoSync(string path)
        {                         
            // Paths outside /Shared are never no-sync. Inside it, a path is no-sync when its
            // shared folder is missing from the table, which holds for every /Shared path before
            // the first Update.
            if (!SCSUtilIO.IsParentPath(path, "/Shared"))
                return false;                
            else                
                return !sSharedPathHash.Contains(SCSUtilIO.GetSharedFolderPath(path));
        }

        #endregion
    }
}
