/*
 * Runs the tray application: the constructor sets process-wide HTTP settings, builds the shared
 * databases, tray icon, menu, pipe server, file transfer object and forms, optionally runs the
 * updater, and then starts the first sync cycle. A cycle goes from InitSync to the check worker,
 * which sets up the folders and then checks the login session. Its completion handler then does
 * one of three things: on OK it starts the sync worker, which cleans the queue, refreshes the
 * no-sync rules, starts the watchers and resumes or initialises the process queue and polling; on
 * a network error it calls InitSync again; otherwise it pauses and opens the settings form. Paths,
 * databases, watchers, workers and forms are static and shared, and InitSync and PauseSync take
 * _LockObject.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using Microsoft.Win32;
using System.Threading;

namespace MiteNia
{
    /// <summary>
    /// Runs as the message-loop context. Its state is static so the workers, menu and forms can
    /// reach it without holding the instance.
    /// </summary>
    public class SCSApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Result of the pre-sync check. ASK_FOLDER and ASK_LOGIN make OpenSettingForm open the
        /// sync or account tab, and ERR_NETWORK makes the check repeat.
        /// </summary>
        public enum InitCheckRetCode
        {
            OK = 0,
            ASK_FOLDER,
            ASK_LOGIN,
            ERR_NETWORK,
        }

        /// <summary>
        /// Held by InitSync and PauseSync so that starting a check and pausing never interleave.
        /// </summary>
        public readonly static Object _LockObject = new Object();
        /// <summary>
        /// Set in Processing to resume an already running process queue; an AutoResetEvent releases
        /// one waiter and then resets itself.
        /// </summary>
        public static AutoResetEvent eventPauseQueue = new AutoResetEvent(false);
        /// <summary>
        /// Pulsed in Processing (Set, 100 ms sleep, Reset), so only pollers waiting on it during
        /// that window are released.
        /// </summary>
        public static ManualResetEvent eventPausePolling = new ManualResetEvent(false);
        public static ManualResetEvent eventPauseFileTrans = new ManualResetEvent(false);

        /// <summary>
        /// Milliseconds the check worker sleeps after ERR_NETWORK, so each network retry starts
        /// about 5 s after the previous check ended.
        /// </summary>
        private const int DEF_RETRY_ITV = 5000;
        private const int DEF_WAIT_PERIOD = 1000;
        private const int DEF_WAIT_TIMES = 100;

        /// <summary>
        /// Null until UpdateSyncFolder fills them. fPath is the root that holds the desktop.ini and
        /// folder link, and fPathCache always lies under the user's application data folder.
        /// </summary>
        public static string fPath, fPathSync, fPathShared, fPathCache, fPathPublic;
        /// <summary>
        /// Owns the tray icon and the forms; Dispose releases it.
        /// </summary>
        static private System.ComponentModel.IContainer sComponents = null;

        /// <summary>
        /// Created on the first StartWatcher call and only paused or resumed after that.
        /// </summary>
        private static SCSFileSystemWatcher sSyncWatcher = null;
        private static SCSFileSystemWatcher sSharedWatcher = null;

        /// <summary>
        /// Built in InitContext; InitSync refuses to start a check if either one reports that it is
        /// not initialised.
        /// </summary>
        public static SCSQueueDB sQueueDB = null;
        public static SCSCacheDB sCacheDB = null;
        public static SCSFileTransfer sFileTrans = null;

        /// <summary>
        /// Must exist before InitSync runs, because InitSync reads sWorkerInitCheck.IsBusy.
        /// </summary>
        private static BackgroundWorker sWorkerInitCheck = null;
        private static BackgroundWorker sWorkerSync = null;

        // Project Component Reference
        public static SCSApplicationMenu sSCSMenu = null;
        public static SCSFormSettings sSCSFormSettings = null;
        public static SCSFormAbout sSCSFormAbout = null;

        /// <summary>
        /// The order matters here: InitContext must create sSCSFormAbout before the updater reads
        /// it, and both workers must exist before InitSync.
        /// </summary>
        public SCSApplicationContext()
        {
            // The sync and shared long polls each hold a connection to the server; two per host,
            // the default, would leave none for the other requests.
            ServicePointManager.DefaultConnectionLimit = 16;

            // Trust the server's SSL certificate
            if (Properties.Settings.Default.SCSC_SSL_ALL_TRUST)
            {
                SCSStatus.isTrustedSSL = true;
                // ServicePointManager's callback applies to every HTTP request in the process, not
                // only to this server's requests.
                ServicePointManager.ServerCertificateValidationCallback = SCSUtilities._cbTrustServer;
            }

            // Init Context
            InitContext();

            // Check update
            if (Properties.Settings.Default.SCSC_AUTO_CHECK_UPDATE)
            {
                // Takes product, version and callbacks from sSCSFormAbout, which InitContext has
                // just created.
                SCSUpdater updater = new SCSUpdater();
                updater.RunUpdater(
                    new SCSUpdaterInfo(
                        SCSUpdaterType.ASK,
                        Properties.Settings.Default.SCSC_UPDATE_SERVER,
                        sSCSFormAbout.AssemblyProduct,
                        sSCSFormAbout.AssemblyVersion,
                        sSCSFormAbout.UpdateAction,
                        sSCSFormAbout.EndAction
                        )
                );
            }

            // Load Backgroud
            sWorkerInitCheck = new BackgroundWorker();
            sWorkerInitCheck.DoWork += new DoWorkEventHandler(CheckWorker_DoWork);
            sWorkerInitCheck.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckWorker_RunWorkerCompleted);

            // Has no completion handler, so the end of a sync run is not reported back here.
            // IsBusy is the only sign that a run is still active.
            sWorkerSync = new BackgroundWorker();
            sWorkerSync.DoWork += new DoWorkEventHandler(SyncWorker_DoWork); 

            // Starts the first check and updates the status and error list (the default overload).
            InitSync();
        }

        private void InitContext()
        {
            // Sets the status text before the tray icon is built, so the icon's first state reads
            // "checking".
            SCSStatus.sSyncStatusText = MsgTable.MsgHash["MSG_SCSC_STATUS_CHECKING"].ToString();

            // Trims the log files to the count limit from settings before any other logging
            // happens.
            Logger.Truncate(Properties.Settings.Default.SCSC_LOG_FILE_LIMIT_NUM);

            // Initial Cache and Queue db
            sCacheDB = new SCSCacheDB();
            sQueueDB = new SCSQueueDB();

            // Initialize
            sComponents = new System.ComponentModel.Container();

            // Registers the notify icon in sComponents so that Dispose releases it.
            SCSStatus.InitNotifyIcon(sComponents);
            SCSStatus.InitIconUpdater();

            sSCSMenu = new SCSApplicationMenu();
            sSCSMenu.InitContextMenu();

            // The pipe server instance is not stored here.
            new SCSPipeServer();

            sFileTrans = new SCSFileTransfer();

            // The fields are static, so an existing form is reused instead of being created twice.
            if (sSCSFormAbout == null)
            {
                sSCSFormAbout = new SCSFormAbout(sComponents);
            }

            if (sSCSFormSettings == null)
            {
                sSCSFormSettings = new SCSFormSettings(sComponents);
            }
        }

        /// <summary>
        /// Runs on a worker thread. When the check throws, e.Result stays null, which makes the
        /// completion handler return early.
        /// </summary>
        private void CheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = CheckBeforeSync();
                if (((InitCheckRetCode)(e.Result)) == InitCheckRetCode.ERR_NETWORK)
                {
                    // Delays the completion event, and with it the retry in
                    // CheckWorker_RunWorkerCompleted, by DEF_RETRY_ITV.
                    System.Threading.Thread.Sleep(DEF_RETRY_ITV);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("CHECK DOWORK XCPT - {0}", ex.Message));
                System.Windows.Forms.MessageBox.Show(ex.Message);
                PauseSync();
            }
        }
        /// <summary>
        /// Runs after the check worker has finished and IsBusy is already false, so InitSync can
        /// start the check worker again from here.
        /// </summary>
        private void CheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // no result: the check failed, was told and paused sync in DoWork
                if (e.Result == null)
                    return;
                InitCheckRetCode retCode = (InitCheckRetCode)(e.Result);
                if (retCode == InitCheckRetCode.OK)
                {
                    SCSApplicationMenu.sUsageInfo.UpdateUsageInfo();

                    SCSStatus.SetDiffStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SYNC_ING"].ToString());
                    // If the previous sync run is still active, no second run starts. The status
                    // is set and isNeedRescan is raised instead, and the next InitSync clears the
                    // flag.
                    if (!sWorkerSync.IsBusy)
                    {
                        sWorkerSync.RunWorkerAsync();
                    }
                    else
                    {
                        Logger.Info("INIT BUSY - TRY TO INIT AGAIN");
                        SCSStatus.SetSyncStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SYNC_ING"].ToString());
                        SCSStatus.isNeedRescan = true;
                    }
                }
                else
                {
                    // If the user pauses during the 5 s retry sleep, IsPaused is true and control
                    // goes to the else branch. That branch pauses and calls
                    // OpenSettingForm(ERR_NETWORK), which reaches the default case and opens the
                    // plain settings form.
                    if (retCode == InitCheckRetCode.ERR_NETWORK && !SCSStatus.IsPaused())
                    {
                        Logger.Info("CHECK NOT PASS - NETWORK ERROR RETRY");
                        // Recover status when network alive again
                        SCSStatus.RefreshStatus();
                        // Passing false twice keeps the current status text and error list, so
                        // repeated network retries do not reset them.
                        InitSync(false, false);
                    }
                    else
                    {
                        Logger.Info("CHECK NOT PASS - PAUSE");
                        PauseSync();
                        OpenSettingForm(retCode);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("CHECK COMPLETE XCPT - {0}", ex.Message));
                System.Windows.Forms.MessageBox.Show(ex.Message);
                PauseSync();
            }
        }
        /// <summary>
        /// The steps run in order: clean the queue, refresh the no-sync rules, start the watchers,
        /// run the diff and start processing. StartWatcher reads SCSNoSync.IsFolderNoSync, so
        /// RefreshNosync has to run before it.
        /// </summary>
        private void SyncWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                sQueueDB.Clean();
                RefreshNosync();
                StartWatcher();
                SCSSyncDiff.InitSyncWork();
                Processing();
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("SYNC DOWORK XCPT - {0}", ex.Message));
                System.Windows.Forms.MessageBox.Show(ex.Message);
                PauseSync();
            }
        }

        public static void InitSync()
        {
            InitSync(true, true);
        }

        /// <summary>
        /// If the check worker is busy, the call is dropped silently. A wiped device or a database
        /// that is not initialised raises an exception, which leaves the lock and is caught below,
        /// where PauseSync takes the lock again.
        /// </summary>
        public static void InitSync(bool isUpdateStatus, bool isCleanErrorList)
        {
            try
            {
                lock (_LockObject)
                {
                    if (SCSStatus.isDeviceWiped)
                    {
                        throw new Exception("DEVICE WIPED");
                    }
                    if (!sWorkerInitCheck.IsBusy)
                    {
                        if (!sQueueDB.isInited || !sCacheDB.isInited)
                            throw new Exception("DB INIT ERROR");

                        if (isUpdateStatus)
                        {
                            Logger.Info("INIT SYNC...");
                            SCSStatus.SetStatus(SCSStatus.StatusType.INIT, SCSStatus.IconType.SYNCING, MsgTable.MsgHash["MSG_SCSC_STATUS_CHECKING"].ToString());
                        }
                        if (isCleanErrorList)
                        {
                            // Clean error file list when INIT start
                            SCSFileHashList.CleanErrorList();
                        }

                        // Clean file done list when INIT start
                        SCSFileHashList.sDoneFileList.Clear();
                        // Pause file watcher when INIT start
                        PauseWatcher();
                        // A full check is about to run, so any rescan requested earlier is covered
                        // by it.
                        SCSStatus.isNeedRescan = false;

                        sWorkerInitCheck.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("INIT SYNC XCPT - {0}", ex.Message));
                PauseSync();
            }
        }

        /// <summary>
        /// Sets the paused status and stops the watchers, but does not stop the workers. Processing
        /// and the check completion handler see the pause through SCSStatus.IsPaused. Returns
        /// false, after showing the error, if any step throws.
        /// </summary>
        public static bool PauseSync()
        {
            try
            {
                lock (_LockObject)
                {
                    SCSStatus.SetStatusPaused();
                    PauseWatcher();
                    ShellInterop.RefreshIcon();

                    Logger.Info("SYNC PAUSED");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("PAUSE SYNC XCPT - {0}", ex.Message));
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The login check runs only when the folder check returns OK. For example, empty path
        /// settings give ASK_LOGIN and the server is not contacted.
        /// </summary>
        public InitCheckRetCode CheckBeforeSync()
        {
            InitCheckRetCode retCode = CheckSyncFolder();
            if (retCode != InitCheckRetCode.OK)
                return retCode;

            return CheckLoginStatus();
        }

        /// <summary>
        /// Maps the session check result: network errors give ERR_NETWORK, OK gives OK, and every
        /// other code or an exception gives ASK_LOGIN. On an SSL error the user is asked; a yes
        /// answer repeats the whole check, a no answer is treated as a network error.
        /// </summary>
        public InitCheckRetCode CheckLoginStatus()
        {
            try
            {
                SCSUserAPI.UserAPIRetCode retCode = SCSUserAPI.AuthCheckSession();
                if (retCode == SCSUserAPI.UserAPIRetCode.ERR_NETWORK)
                {
                    Logger.Debug("Init Login Check Network Error");
                    SCSStatus.isNetworkError = true;
                    return InitCheckRetCode.ERR_NETWORK;
                }
                else if (retCode == SCSUserAPI.UserAPIRetCode.ERR_SSL)
                {
                    Logger.Debug("Init Login Check SSL Error");

                    if (SCSUtilities.AskTrustForSSL(false))
                    {
                        // Recursive call: if the SSL error persists, the user is asked again on
                        // every pass.
                        return CheckLoginStatus();
                    }

                    // Pause to wait network connected
                    SCSStatus.isNetworkError = true;
                    return InitCheckRetCode.ERR_NETWORK;
                }
                else
                {
                    // Any reply that is neither a network nor an SSL error means the server was
                    // reached, so the network error flag is cleared.
                    SCSStatus.isNetworkError = false;
                    if (retCode == SCSUserAPI.UserAPIRetCode.OK)
                    {
                        return InitCheckRetCode.OK;
                    }
                    else
                    {
                        return InitCheckRetCode.ASK_LOGIN;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(String.Format("CHECK LOGIN XCPT - {0}", ex.Message));
                return InitCheckRetCode.ASK_LOGIN;
            }
        }

        public static void UpdateSyncFolder()
        {
            UpdateSyncFolder(false);
        }

        /// <summary>
        /// Converts the older single folder setting into separate sync and shared paths. It then
        /// empties the old setting and saves, so the conversion runs at most once.
        /// </summary>
        private static void MigrateSyncPath()
        {
            string pathOld = Properties.Settings.Default.SCSC_FOLDERPATH;
            if (!String.IsNullOrEmpty(pathOld))
            {
                // Compatituility check
                pathOld = SCSSettingControl.GetFolderPath(pathOld);
                Properties.Settings.Default.SCSC_SYNC_PATH = SCSSettingControl.GetSyncPath(pathOld);
                Properties.Settings.Default.SCSC_SHARED_PATH = SCSSettingControl.GetSharedPath(pathOld);
                Properties.Settings.Default.SCSC_FOLDERPATH = "";
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Example: if SCSC_SYNC_PATH is empty, fPath is the profile folder plus DEF_PATH_ROOT,
        /// sync is fPath plus DEF_PATH_SYNC, and Public lies inside the sync folder. If
        /// SCSC_SYNC_PATH is "D:\Box", fPath and fPathSync are both "D:\Box" and public is
        /// "D:\Box\Public". Errors are only logged, so the fields can keep their earlier values.
        /// </summary>
        public static void UpdateSyncFolder(bool isUpdate)
        {
            String sUserProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            String sApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Path setting migration
            MigrateSyncPath();

            try
            {
                fPath = Path.Combine(sUserProfile, SCSUtilIO.DEF_PATH_ROOT);
                fPathSync = Properties.Settings.Default.SCSC_SYNC_PATH;
                if (String.IsNullOrEmpty(fPathSync))
                {
                    fPathSync = Path.Combine(fPath, SCSUtilIO.DEF_PATH_SYNC);
                    fPathPublic = Path.Combine(fPath, SCSUtilIO.DEF_PATH_SYNC, "Public");
                }
                else
                {
                    fPath = fPathSync;
                    fPathPublic = Path.Combine(fPath, "Public");
                }

                fPathShared = Properties.Settings.Default.SCSC_SHARED_PATH;
                if (String.IsNullOrEmpty(fPathShared))
                {
                    // The default shared folder lies under fPath, which is the sync folder itself
                    // when a sync path is configured.
                    fPathShared = Path.Combine(fPath, SCSUtilIO.DEF_PATH_SHARED);
                }

                fPathCache = Path.Combine(sApplicationData, SCSUtilIO.DEF_COMPANY_NAME, SCSUtilIO.DEF_APP_NAME, SCSUtilIO.DEF_PATH_CACHE);

                // Only callers passing true create the folder link here; the default overload
                // passes false.
                if (isUpdate)
                {
                    SCSUtilIO.CreateFolderLink(fPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("UpdateSyncFolder ERROR - {0}", ex.Message));
            }
        }

        /// <summary>
        /// If either path setting is empty, both are cleared and saved, and the result is
        /// ASK_LOGIN. Paths are then recomputed from the defaults. Any failure while creating
        /// folders sets ASK_FOLDER, which replaces an ASK_LOGIN result.
        /// </summary>
        public static InitCheckRetCode CheckSyncFolder()
        {
            InitCheckRetCode retCode = InitCheckRetCode.OK;
            String sUserProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            if (String.IsNullOrEmpty(Properties.Settings.Default.SCSC_SYNC_PATH) ||
                String.IsNullOrEmpty(Properties.Settings.Default.SCSC_SHARED_PATH))
            {
                Properties.Settings.Default.SCSC_SYNC_PATH = "";
                Properties.Settings.Default.SCSC_SHARED_PATH = "";
                Properties.Settings.Default.Save();
                retCode = InitCheckRetCode.ASK_LOGIN;
            }

            // Runs after the possible clearing above, so the empty settings lead to the default
            // locations under the user profile.
            UpdateSyncFolder();

            // Check sync folder
            try
            {
                SCSUtilIO.CreateDir(sUserProfile);
                // Setup "ObbeTor Folder" JUNCTION
                SCSUtilIO.CreateDir(fPath);
                SCSUtilIO.CreateDesktopIni(fPath, 1, MsgTable.MsgHash["MSG_SCSC_DESKTOPINI_TIP_ROOT"].ToString());
                SCSUtilIO.CreateFolderLink(fPath);
                // Setup Sync Folder
                SCSUtilIO.CreateDir(fPathSync);
                SCSUtilIO.CreateDesktopIni(fPathSync, 1, MsgTable.MsgHash["MSG_SCSC_DESKTOPINI_TIP_SYNC"].ToString());
                // Setup Shared Folder
                SCSUtilIO.CreateDir(fPathShared);
                SCSUtilIO.CreateDesktopIni(fPathShared, 1, MsgTable.MsgHash["MSG_SCSC_DESKTOPINI_TIP_SHARED"].ToString());
                // Setup Public Folder
                SCSUtilIO.CreateDir(fPathPublic);
                SCSUtilIO.CreateDesktopIni(fPathPublic, 2, MsgTable.MsgHash["MSG_SCSC_DESKTOPINI_TIP_PUBLIC"].ToString());
                // Setup Cache Folder
                SCSUtilIO.CreateDir(fPathCache, FileAttributes.Hidden | FileAttributes.Directory);
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("FAILED TO SETUP FOLDER - {0}, path:{1}", ex.Message, fPath));
                retCode = InitCheckRetCode.ASK_FOLDER;
            }

            return retCode;
        }

        /// <summary>
        /// The first call creates each watcher and checks the no-sync rules for "/" (sync root) and
        /// "/Shared". Later calls only resume the watcher at the current path, which
        /// UpdateSyncFolder may have changed.
        /// </summary>
        private static void StartWatcher()
        {
            if (sSyncWatcher == null)
            {
                sSyncWatcher = new SCSFileSystemWatcher(fPathSync, SCSSyncType.SYNC);
                if (SCSNoSync.IsFolderNoSync("/"))
                {
                    sSyncWatcher.PauseWatcher();
                    Logger.Debug("Sync Folder Watcher has been Paused");
                }
            }
            else
            {
                sSyncWatcher.ResumeWatcher(fPathSync);
            }

            if (sSharedWatcher == null)
            {
                Console.WriteLine("StartWatcher: " + fPathShared);
                sSharedWatcher = new SCSFileSystemWatcher(fPathShared, SCSSyncType.SHARED);
                if (SCSNoSync.IsFolderNoSync("/Shared"))
                {
                    sSharedWatcher.PauseWatcher();
                    Logger.Debug("Shared Folder Watcher has been Paused");
                }
            }
            else
            {
                sSharedWatcher.ResumeWatcher(fPathShared);
            }
        }
        /// <summary>
        /// Null checks allow this to run before the first StartWatcher, for example from InitSync
        /// or PauseSync at startup.
        /// </summary>
        private static void PauseWatcher()
        {
            if (sSyncWatcher != null)
            {
                sSyncWatcher.PauseWatcher();
            }
            if (sSharedWatcher != null)
            {
                sSharedWatcher.PauseWatcher();
            }
        }

        /// <summary>
        /// Returns at once when paused. On the first call it initialises the process queue and the
        /// polling client; on later calls it wakes them through the pause events instead. Errors
        /// are shown to the user but do not pause sync here.
        /// </summary>
        private void Processing()
        {
            try
            {
                if (SCSStatus.IsPaused())
                    return;

                SCSStatus.SetSyncStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_INITING"].ToString());
                ShellInterop.RefreshIcon();

                if (!SCSProcQueue.isInited)
                {
                    Logger.Debug("Init Process Queue...");
                    SCSProcQueue.InitProcessQueue();
                }
                else
                {
                    Logger.Debug("Resume Process Queue...");
                    eventPauseQueue.Set();
                }

                if (!SCSPolling.isInited)
                {
                    Logger.Debug("Init Polling...");
                    SCSPolling.InitPollingClient();
                }
                else
                {
                    Logger.Debug("Resume Polling...");
                    eventPausePolling.Set();
                    System.Threading.Thread.Sleep(100);
                    eventPausePolling.Reset();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("PROCESS ERROR - {0}", ex.Message));
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses a new SCSNoSync for each call, refreshes its hash and closes it.
        /// </summary>
        public static void RefreshNosync()
        {
            SCSNoSync nosync = new SCSNoSync();
            nosync.RefreshHash();
            nosync.Close();
        }

        static public void OpenSettingForm()
        {
            OpenSettingForm(InitCheckRetCode.OK);
        }

        /// <summary>
        /// ASK_FOLDER and ASK_LOGIN reopen the form (which resets it) only if it is hidden, then
        /// select the matching tab and alert. Any other code, including OK and ERR_NETWORK, always
        /// goes through _openSettingForm, which resets even a visible form.
        /// </summary>
        static public void OpenSettingForm(InitCheckRetCode retCode)
        {
            try
            {
                if (sSCSFormSettings == null)
                {
                    sSCSFormSettings = new SCSFormSettings(sComponents);
                }
                switch (retCode)
                {
                    case InitCheckRetCode.ASK_FOLDER:
                        if (!sSCSFormSettings.Visible)
                        {
                            _openSettingForm();
                        }
                        sSCSFormSettings.SetTabIndex(SCSFormSettings.TabPageIndex.SYNC);
                        sSCSFormSettings.SyncFolderAlert();
                        break;
                    case InitCheckRetCode.ASK_LOGIN:
                        if (!sSCSFormSettings.Visible)
                        {
                            _openSettingForm();
                        }
                        sSCSFormSettings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT);
                        sSCSFormSettings.LoginAlert();
                        break;
                    default:
                        _openSettingForm();
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_ERR_OPENSETTINGS"].ToString(), 
                    MsgTable.MsgHash["MSG_SCSC_ERR_TITLE"].ToString(), 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                Logger.Warn(String.Format("OPEN SETTING FORM ERROR - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Expects sSCSFormSettings to be non-null; OpenSettingForm creates it first.
        /// </summary>
        static private void _openSettingForm()
        {
            sSCSFormSettings.ResetSettings();
            sSCSFormSettings.Visible = true;
            sSCSFormSettings.BringToFront();
            sSCSFormSettings.Activate();
        }

        /// <summary>
        /// Reuses the single static form, creating it only when the field is null.
        /// </summary>
        static public void OpenAboutForm()
        {
            try
            {
                if (sSCSFormAbout == null)
                {
                    sSCSFormAbout = new SCSFormAbout(sComponents);
                }
                sSCSFormAbout.Visible = true;
                sSCSFormAbout.BringToFront();
                sSCSFormAbout.Activate();
            }
            catch (Exception ex)
            {
                Logger.Warn(String.Format("OPEN ABOUT FORM ERROR - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Hides the tray icon before Environment.Exit, because the exit ends the process directly,
        /// without returning through the message loop.
        /// </summary>
        static public void ExitProgram()
        {
            ShellInterop.RefreshIcon();
            SCSStatus.sNotifyIcon.Visible = false;
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// The container is static, so disposing any context instance releases the shared tray icon
        /// and forms.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (sComponents != null))
            {
                sComponents.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
