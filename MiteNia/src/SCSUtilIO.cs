/*
 * Static helpers for a Windows folder-sync client. They map paths between the local Sync and
 * Shared folders and the server's slash-separated tree, and they check names and paths. They also
 * pick free file names, create, copy, measure and delete folders, set up shortcuts and folder
 * icons, and compute MD5 hashes of whole files or byte ranges. A local path becomes a server path
 * by cutting a base folder from SCSApplicationContext off its front, and server paths under
 * "/Shared" map back into the local Shared folder. FileSizeCount and CopyDir count the same units,
 * one per directory plus every file's bytes, so the first gives the total that the second's
 * progress is measured against. The hash methods open files through OpenFileStream, which retries
 * a locked file before giving up with null.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;

namespace MiteNia
{
	/// <summary>
	/// Holds only static members and keeps no instance state; the only mutable static is the
	/// per-thread hash buffer.
	/// </summary>
	public class SCSUtilIO {
        public const string DEF_APP_NAME = "ObbeTor";
        public const string DEF_FILE_APP_LINK = "ObbeTor Folder";
        public const string DEF_PATH_ROOT = "ObbeTor Folder";
        public const string DEF_PATH_DATA = "data";
        public const string DEF_PATH_LOG = "log";
        public const string DEF_PATH_SYNC = "Sync";
        public const string DEF_PATH_SHARED = "Shared";
        public const string DEF_PATH_CACHE = ".cache";
        public const string DEF_PATH_DESKTOP_INI = "desktop.ini";
        public const string DEF_COMPANY_NAME = "Lanverio";
        /// <summary>
        /// Used by OpenFileStream: up to 3 open attempts, with a 1000 ms sleep after each failed
        /// one.
        /// </summary>
        public const int DEF_FILE_READ_RETRY_WAIT = 1000;
        public const int DEF_FILE_READ_RETRY_LIMIT = 3;
        /// <summary>
        /// With these defaults, GetEllipsis turns any text longer than 35 characters into its first
        /// 26 characters, "..." and its last 6, which is 35 characters again.
        /// </summary>
        private const int DEF_ELLIPSIS_MAX_LENGTH = 35;
        private const int DEF_ELLIPSIS_END_LENGTH = 6;
        private const string DEF_ELLIPSIS_STRING = "...";
        /// <summary>
        /// Root of the server's shared tree. Server paths are compared against it
        /// case-insensitively through IsParentPath.
        /// </summary>
        private const string SERVER_PATH_SHARED = "/Shared";

        /// <summary>
        /// ThreadStatic fields start null on every thread and a field initializer would run only
        /// once, so GetMD5Hash creates the buffer lazily on first use in each thread.
        /// </summary>
        [ThreadStatic]
        private static byte[] sBUFFER_1M;

        /// <summary>
        /// Same prefix test as IsParentPath, but with the platform directory separator, for paths
        /// on disk.
        /// </summary>
        public static bool IsParentLocalPath(string childPath, string parentPath) {
            return IsParentPath(
                childPath,
                parentPath,
                Path.DirectorySeparatorChar.ToString()
                );
        }

        /// <summary>
        /// Prefix test for server paths, which always use '/'.
        /// </summary>
        public static bool IsParentPath(string childPath, string parentPath) {
            return IsParentPath(childPath, parentPath, "/");
        }

        /// <summary>
        /// Case-insensitive prefix test: the parent gets a trailing separator so that "/Shared"
        /// matches "/Shared/A" but not "/SharedX". A path equal to its parent gives false.
        /// parentPath must be non-empty, because its last character is read.
        /// </summary>
        public static bool IsParentPath(string childPath, string parentPath, string separator) {
            if (childPath == parentPath)
                return false;

            if (parentPath.Substring(parentPath.Length - 1) != separator)
                parentPath = parentPath + separator;

            // Compares only the first parentPath.Length characters. A child shorter than that
            // cannot match.
            return (string.Compare(childPath, 0, parentPath, 0, parentPath.Length, true) == 0);
        }

        /// <summary>
        /// Asks the server for the path's metadata. Gives true only when the call returns OK and
        /// the reply names a file path; an empty path gives false without a server call.
        /// </summary>
        public static bool IsServPathExists(string path, SCSSyncType synctype) {
            if (string.IsNullOrEmpty(path)) return false;

            FileMeta fm = SCSFileMeta.GetFileMeta(path, synctype);
            return fm.retCode == (int)SCSWebAPI.RetCode.OK && !string.IsNullOrEmpty(fm.file.path);
        }

        /// <summary>
        /// Tests for any reparse point, so directory junctions count as well as symbolic links. The
        /// copy, size and delete walks use this so they do not follow a link into its target.
        /// </summary>
        public static bool IsSymbolicLink(string localPath) {
            return ((File.GetAttributes(localPath) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint);
        }

        public static bool IsPathSharedFolder(string path) {
            // True only for a direct child of /Shared. "/Shared/A" and "/Shared/A/" give true,
            // while "/Shared/A/b", "/Shared" and "/Shared/" give false.
            if (string.IsNullOrEmpty(path) || !IsParentPath(path, SERVER_PATH_SHARED)) return false;
            path = path.TrimEnd("/".ToCharArray());
            // After "/Shared" is cut off, "/A" has its last '/' at index 0, "/A/b" has one later
            // and the Shared root itself ("") has none.
            return 0 == path.Substring(SERVER_PATH_SHARED.Length).LastIndexOf("/");
        }
        
        private static readonly char[] _delimiterChars = { '/', '\\' };
        /// <summary>
        /// Only the keys are used. The comparer makes "con" or "Lpt1" match as well.
        /// </summary>
        private static readonly Dictionary<string, int> _reservedNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase)
        { 
			{ "CON", 0 }, { "PRN", 0 }, { "AUX", 0 }, { "NUL", 0 }, 
			{ "COM1", 0 }, { "COM2", 0 }, { "COM3", 0 }, { "COM4", 0 }, { "COM5", 0 }, { "COM6", 0 }, { "COM7", 0 }, { "COM8", 0 }, { "COM9", 0 }, 
			{ "LPT1", 0 }, { "LPT2", 0 }, { "LPT3", 0 }, { "LPT4", 0 }, { "LPT5", 0 }, { "LPT6", 0 }, { "LPT7", 0 }, { "LPT8", 0 }, { "LPT9", 0 }
        };

        /// <summary>
        /// Gives true for an empty path, for any segment (split on '/' or '\') that ends in '.' or
        /// a space or is a reserved device name, for a last segment like "con.txt", or for
        /// platform-invalid path characters. Segments such as ".." end in '.' and so count as
        /// invalid.
        /// </summary>
        public static bool IsPathInvalid(string path) {
            if (string.IsNullOrEmpty(path))
                return true;

            // file and directory names cannot end in a space or a period 
            // file and directory names cannot be any reserved DOS name
            string[] names = path.Split(_delimiterChars);
            foreach (string name in names)
            {
                if (name.EndsWith("." ) || name.EndsWith(" ") || _reservedNames.ContainsKey(name))
                {
                    return true; 
                }
            }

            // reserved DOS name with an extension
            if (names.Length > 0)
            {
                // The part before the first '.' of the last segment is checked, so "nul.tar.gz"
                // gives "nul" and is invalid.
                string[] pair = names[names.Length - 1].Split('.');
                if (pair.Length > 0 && _reservedNames.ContainsKey(pair[0]))
                {
                    return true;
                }
            }
            return path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        /// <summary>
        /// A path that neither File nor Directory finds gives UNKNOWN, so the attribute read only
        /// runs on existing paths.
        /// </summary>
        public static SCSPathType GetLocalPathType(string localPath) {
        	if (File.Exists(localPath) || Directory.Exists(localPath)) {
	            FileAttributes fileAttr = File.GetAttributes(localPath);
	            return (fileAttr & FileAttributes.Directory) == FileAttributes.Directory ? SCSPathType.FOLDER : SCSPathType.FILE;
        	} else
	        	return SCSPathType.UNKNOWN;
        }
        
        /// <summary>
        /// Shortens first and escapes second, so a doubled "&amp;&amp;" is never split by the cut.
        /// </summary>
        public static string GetEllipsisEscapeAnd(string text) {
            return GetEscapeAnd(GetEllipsis(text));
        }

        /// <summary>
        /// Windows Forms text shows a single '&amp;' as a mnemonic underline; doubling it shows a
        /// literal ampersand.
        /// </summary>
        public static string GetEscapeAnd(string text) {
            return text.Replace("&", "&&");
        }

        public static string GetEllipsis(string text) {
            return GetEllipsis(text, DEF_ELLIPSIS_MAX_LENGTH, DEF_ELLIPSIS_STRING, DEF_ELLIPSIS_END_LENGTH);
        }

        /// <summary>
        /// Keeps the head and tail and drops the middle. For example, a 50-character text with
        /// limit 35, "..." and end 6 keeps characters 0-25, adds "...", then the last 6. The limit
        /// must exceed the ellipsis length plus endLength.
        /// </summary>
        public static string GetEllipsis(string text, int limitLength, string ellipsisStr, int endLength) {
            return text.Length <= limitLength ? text : text.Substring(0, limitLength - ellipsisStr.Length - endLength) + ellipsisStr + text.Substring(text.Length - endLength, endLength);
        }

        /// <summary>
        /// Gives "" when there is no separator or the only one is at index 0. "C:\a\b.txt" gives
        /// "b.txt".
        /// </summary>
        public static string GetNameOfLocalPath(string localPath) {
            int idx = localPath.LastIndexOf(Path.DirectorySeparatorChar);
            return idx <= 0 ? "" : localPath.Substring(idx + 1);
        }

        /// <summary>
        /// Uses the same rule as GetNameOfLocalPath: "C:\a\b.txt" gives "C:\a", and a path with no
        /// separator past index 0 gives "".
        /// </summary>
        public static string GetParentOfLocalPath(string localPath) {
            int idx = localPath.LastIndexOf(Path.DirectorySeparatorChar);
            return idx <= 0 ? "" : localPath.Substring(0, idx);
        }

        /// <summary>
        /// Anything at the root or with no '/' maps to "/". "/a" gives "/", and "/a/b" gives "/a".
        /// </summary>
        public static string GetDirOfPath(string path) {
            int idx = path.LastIndexOf("/");
            return idx <= 0 ? "/" : path.Substring(0, idx);
        }

        /// <summary>
        /// A path with no '/' gives "", and a trailing '/' also gives "". "/a/b" gives "b".
        /// </summary>
        public static string GetNameOfPath(string path) {
            int idx = path.LastIndexOf("/");
            return idx < 0 ? "" : path.Substring(idx + 1);
        }

        /// <summary>
        /// Gives the first-level shared folder that contains a server path, or null outside
        /// "/Shared". Trailing slashes are dropped first.
        /// </summary>
        public static string GetSharedFolderPath(string path) {
            if (string.IsNullOrEmpty(path) || !IsParentPath(path, SERVER_PATH_SHARED)) return null;
            path = path.TrimEnd("/".ToCharArray());
            string subpath = path.Substring(SERVER_PATH_SHARED.Length);
            // Searches from index 1 to skip the leading '/' of the subpath. "/Shared/A/b" gives
            // subpath "/A/b" and a '/' at index 2, so the result is "/Shared/A". "/Shared/A" has
            // none after index 0 and is returned as it is.
            int idx = subpath.IndexOf("/", 1);
            return idx > 0 ? SERVER_PATH_SHARED + subpath.Substring(0, idx) : path;
        }

        /// <summary>
        /// Cuts basePath.Length characters off the front after switching separators to '/'. Base
        /// "C:\Root\Sync" and path "C:\Root\Sync\a\b.txt" give "/a/b.txt". An empty path, one
        /// shorter than the base, or the base itself gives "/". The prefix is not checked, only its
        /// length.
        /// </summary>
        public static string ConvertToServerPath(string path, string basePath) {
            if (string.IsNullOrEmpty(path) || path.Length < basePath.Length) {
                return "/";
            }

            string replaced = path.Replace(
                Path.DirectorySeparatorChar.ToString(),
                "/"
                );

            // Each separator is replaced by a single '/', so the length of the local base still
            // marks where the relative part starts.
            string tmp = replaced.Substring(basePath.Length);
            return string.IsNullOrEmpty(tmp) ? "/" : tmp;
        }

        /// <summary>
        /// SYNC paths are made relative to the Sync folder. Every other sync type is treated as
        /// Shared.
        /// </summary>
        public static string ConvertToServerPath(string path, SCSSyncType synctype) {
            string basePath = "/";
            if (synctype == SCSSyncType.SYNC) {
                basePath = SCSApplicationContext.fPathSync;
            } else {
                // the Shared folder is the server's "/Shared"
                return (SERVER_PATH_SHARED + ConvertToServerPath(path, SCSApplicationContext.fPathShared)).TrimEnd('/');
            }

            return ConvertToServerPath(path, basePath);
        }

        /// <summary>
        /// Picks SHARED when the path is inside the local Shared folder or is that folder, and
        /// picks SYNC otherwise.
        /// </summary>
        public static string ConvertToServerPath(string path) {
            return ConvertToServerPath(path,
                IsParentLocalPath(path, SCSApplicationContext.fPathShared) || path == SCSApplicationContext.fPathShared ? SCSSyncType.SHARED : SCSSyncType.SYNC
                );
        }

        /// <summary>
        /// Leading slashes are removed because Path.Combine returns a rooted second argument on its
        /// own and drops the base. "/a/b" with base "C:\Root\Sync" gives "C:\Root\Sync\a\b".
        /// </summary>
        public static string ConvertToLocalPath(string path, string basePath) {
            string right = path.TrimStart(new char[] { '/' });
            return Path.Combine(basePath,
                right.Replace("/", Path.DirectorySeparatorChar.ToString())
                );
        }

        /// <summary>
        /// Types other than SYNC and SHARED resolve against the application root folder.
        /// </summary>
        public static string ConvertToLocalPath(string path, SCSSyncType synctype) {
            string basePath = SCSApplicationContext.fPath;
            if (synctype == SCSSyncType.SYNC) {
                basePath = SCSApplicationContext.fPathSync;
            } else if (synctype == SCSSyncType.SHARED) {
                basePath = SCSApplicationContext.fPathShared;
                // the server's "/Shared" is the Shared folder
                if (path == SERVER_PATH_SHARED || IsParentPath(path, SERVER_PATH_SHARED)) path = path.Substring(SERVER_PATH_SHARED.Length);
            }

            return ConvertToLocalPath(path, basePath);
        }

        /// <summary>
        /// Server paths at or under "/Shared" go to the Shared folder, and all others go to the
        /// Sync folder.
        /// </summary>
        public static string ConvertToLocalPath(string path) {
            return ConvertToLocalPath(path,
                IsParentPath(path, SERVER_PATH_SHARED) || path == SERVER_PATH_SHARED ? SCSSyncType.SHARED : SCSSyncType.SYNC
                );
        }

        /// <summary>
        /// Builds a name in the cache folder from the source's name and extension, numbered from 1:
        /// "report.txt" gives "report (1).txt", then "report (2).txt" and so on, until no file or
        /// folder of that name exists. Only the local cache is checked.
        /// </summary>
        public static string CreateTempPath(string localPath) {
            if (string.IsNullOrEmpty(localPath))
                return null;

            int num = 1;
            string tempPath = null;
            string fileName = Path.GetFileNameWithoutExtension(localPath);
            string extensioName = Path.GetExtension(localPath);

            do {
                tempPath = Path.Combine(SCSApplicationContext.fPathCache, string.Format("{0} ({1}){2}", fileName, num++, extensioName));
            } while (File.Exists(tempPath) || Directory.Exists(tempPath));

            return tempPath;
        }


        /// <summary>
        /// Like CreateTempPath, but the name stays in the source's own folder and numbering starts
        /// at 2, so "a.txt" gives "a (2).txt". A candidate is rejected if it exists locally or on
        /// the server. The server check sends one metadata query per candidate.
        /// </summary>
        public static string CreateDuplicatePath(string localPath, SCSSyncType synctype) {
            if (string.IsNullOrEmpty(localPath))
                return null;

            int num = 2;
            string localStr = null;
            string servStr = null;
            string folderName = Path.GetDirectoryName(localPath);
            string fileName = Path.GetFileNameWithoutExtension(localPath);
            string extensioName = Path.GetExtension(localPath);

            do {
                localStr = Path.Combine(folderName, string.Format("{0} ({1}){2}", fileName, num++, extensioName));
                servStr = ConvertToServerPath(localStr, synctype);
            } while (File.Exists(localStr) || Directory.Exists(localStr) || IsServPathExists(servStr, synctype));

            return localStr;
        }

        /// <summary>
        /// Repeats random names until one exists neither as a file nor as a folder. The extension
        /// is given without its dot.
        /// </summary>
        public static string CreateRandomPath(string folderPath, string extension) {
            string path = Path.Combine(folderPath, Path.GetRandomFileName() + "." + extension);

            do {
            	path = Path.Combine(folderPath, Path.GetRandomFileName() + "." + extension);
            } while (File.Exists(path) || Directory.Exists(path));

            return path;
        }

        /// <summary>
        /// Creates the folder if it is missing and gives back the data path under the roaming
        /// application-data folder.
        /// </summary>
        public static string CreateDataDir() {
            string path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                DEF_APP_NAME,
                DEF_PATH_DATA);
            CreateDir(path);
            return path;
        }

        public static void CreateDir(string path) {
            CreateDir(path, FileAttributes.Directory);
        }

        /// <summary>
        /// A new folder gets FileAttr in place of its attributes. An existing folder has FileAttr
        /// added to the attributes it already has.
        /// </summary>
        public static void CreateDir(string path, FileAttributes FileAttr) {
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
                DirectoryInfo di = new DirectoryInfo(path);
                di.Attributes = FileAttr;
                Logger.Debug(string.Format("CREATE DIR path:{0}", path));
            } else {
                DirectoryInfo di = new DirectoryInfo(path);
                di.Attributes = di.Attributes | FileAttr;
            }
        }
        
        /// <summary>
        /// Gives the same units that CopyDir adds to its count: 1 for every directory plus every
        /// file's byte length, skipping reparse-point subfolders. A folder holding files of 10 and
        /// 20 bytes and one empty subfolder gives 1 + 30 + 1 = 32.
        /// </summary>
        public static long FileSizeCount(string path) {
        	long count = 1;
	        string[] files = Directory.GetFiles(path);
	        foreach (string sFile in files)
	        {
	            FileInfo fi = new FileInfo(sFile);
	            count = count + fi.Length;
	        }

	        string[] subdirectorys = Directory.GetDirectories(path);
	        foreach (string subdirectory in subdirectorys)
	        {
	            if (IsSymbolicLink(subdirectory)) continue;
	            count = count + FileSizeCount(subdirectory);
	        }
	
	        return count;
        }

        /// <summary>
        /// Copies one file in 1 MB blocks and adds each block's size to the shared count. After
        /// every block it reports count*100/total, clamped to 0-100, with the target's file name,
        /// then checks for cancellation. A total of zero or less copies nothing. With replace
        /// false, an existing target makes the open throw.
        /// </summary>
        public static void CopyFile(string sourcePath, string targetPath, bool replace, ref long count, long total, BackgroundWorker worker, DoWorkEventArgs e)
        {
        	if (total <= 0)
	        	return;
        	
        	byte[] buffer = new byte[SCSFileTransfer.DEF_ONE_M];
            using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
            {
                long fileLength = sourceStream.Length;
                using (FileStream destStream = new FileStream(targetPath, replace ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
                {
                    int length = 0;
                    while ((length = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destStream.Write(buffer, 0, length);
                        count += length;
                        long percent = count * 100 / total;
                        int value = percent < 0 ? 0 : (int)percent;
                        value = value > 100 ? 100 : value;
                        // Progress is reported before the cancellation check, so the last copied
                        // block is still shown.
                        worker.ReportProgress(value, Path.GetFileName(targetPath));
                        
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                    }
                }
                // Runs after the target stream has been disposed, so the partial file is no longer
                // open when it is deleted.
                if (e.Cancel)
                {
                    File.Delete(targetPath);
                }
            }
        }

        /// <summary>
        /// Recursive copy driven by a BackgroundWorker. The target folder is created first, and a
        /// failure there logs and skips the whole subtree. Each directory adds 1 to count, matching
        /// FileSizeCount. A failed file or subfolder is logged and skipped, so the copy goes on
        /// with the rest.
        /// </summary>
        public static void CopyDir(string sourcePath, string targetPath, bool replace, ref long count, long total, BackgroundWorker worker, DoWorkEventArgs e)
        {
        	if (total <= 0) {
	            return;
        	}
        	
        	try {
                CreateDir(targetPath);
            } catch (Exception exp) {
                Logger.Error(string.Format("COPY -> CREATE DIR ERROR - {0}, path:{1}", exp.Message, targetPath));
                return;
            }
            
            count += 1;
            string[] files = Directory.GetFiles(sourcePath);
            foreach (string file in files)
            {
                // A cancellation break here ends the file loop; the subfolder loop then sees the
                // same pending flag and returns before copying anything more.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                
                try {
                    string dest = Path.Combine(targetPath, Path.GetFileName(file));
                    CopyFile(file, dest, replace, ref count, total, worker, e);
                } catch (Exception exp) {
                    Logger.Error(string.Format("COPY -> COPY FILE ERROR - {0}, path:{1}", exp.Message, file));
                }
            }

            string[] subdirs = Directory.GetDirectories(sourcePath);
            foreach (string subdir in subdirs)
            {
                if (worker.CancellationPending) {
                    e.Cancel = true;
                    return;
                }

                // Reparse points are not followed, so a link to a parent folder cannot make the
                // copy loop.
                if (IsSymbolicLink(subdir)) continue;

                try {
                    string dest = Path.Combine(targetPath, Path.GetFileName(subdir));
                    CopyDir(subdir, dest, replace, ref count, total, worker, e);
                } catch (Exception exp) {
                    Logger.Error(string.Format("COPY -> COPY DIR ERROR - {0}, path:{1}", exp.Message, subdir));
                }
            }
        }

        /// <summary>
        /// Deletes only the files directly in the folder. Subfolders and their contents are left in
        /// place.
        /// </summary>
        public static void CleanDir(string path) {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) {
                Logger.Debug(string.Format("Failed to Clean Dir, path:{0}", path));
                return;
            }

            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo fi in di.GetFiles()) {
                DeleteFile(fi.FullName);
            }
        }

        /// <summary>
        /// Attributes are reset before deletion so that read-only entries do not block Delete.
        /// Returns false only when the folder is missing at the start. Once it exists the result is
        /// true, even if a later step only logged a warning.
        /// </summary>
        public static bool DeleteDir(string path) {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) {
                Logger.Debug(string.Format("DELETE NULL, path:{0}", path));
                return false;
            }

            DirectoryInfo di = new DirectoryInfo(path);
            di.Attributes = FileAttributes.Normal;
            foreach (FileInfo fi in di.GetFiles()) {
                fi.Attributes = FileAttributes.Normal;
            }

            foreach (DirectoryInfo dir in di.GetDirectories()) {
                try {
                	// A linked subfolder is removed as a link without recursion, so the files in
                	// its target survive.
                	if (IsSymbolicLink(dir.FullName)) {
						dir.Delete();
						continue;                		
                	}
                	
                    DeleteDir(dir.FullName);
                } catch (Exception exp) {
                    Logger.Warn(string.Format("DELETE PATH ERROR - {0}, path:{1}", exp.Message, dir.FullName));
                }
            }
            
            try {
            	// Runs after the subfolder pass and removes whatever is left, including deeper
            	// files whose attributes were not reset here.
            	di.Delete(true);
            } catch (Exception exp) {
                Logger.Warn(string.Format("DELETE DIR ERROR - {0}, path:{1}", exp.Message, path));
            }
            return true;
        }

        public static bool DeleteFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }

            // Resets attributes first because File.Delete fails on a read-only file.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
            return true;
        }

        /// <summary>
        /// Writes a .lnk file at scPath that points to folderPath, through the Windows Script Host
        /// shell object. Any failure is logged and not rethrown.
        /// </summary>
        public static void CreateFolderShortCut(string scPath, string folderPath) {
            try {
                IWshRuntimeLibrary.WshShell shellWShell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut scTemp = (IWshRuntimeLibrary.IWshShortcut)shellWShell.CreateShortcut(scPath);
                scTemp.TargetPath = folderPath;
                scTemp.Save();
            } catch (Exception exp) {
                Logger.Error(string.Format("Failed to create shortcut - {0}, scPath: {1}, folderPath: {2}", exp.Message, scPath, folderPath));
            }
        }

        /// <summary>
        /// Makes sure the folder exists, then adds a shortcut to it in the user's Links folder and
        /// in the application's Start-menu Programs folder. Each shortcut is made only if its
        /// parent folder already exists.
        /// </summary>
        public static void CreateFolderLink(string folderPath) {
            try {
                CreateDir(folderPath);

				// 書籤捷徑
				string pFavorite = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Links");
				if (Directory.Exists(pFavorite)) {
					CreateFolderShortCut(Path.Combine(pFavorite, SCSUtilIO.DEF_FILE_APP_LINK + ".lnk"), folderPath);
				}
				
                // 程式捷徑
                string pPrograms = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), DEF_APP_NAME);
                if (Directory.Exists(pPrograms)) {
                    CreateFolderShortCut(Path.Combine(pPrograms, DEF_FILE_APP_LINK + ".lnk"), folderPath);
                }
            } catch (Exception exp) {
                Logger.Error(string.Format("Failed to create folder link - {0}, folderPath: {1}", exp.Message, folderPath));
            }
        }

        /// <summary>
        /// Sets a folder's icon, taken from this executable at the given index, and its tooltip.
        /// The shell custom-settings call runs first. If no desktop.ini exists after it, the file
        /// is written directly in the system ANSI encoding, and it is then marked hidden and
        /// system.
        /// </summary>
        public static void CreateDesktopIni(string folderPath, int index, string tip) {
            if (!Directory.Exists(folderPath)) return;
            try {
				string targetPath = Path.Combine(folderPath, DEF_PATH_DESKTOP_INI);
				if (File.Exists(targetPath)) {
					// The old file is removed so the settings below are written fresh and not
					// merged with old entries.
					DeleteFile(targetPath);
				}
				
                SHFOLDERCUSTOMSETTINGS shfcs;
                shfcs = new SHFOLDERCUSTOMSETTINGS();
                shfcs.dwMask = FOLDERCUSTOMSETTINGSMASK.FCSM_INFOTIP | FOLDERCUSTOMSETTINGSMASK.FCSM_ICONFILE;
                shfcs.pszInfoTip = tip;
                shfcs.pszIconFile = Application.ExecutablePath;
                shfcs.iIconIndex = index;
                ShellInterop.SHGetSetFolderCustomSettings(ref shfcs, folderPath, SHFOLDERCUSTOMSETTINGS_READWRITE.FCS_WRITE);

                DirectoryInfo dir = new DirectoryInfo(folderPath);
                // Explorer only reads desktop.ini in folders marked System or ReadOnly, so the
                // folder gets the System flag.
                dir.Attributes = dir.Attributes | FileAttributes.System;

                FileInfo file = new FileInfo(targetPath);
                if (!file.Exists) {
                    // The StreamWriter owns this stream and closes it when disposed.
                    FileStream fs = file.Open(FileMode.Create);
                    using (StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.Default)) {
                        writer.WriteLine("[.ShellClassInfo]");
                        writer.WriteLine("IconFile={0}", SCSUtilities.ConvertUnicodeToDefaultEncoding(Application.ExecutablePath));
                        writer.WriteLine("IconIndex={0}", index);
                        writer.WriteLine("InfoTip={0}", SCSUtilities.ConvertUnicodeToDefaultEncoding(tip));
                        writer.Close();
                    }
                    // A fresh FileInfo is made because the earlier one cached Exists as false.
                    file = new FileInfo(targetPath);
                }
                if (file.Exists) {
                    file.Attributes = file.Attributes | FileAttributes.Hidden | FileAttributes.System;
                }
            } catch (Exception exp) {
                Logger.Error(string.Format("Failed to creat desktop.ini - {0}, folderPath:{1}", exp.Message, folderPath));
            }
        }

        /// <summary>
        /// Makes at most three open attempts, sleeping one second after each failed one, including
        /// the last. A file that stays locked therefore costs about three seconds. Gives null on
        /// failure and logs only the last exception's message. The caller owns and must dispose the
        /// stream.
        /// </summary>
        public static FileStream OpenFileStream(string path, FileAccess access, FileShare share) {
            FileStream fs = null;
            int retryCount = 0;
            string errorMsg = "";
            while (retryCount < DEF_FILE_READ_RETRY_LIMIT) {
                try {
                    fs = File.Open(path, FileMode.Open, access, share);
                    if (fs != null) {
                        break;
                    }
                } catch (Exception exp) {
                    errorMsg = exp.Message;
                }
                retryCount++;
                System.Threading.Thread.Sleep(DEF_FILE_READ_RETRY_WAIT);
            }
            if (fs == null) {
                Logger.Debug(string.Format("FAILED TO OPEN FILE - {0}, path:{1}", errorMsg, path));
            }
            return fs;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so byte 0x0A becomes "0a" and a 16-byte
        /// MD5 digest becomes 32 characters.
        /// </summary>
        public static string GetMD5HashString(byte[] hash) {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash) {
                sb.Append(string.Format("{0:x2}", b));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hashes the whole array in one call and formats the digest through GetMD5HashString.
        /// </summary>
        public static string GetMD5Hash(byte[] buffer) {
            using (MD5 hashAlgorithm = new MD5CryptoServiceProvider()) {
                hashAlgorithm.ComputeHash(buffer);
                return GetMD5HashString(hashAlgorithm.Hash);
            }
        }

        /// <summary>
        /// Streams the file through MD5 in 1 MB blocks. The share flags let other processes keep
        /// writing or deleting it meanwhile. Gives null if the file cannot be opened, if the sync
        /// status is paused at any block, or on any exception.
        /// </summary>
        public static string GetMD5Hash(string filepath) {
			String result = null;
			try {        	
		        using (FileStream fs = OpenFileStream(filepath, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
		            if (fs != null)
		            {
		                using (HashAlgorithm hasher = MD5.Create())
		                {
	                 		int bytesRead;
	                 		do
	                 		{
	                			if (SCSStatus.IsPaused()) return null;
	                            // One buffer for each thread: uploads, downloads and the scan hash at once.
	                            byte[] buffer = sBUFFER_1M ?? (sBUFFER_1M = new byte[SCSFileTransfer.DEF_ONE_M]);
	                            bytesRead = fs.Read(buffer, 0, buffer.Length);
	                            // The first zero-byte read finalizes the hash, which makes
	                            // hasher.Hash readable. An empty file goes straight to this branch
	                            // and gets the hash of empty input.
	                            if (bytesRead == 0)
	                            {
	                                hasher.TransformFinalBlock(buffer, 0, bytesRead);
	                            }
	                            else
	                            {
	                                hasher.TransformBlock(buffer, 0, bytesRead, buffer, 0);
	                            }
	                 		} while(bytesRead != 0);
		                    result = GetMD5HashString(hasher.Hash);
		                }
		            }
		        }
            } catch (Exception exp) {
                Logger.Warn(string.Format("GET MD5 HASH ERROR - {0}, path:{1}", exp.Message, filepath));
                return null;
            }
            return result;
        }

        /// <summary>
        /// Hashes length bytes starting at begin, cut short at the end of the file. In a 100-byte
        /// file, begin 90 and length 20 read 10 bytes.
        /// </summary>
        public static string GetChunkMD5Hash(string filepath, long begin, long length) {
            try {            	
                string result = null;

                using (FileStream fs = OpenFileStream(filepath, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                    if (fs != null) {
                        // A begin outside 0 to the file length throws here, and the catch below
                        // logs it and gives null.
                        if (begin > fs.Length || begin < 0) {
                            throw new Exception(string.Format("INVALID PARAM - begin:{0}", begin));
                        }
                        fs.Seek(begin, SeekOrigin.Begin);
                        long resLength = length;
                        if (begin + length > fs.Length) {
                            resLength = fs.Length - begin;
                        }
                        byte[] buffer = new byte[resLength];
                        // At begin equal to the file length the buffer is empty, the read gives 0,
                        // and the result stays null.
                        if (fs.Read(buffer, 0, buffer.Length) != 0) {
                            result = GetMD5Hash(buffer);
                        }
                    }
                }
                return result;
            } catch (Exception exp) {
                Logger.Warn(string.Format("GET CHUNK MD5 HASH ERROR - {0}, path:{1}", exp.Message, filepath));
                return null;
            }
        }
    }
}
