/*
 * Exercises the client's start and exit, tray tooltip, status phases, balloon, tray menu, event
 * viewer and shell icon refresh. The constructor runs before every test: it gives each test its
 * own temporary HOME, loads English messages and clears the static error flags and error list.
 * SCSStatus and SCSFileHashList keep static state that would otherwise carry over from one test to
 * the next. UI tests change status and then call Pump so the icon updater's timer can apply it.
 * Tests that open explorer put a program from stubs/explorer first on PATH and read back, with
 * WaitForLine, the arguments it logs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MiteNia.Tests
{
    // The client's start and exit, the tray status, menu and balloons, the error viewer and the icon refresh.
    [Collection("MsgTable")]
    public class StatusTests
    {
        /// <summary>
        /// A new folder per test, because xUnit builds a fresh StatusTests instance for each test
        /// method.
        /// </summary>
        private readonly string home;

        public StatusTests()
        {
            home = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // Environment variables belong to the whole process, so client code that resolves the
            // user's folders sees this test's folder.
            Environment.SetEnvironmentVariable("HOME", home);
            MsgTable.Load("en");
            // Tests set these flags themselves, so they are cleared here to keep one test's error
            // or quota state from changing another's status text.
            SCSStatus.isNetworkError = SCSStatus.isQuotaExceeded = false;
            SCSFileHashList.CleanErrorList();
        }

        private static string RepoRoot()
        {
            // Walks up from the folder of the test assembly until it reaches one that contains a
            // MiteNia directory, and treats that as the repository root.
            DirectoryInfo root = new FileInfo(typeof(StatusTests).Assembly.Location).Directory;
            while (!Directory.Exists(Path.Combine(root.FullName, "MiteNia"))) root = root.Parent;
            return root.FullName;
        }

        // Runs the UI thread's messages (the icon updater's timer) for a while.
        private static void Pump(int ms)
        {
            // Pumps messages, then sleeps 20 ms, until the deadline passes. The wait therefore
            // lasts at least ms and can run up to about 20 ms longer.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        private static void InitTray()
        {
            // The tooltip tests read sNotifyIcon.Text, which only changes once the updater's timer
            // runs. Both the icon and the updater are needed before that.
            SCSStatus.InitNotifyIcon(new Container());
            SCSStatus.InitIconUpdater();
        }

        // explorer.exe stand-in on PATH; returns the file it writes to
        private string UseExplorerStandIn()
        {
            string log = Path.Combine(home, "explorer.log");
            // The program on PATH writes its command line to the file named by EXPLORER_LOG, which
            // is why the tests compare the log with the expected "/select, path" arguments.
            Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
            string bin = Path.Combine(RepoRoot(), "stubs", "explorer");
            // The folder is prepended only once per process, so repeated calls do not keep growing
            // PATH. The ':' separator suits the mono run.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(bin))
                Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            return log;
        }

        private static string WaitForLine(string file)
        {
            // Polls up to 100 times at 50 ms, about 5 s in all. If the file never appears it
            // returns null, and the caller's Assert.Equal fails.
            for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        private static void Popup(ContextMenu menu)
        {
            // OnPopup is protected, so reflection calls it to make the menu refresh its items as
            // it would on opening, without showing the menu.
            typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void StartMakesTheSyncFoldersWithDesktopIniAndCloseEndsIt()
        {
            string dir = Path.GetDirectoryName(typeof(StatusTests).Assembly.Location);
            string tmp = Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName;   // the pipes' folder
            Func<string, ProcessStartInfo> mono = args => {
                ProcessStartInfo psi = new ProcessStartInfo("mono", args) { UseShellExecute = false };
                psi.EnvironmentVariables["HOME"] = home;
                psi.EnvironmentVariables["TMPDIR"] = tmp;
                return psi;
            };
            using (Process client = Process.Start(mono("\"" + Path.Combine(dir, "MiteNia.exe") + "\"")))
            {
                try
                {
                    string ini = Path.Combine(home, "ObbeTor Folder", "Sync", "desktop.ini");
                    // Startup may take a while: the loop polls up to 600 times at 100 ms, about 60
                    // s, for the Sync folder's desktop.ini.
                    for (int i = 0; i < 600 && !File.Exists(ini); i++) Thread.Sleep(100);
                    Assert.Contains("InfoTip=ObbeTor sync folder", File.ReadAllText(ini));
                    Assert.True(File.Exists(Path.Combine(home, "ObbeTor Folder", "Shared", "desktop.ini")));

                    // the updater's "close", asked through the shell-extension stand-in (it exits before it answers)
                    Process.Start(mono("\"" + Path.Combine(dir, "ShellExt.exe") + "\" Updater close")).WaitForExit(20000);
                    Assert.True(client.WaitForExit(20000));
                    Assert.Equal(0, client.ExitCode);
                }
                finally
                {
                    // Kills the client if an assertion failed before it exited, so no process
                    // outlives the test.
                    if (!client.HasExited) client.Kill();
                }
            }
        }

        [Fact]
        public void TrayTooltipFollowsTheSyncState()
        {
            InitTray();
            // The "initing" message still shows as "Up to date" once RefreshStatus has run. The
            // tooltip is "ObbeTor", a newline, then the status text.
            SCSStatus.SetSyncStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_INITING"].ToString());
            SCSStatus.RefreshStatus();
            Pump(700);
            Assert.Equal("ObbeTor\nUp to date", SCSStatus.sNotifyIcon.Text);

            SCSApplicationContext.PauseSync();
            Pump(700);
            Assert.Equal("ObbeTor\nSync paused", SCSStatus.sNotifyIcon.Text);
        }

        [Fact]
        public void TooltipIsCutToWhatNotifyIconTakes()
        {
            InitTray();
            SCSStatus.SetSyncStatus(new string('x', 100));
            Pump(700);
            // A 100-character status plus the prefix is longer than the tooltip allows. A length
            // of exactly 63 shows that the text is truncated rather than rejected.
            Assert.Equal(63, SCSStatus.sNotifyIcon.Text.Length);
        }

        [Fact]
        public void StatusPhasesGateTheSyncLoops()
        {
            // The phases move from INIT to DIFF to SYNC. IsInitOrDiff holds for the first two, and
            // IsNotSyncing holds until SYNC is reached.
            SCSStatus.SetStatus(SCSStatus.StatusType.INIT, SCSStatus.IconType.SYNCING, "");
            Assert.True(SCSStatus.IsIniting() && SCSStatus.IsInitOrDiff() && SCSStatus.IsNotSyncing());
            SCSStatus.SetDiffStatus("");
            Assert.True(!SCSStatus.IsIniting() && SCSStatus.IsInitOrDiff() && SCSStatus.IsNotSyncing());
            SCSStatus.SetSyncStatus("");
            Assert.False(SCSStatus.IsInitOrDiff() || SCSStatus.IsNotSyncing() || SCSStatus.IsPaused());

            // RefreshStatus picks the text from the flags: the network error message while
            // isNetworkError is set, and the quota message while only isQuotaExceeded is set.
            SCSStatus.isNetworkError = true;
            SCSStatus.RefreshStatus();
            Assert.Equal("Cannot connect to the server", SCSStatus.sSyncStatusText);
            SCSStatus.isNetworkError = false;
            SCSStatus.isQuotaExceeded = true;
            SCSStatus.RefreshStatus();
            Assert.Equal("Storage quota exceeded", SCSStatus.sSyncStatusText);
            // Clearing the quota state restores "Up to date" on its own, with no RefreshStatus
            // call after it.
            SCSStatus.ReleaseQuotaExceededStatus();
            Assert.Equal("Up to date", SCSStatus.sSyncStatusText);

            SCSStatus.SetStatusPaused();
            SCSStatus.RefreshStatus();
            // A paused client also counts as not syncing.
            Assert.True(SCSStatus.IsPaused() && SCSStatus.IsNotSyncing());
        }

        [Fact]
        public void BalloonOnlyWithNotificationsOnAndItsClickShowsTheFile()
        {
            string log = UseExplorerStandIn();
            InitTray();
            // Finds the balloon among the open forms by its type name, and counts it only while it
            // is visible.
            Func<Form> balloon = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "BalloonWindow" && f.Visible);

            Properties.Settings.Default.SCSC_SHOW_NOTIFY = false;
            SCSStatus.ShowTrayBalloon("ObbeTor", "a.txt has been updated.", ToolTipIcon.Info);
            Pump(700);
            Assert.Null(balloon());

            Properties.Settings.Default.SCSC_SHOW_NOTIFY = true;
            // The path has to be set before the balloon is shown, because a click on it hands
            // "/select, " plus this path to explorer.
            SCSStatus.sBalloonPath = Path.Combine(home, "a.txt");
            SCSStatus.ShowTrayBalloon("ObbeTor", "a.txt has been updated.", ToolTipIcon.Info);
            Pump(700);
            Form shown = balloon();
            Assert.Equal("a.txt has been updated.", shown.Text);

            // OnMouseDown is protected, so reflection sends a left click at (5, 5) straight to the
            // balloon form.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(shown, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            shown.Close();
            Assert.Equal("/select, " + Path.Combine(home, "a.txt"), WaitForLine(log));
        }

        [Fact]
        public void TrayMenuInTheChosenLanguageWithErrorCountAndPauseResume()
        {
            // Every expected text is looked up in the same Japanese table, so the test holds
            // whatever the translations are.
            MsgTable.Load("jp");
            InitTray();
            SCSStatus.sSyncStatusText = MsgTable.MsgHash["MSG_SCSC_STATUS_CHECKING"].ToString();
            SCSStatus.SetSyncStatus(SCSStatus.sSyncStatusText);
            new SCSApplicationMenu().InitContextMenu();
            ContextMenu menu = SCSStatus.sNotifyIcon.ContextMenu;

            // A "-" marks a separator. Index 0 is the status line, index 3 the recent files
            // submenu and index 10 the pause item.
            string[] keys = { "MSG_SCSC_STATUS_CHECKING", "MSG_SCSC_USAGE_GETTING", "-", "MSG_SCSC_MENU_RECENT_FILES", "-",
                "MSG_SCSC_MENU_SYNC_FOLDER", "MSG_SCSC_MENU_SHARED_FOLDER", "MSG_SCSC_MENU_WEBSITE", "MSG_SCSC_MENU_SHOWLOG", "-",
                "MSG_SCSC_MENU_PAUSE", "-", "MSG_SCSC_MENU_SETTINGS", "MSG_SCSC_MENU_HELP", "MSG_SCSC_MENU_ABOUT", "-", "MSG_SCSC_MENU_EXIT" };
            Assert.Equal(keys.Select(k => k == "-" ? "-" : MsgTable.MsgHash[k].ToString()), menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));

            SCSFileHashList.AddToErrorList("/a.txt", SCSEventItem.RetCode.ERR_UPLOAD);
            SCSApplicationContext.PauseSync();
            Popup(menu);
            // With one file in the error list, the count 1 is formatted into the event-log label.
            // That label is added after the paused status, separated by two spaces.
            Assert.Equal(MsgTable.MsgHash["MSG_SCSC_STATUS_PAUSED"] + "  " + string.Format(MsgTable.MsgHash["MSG_SCSC_MENU_EVENT_LOG"].ToString(), 1), menu.MenuItems[0].Text);
            Assert.True(menu.MenuItems[0].Enabled);
            Assert.Equal(MsgTable.MsgHash["MSG_SCSC_MENU_RESUME"], menu.MenuItems[10].Text);

            // SetSyncStatus leaves the client paused only if it does not itself resume. The
            // label's return to Pause shows that it does resume.
            SCSStatus.SetSyncStatus("");
            Popup(menu);
            Assert.Equal(MsgTable.MsgHash["MSG_SCSC_MENU_PAUSE"], menu.MenuItems[10].Text);
        }

        [Fact]
        public void RecentFileIsHandedToExplorer()
        {
            string log = UseExplorerStandIn();
            SCSApplicationContext.fPathSync = Path.Combine(home, "Sync");
            SCSApplicationContext.sCacheDB = new SCSCacheDB();
            // Caches /docs/a.txt with its parent "/docs" and name "a.txt", so the recent files
            // submenu can list it by name.
            SCSApplicationContext.sCacheDB.Update("/docs/a.txt", "/docs", "a.txt", 3, 100, 100, SCSPathType.FILE, "id1", "dir1", 100, 1, "", SCSSyncType.SYNC);
            InitTray();
            new SCSApplicationMenu().InitContextMenu();
            ContextMenu menu = SCSStatus.sNotifyIcon.ContextMenu;

            Popup(menu);
            MenuItem recent = menu.MenuItems[3].MenuItems.Cast<MenuItem>().Single(m => m.Text == "a.txt");
            recent.PerformClick();
            // The sync-relative path /docs/a.txt is joined onto fPathSync before it is passed to
            // explorer.
            Assert.Equal("/select, " + Path.Combine(home, "Sync", "docs", "a.txt"), WaitForLine(log));
        }

        [Fact]
        public void EventViewerListsTheFailedFilesNewestFirst()
        {
            // The items are added oldest first, so the expected order checks that the viewer sorts
            // by time and does not keep insertion order.
            SCSFileHashList.AddToErrorList("/old.txt", new SCSEventItem("/old.txt", DateTime.Now.AddMinutes(-5), SCSEventItem.RetCode.ERR_UPLOAD, "", 1));
            SCSFileHashList.AddToErrorList("/new.txt", new SCSEventItem("/new.txt", DateTime.Now, SCSEventItem.RetCode.ERR_PERM, "", 1));

            using (SCSFormEventViewer viewer = new SCSFormEventViewer())
            {
                ListView list = viewer.Controls.OfType<ListView>().Single();
                // Columns 1 and 2 hold the path and the message for the error code, ERR_PERM for
                // one file and ERR_UPLOAD for the other.
                Assert.Equal(new[] { "/new.txt Permission denied", "/old.txt Failed to upload" },
                    list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + " " + i.SubItems[2].Text));
            }
        }

        [Fact]
        public void IconRefreshTellsExplorerAboutBothFoldersAtMostEveryFewSeconds()
        {
            string trace = Path.Combine(home, "shell32.trace");
            // Each shell call is written as a line to the file named by SHELL32_TRACE.
            Environment.SetEnvironmentVariable("SHELL32_TRACE", trace);
            SCSApplicationContext.fPathSync = Directory.CreateDirectory(Path.Combine(home, "Sync")).FullName;
            SCSApplicationContext.fPathShared = Directory.CreateDirectory(Path.Combine(home, "Shared")).FullName;
            // A zero last-refresh time keeps the first call from being throttled. The second call
            // comes at once and adds nothing, so the trace holds one line per folder.
            ShellInterop.LastRefreshTime = 0;

            ShellInterop.RefreshIcon();
            ShellInterop.RefreshIcon();
            Assert.Equal(new[] { "SHChangeNotify 0x1000 0x1000 " + SCSApplicationContext.fPathSync, "SHChangeNotify 0x1000 0x1000 " + SCSApplicationContext.fPathShared },
                File.ReadAllLines(trace));
        }
    }
}
