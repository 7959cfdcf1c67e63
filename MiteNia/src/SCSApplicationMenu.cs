/*
 * Builds the tray icon's context menu and keeps it up to date each time it opens. Items are
 * reached by position, so the order of the Add calls in InitContextMenu must match the MenuItems
 * enum. The constructor creates the shared usage info that InitContextMenu reads, so it must run
 * first. On every popup, contextMenu_Popup rewrites the status, usage, recent-file and pause items
 * from static application state, then starts a background usage refresh. That refresh's results
 * appear on the next opening, not the current one.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MiteNia
{
    /// <summary>
    /// Pairs the label shown in the recent-files submenu with the path that is opened when the
    /// entry is clicked.
    /// </summary>
    public class RecentFile
    {
        public string fileName { get; set; }
        public string fullPath { get; set; }

        public RecentFile(string fileName, string fullPath)
        {
            this.fileName = fileName;
            this.fullPath = fullPath;
        }
    }

    public class SCSApplicationMenu
    {
        /// <summary>
        /// Each value is an index into sContextMenu.MenuItems, and separators take up indices too
        /// (LINE1 to LINE4). Adding or moving a menu item without renumbering these makes every
        /// later lookup hit the wrong item.
        /// </summary>
        private enum MenuItems
        {
            STATUS = 0, // 상태
            USAGE= 1, // 용량
            LINE1 = 2,          // ---------
            RECENT = 3,         // 최근파일
            LINE2 = 4,          // ---------
            SYNCFOLDER = 5,     // 동기화폴더 열기
            SHAREDFOLDER = 6,   // 공유폴더 열기
            WEBSITE = 7,        // 웹사이트 열기
            LOG = 8,            // 로그보기
            LINE3 = 9,          // ---------
            PAUSE = 10,         // 동기화 잠시 멈춤
            LINE4 = 11,         // ---------
            SETTING = 12,       // 설정
            HELP = 13,          // 도움말
            ABOUT = 14,         // 정보
            EXIT = 15,          // 프로그램 종료
        }

        /// <summary>
        /// Indices of the two child items that contextMenu_Popup builds under the USAGE item.
        /// </summary>
        private enum UsageMenuItems
        {
            SYNC = 0, // 동기화
            RECBIN = 1, // 휴지통
        }

        /// <summary>
        /// Static, so creating another SCSApplicationMenu replaces the usage info that the existing
        /// menu reads.
        /// </summary>
        public static SCSUsageInfo sUsageInfo;

        private static ContextMenu sContextMenu;

        public SCSApplicationMenu()
        {
            sUsageInfo = new SCSUsageInfo();
        }

        public void InitContextMenu()
        {
            sContextMenu = new ContextMenu();

            // The status item starts disabled; contextMenu_Popup enables it only while errors
            // exist, and only then can a click open the event viewer.
            sContextMenu.MenuItems.Add(SCSStatus.sSyncStatusText, new EventHandler(openFormEventLog));
            sContextMenu.MenuItems[(int)MenuItems.STATUS].Enabled = false;

            // At this point the text is the "getting" message set by the SCSUsageInfo constructor.
            sContextMenu.MenuItems.Add(sUsageInfo.usageString);
            sContextMenu.MenuItems[(int)MenuItems.USAGE].Enabled = false;
            
            sContextMenu.MenuItems.Add("-");

            // Starts disabled; ShowRecentFilesList enables it once at least one valid entry is
            // found.
            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_RECENT_FILES"].ToString());  // "최근 파일"
            sContextMenu.MenuItems[(int)MenuItems.RECENT].Enabled = false;

            sContextMenu.MenuItems.Add("-");

            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_SYNC_FOLDER"].ToString(), new EventHandler(openSyncFolder_Click));     // "동기화 폴더 열기"
            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_SHARED_FOLDER"].ToString(), new EventHandler(openSharedFolder_Click));   // "공유함 폴더 열기"
            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_WEBSITE"].ToString(), new EventHandler(openWebsite_Click));               // "웹사이트 열기"
            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_SHOWLOG"].ToString(), new EventHandler(showLog_Click));                   // "로그 보기"

            sContextMenu.MenuItems.Add("-");

            // The label is chosen from the current pause state, and the item cannot be used while
            // initialization is under way.
            sContextMenu.MenuItems.Add(SCSStatus.IsPaused() ? MsgTable.MsgHash["MSG_SCSC_MENU_RESUME"].ToString() : MsgTable.MsgHash["MSG_SCSC_MENU_PAUSE"].ToString(), new EventHandler(pauseItem_Click));
            sContextMenu.MenuItems[(int)MenuItems.PAUSE].Enabled = !SCSStatus.IsIniting();

            sContextMenu.MenuItems.Add("-");

            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_SETTINGS"].ToString(), new EventHandler(settingsItem_Click));    // "환경설정"
            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_HELP"].ToString(), new EventHandler(helpItem_Click));            // "도움말"
            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_ABOUT"].ToString(), new EventHandler(aboutItem_Click));          // "정보"

            sContextMenu.MenuItems.Add("-");

            sContextMenu.MenuItems.Add(MsgTable.MsgHash["MSG_SCSC_MENU_EXIT"].ToString(), new EventHandler(exitItem_Click));            // "프로그램 종료"

            // Init Event handler
            sContextMenu.Popup += new EventHandler(contextMenu_Popup);

            // Set notify icon
            SCSStatus.sNotifyIcon.ContextMenu = sContextMenu;

            // 최초 사용량 정보 업데이트
            sUsageInfo.UpdateUsageInfo();
        }

        /// <summary>
        /// Reads values produced by the previous background update. If errors exist, the status
        /// text gets the error count appended, for example "{status}  (errors: 3)".
        /// </summary>
        private void contextMenu_Popup(object sender, EventArgs e)
        {
            // 상태
            sContextMenu.MenuItems[(int)MenuItems.STATUS].Text = SCSStatus.sSyncStatusText;
            if (SCSFileHashList.sErrorFileList.Count > 0)
            {
                sContextMenu.MenuItems[(int)MenuItems.STATUS].Enabled = true;
                sContextMenu.MenuItems[(int)MenuItems.STATUS].Text = SCSStatus.sSyncStatusText + "  " + String.Format(MsgTable.MsgHash["MSG_SCSC_MENU_EVENT_LOG"].ToString(), SCSFileHashList.sErrorFileList.Count);                 // "(오류 : {0}건)"
            }
            else
            {
                sContextMenu.MenuItems[(int)MenuItems.STATUS].Enabled = false;
            }

            // 용량
            sContextMenu.MenuItems[(int)MenuItems.USAGE].Text = sUsageInfo.usageString;
            if (!String.IsNullOrEmpty(sUsageInfo.usageSyncString))
            {
                // The usage submenu is built only when the item goes from disabled to enabled.
                // Later popups only update the two child texts. This depends on Enabled=false
                // always being paired with Clear, as in the else branch below.
                if (!sContextMenu.MenuItems[(int)MenuItems.USAGE].Enabled)
                {
                    sContextMenu.MenuItems[(int)MenuItems.USAGE].Enabled = true;

                    sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems.Clear();
                    // Clicking the sync entry opens the local sync folder. The recycle-bin entry
                    // is disabled and only shows its text.
                    sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems.Add(sUsageInfo.usageSyncString, new EventHandler(openSyncFolder_Click));
                    sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems.Add(sUsageInfo.usageRecBinString);
                    sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems[(int)UsageMenuItems.RECBIN].Enabled = false;
                }
                else
                {
                    sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems[(int)UsageMenuItems.SYNC].Text = sUsageInfo.usageSyncString;
                    sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems[(int)UsageMenuItems.RECBIN].Text = sUsageInfo.usageRecBinString;
                }
            }
            else
            {
                // An empty usageSyncString means the last update failed or is still running,
                // because SetUsageString clears it.
                sContextMenu.MenuItems[(int)MenuItems.USAGE].Enabled = false;
                sContextMenu.MenuItems[(int)MenuItems.USAGE].MenuItems.Clear();
            }

            ShowRecentFilesList();

            // The label is recomputed on every popup because pausing or resuming can happen
            // outside this menu. Pause is also blocked after a device wipe, and so is the website
            // item.
            sContextMenu.MenuItems[(int)MenuItems.PAUSE].Text = SCSStatus.IsPaused() ? MsgTable.MsgHash["MSG_SCSC_MENU_RESUME"].ToString() : MsgTable.MsgHash["MSG_SCSC_MENU_PAUSE"].ToString();
            sContextMenu.MenuItems[(int)MenuItems.PAUSE].Enabled = !(SCSStatus.IsIniting() || SCSStatus.isDeviceWiped);
            sContextMenu.MenuItems[(int)MenuItems.WEBSITE].Enabled = !SCSStatus.isDeviceWiped; 

            // 사용량 정보 업데이트
            sUsageInfo.UpdateUsageInfo();
        }

        // 상세 로그 보기
        private void openFormEventLog(object sender, EventArgs e)
        {
            // The using block disposes the viewer once the modal dialog closes.
            using (SCSFormEventViewer eventViewer = new SCSFormEventViewer())
                eventViewer.ShowDialog();
        }

        // 최근파일 목록
        private void ShowRecentFilesList()
        {
            bool isExistFiles = false;
            try
            {
                // 파일 리스트 
                sContextMenu.MenuItems[(int)MenuItems.RECENT].MenuItems.Clear();

                // The submenu is rebuilt from the cache database on every popup. Null entries and
                // entries with an empty name or path are skipped silently.
                List<RecentFile> files = SCSApplicationContext.sCacheDB.GetRecentFilesList();
                if (files != null)
                {
                    foreach (RecentFile file in files)
                    {
                        if (file != null
                            && !String.IsNullOrEmpty(file.fileName)
                            && !String.IsNullOrEmpty(file.fullPath))
                        {
                            // The count is read before Add, so it becomes the index of the item
                            // about to be added; that item's Name then holds the full path for
                            // openRecentFile_Click.
                            int recentFileIndex = sContextMenu.MenuItems[(int)MenuItems.RECENT].MenuItems.Count;
                            sContextMenu.MenuItems[(int)MenuItems.RECENT].MenuItems.Add(SCSUtilIO.GetEllipsisEscapeAnd(file.fileName), new EventHandler(openRecentFile_Click));
                            sContextMenu.MenuItems[(int)MenuItems.RECENT].MenuItems[recentFileIndex].Name = file.fullPath;
                            isExistFiles = true;
                        }
                    }
                }

                // If no entry passed the checks, the item stays visible but grayed out.
                sContextMenu.MenuItems[(int)MenuItems.RECENT].Enabled = isExistFiles;
            }
            catch (Exception e)
            {
                // On any failure the item is disabled, even though entries added before the
                // exception remain in the submenu.
                Logger.Warn(String.Format("RECENT FILE LIST ERROR - {0}", e.Message));
                sContextMenu.MenuItems[(int)MenuItems.RECENT].Enabled = false;
            }
        }

        private void openRecentFile_Click(Object sender, EventArgs e)
        {
            try
            {
                if (sender is MenuItem)
                {
                    MenuItem item = sender as MenuItem;

                    // Items built by ShowRecentFilesList always have a non-empty Name.
                    // SCSApplicationContext.fPath is used only when Name is empty.
                    string filePath = String.IsNullOrEmpty(item.Name) ? SCSApplicationContext.fPath : item.Name;
                    // The path is quoted so spaces do not split it. Explorer opens the containing
                    // folder with the file selected.
                    string param = "/select, \"" + filePath + "\"";

                    System.Diagnostics.Process.Start("explorer.exe", param);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_ERR_OPENRECENTFILE"].ToString(), MsgTable.MsgHash["MSG_SCSC_ERR_TITLE"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);     // "최근 파일을 열 수 없습니다."
                Logger.Warn(String.Format("Cannot Open Recent File - {0}", ex.Message));
            }
        }

        // 로컬 동기화 폴더
        private void openSyncFolder_Click(Object sender, EventArgs e)
        {
            SCSUtilities.OpenFolder(SCSApplicationContext.fPathSync);
        }

        // 로컬 공유폴더
        private void openSharedFolder_Click(Object sender, EventArgs e)
        {
            SCSUtilities.OpenFolder(SCSApplicationContext.fPathShared);
        }

        // 웹사이트 열기
        private void openWebsite_Click(Object sender, EventArgs e)
        {
           
            SCSUtilities.OpenWebSite(MiteNia.Properties.Settings.Default.SCSC_SERVURL);
        }

        private void showLog_Click(Object sender, EventArgs e)
        {
            Logger.Show();
        }

        // 잠시 중지
        private void pauseItem_Click(Object sender, EventArgs e)
        {
            // Resuming resets mkType to NONE before InitSync restarts syncing; pausing goes
            // through PauseSync.
            if (SCSStatus.IsPaused())
            {
                Logger.Info("CLICK MENU TO RESUME");
                SCSStatus.mkType = SCSStatus.MKType.NONE;
                SCSApplicationContext.InitSync();
            }
            else
            {
                Logger.Info("CLICK MENU TO PAUSE");
                SCSApplicationContext.PauseSync();
            }
        }

        // 설정
        private void settingsItem_Click(Object sender, EventArgs e)
        {
            SCSApplicationContext.OpenSettingForm();
        }

        // 도움말
        private void helpItem_Click(Object sender, EventArgs e)
        {
            SCSUtilities.OpenWebHelp();
        }

        // 정보
        private void aboutItem_Click(Object sender, EventArgs e)
        {
            SCSApplicationContext.OpenAboutForm();
        }

        // 종료
        private void exitItem_Click(Object sender, EventArgs e)
        {
            SCSApplicationContext.ExitProgram();
        }

    }
}
