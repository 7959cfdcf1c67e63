/*
 * Holds the client's sync state in static fields that sync code writes through SetStatus and its
 * wrappers, while a WinForms timer reads them every half second on the UI thread and puts the
 * matching icon, tooltip and any waiting balloon on the tray icon. InitNotifyIcon has to run
 * before InitIconUpdater, because each tick uses the loaded icons and sNotifyIcon; without them
 * every tick only logs an error. RefreshStatus works the state out again from the error flags, the
 * transfer counters and the error file list. Balloons pass through a one-slot buffer under a lock,
 * so a newer one replaces one not yet shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MiteNia
{
    /// <summary>
    /// Process-wide sync state and the tray icon that shows it. The setters only record the state;
    /// the icon updater timer puts it on the tray icon from the UI thread.
    /// </summary>
    public static class SCSStatus
    {
        /// <summary>
        /// sStatus takes these values; the Is… queries below read it, and INIT is the start value.
        /// </summary>
        public enum StatusType { INIT, DIFF, SYNC, PAUSED }
        /// <summary>
        /// The tick maps each value to an image; SYNCING is the only one that animates.
        /// </summary>
        public enum IconType { DEFAULT, SYNCING, OK, ERROR }
        public enum MKType { NONE, WAITING }

        private const int DEF_NOTIFY_TEXT_MAX = 63;     // NotifyIcon.Text throws above 63 chars
        /// <summary>
        /// With three syncing frames, one full turn of the animation takes 3 × 500 = 1500 ms.
        /// </summary>
        private const int DEF_ICON_UPDATE_INTV = 500;   //unit:ms
        private const int DEF_BALLOON_TIMEOUT = 5000;   //unit:ms

        /// <summary>
        /// Second part of the tooltip text, after the title line; written only through SetStatus.
        /// </summary>
        public static string sSyncStatusText = "";
        public static NotifyIcon sNotifyIcon = null;
        /// <summary>
        /// Read when a balloon is clicked, not stored with the queued balloon, so the click opens
        /// whatever path is set at that moment.
        /// </summary>
        public static string sBalloonPath = "";

        public static bool isNeedRescan = false;
        /// <summary>
        /// RefreshStatus gives a network error priority over every state except PAUSED.
        /// </summary>
        public static bool isNetworkError = false;
        /// <summary>
        /// Only matters in SYNC, where RefreshStatus checks it before the transfer counters.
        /// </summary>
        public static bool isQuotaExceeded = false;
        public static bool isTrustedSSL = false;
        public static bool isAskedTrustSSL = false;
        public static bool isDeviceWiped = false;
        public static bool isDeviceLocked = false;
        public static MKType mkType = MKType.NONE;

        private static StatusType sStatus = StatusType.INIT;
        /// <summary>
        /// Starts as SYNCING while sStatus is INIT, so the icon animates from the first tick.
        /// </summary>
        private static IconType sIconType = IconType.SYNCING;

        private static Icon sIconDefault, sIconOK, sIconError;
        private static Icon[] sIconSyncing;
        /// <summary>
        /// Changed only by the tick, which always runs on the UI thread.
        /// </summary>
        private static int sSyncingFrame = 0;
        private static Timer sIconUpdater = null;

        // balloon waiting for the UI thread: title, text, icon
        private static readonly object sLockBalloon = new object();
        /// <summary>
        /// Null means nothing is waiting; a second ShowTrayBalloon call before the next tick
        /// overwrites the first.
        /// </summary>
        private static string[] sBalloon = null;
        /// <summary>
        /// Written together with sBalloon under sLockBalloon.
        /// </summary>
        private static ToolTipIcon sBalloonIcon;

        /// <summary>
        /// Creates the tray icon inside the given container, so it is disposed along with that
        /// container.
        /// </summary>
        public static void InitNotifyIcon(IContainer components)
        {
            sIconDefault = Properties.Resources.SCS_DEFAULT;
            sIconOK = Properties.Resources.SCS_OK;
            sIconError = Properties.Resources.SCS_ERROR;
            // The tick shows these frames in array order.
            sIconSyncing = new Icon[] { Properties.Resources.SCS_SYNCING_01, Properties.Resources.SCS_SYNCING_02, Properties.Resources.SCS_SYNCING_03 };

            sNotifyIcon = new NotifyIcon(components);
            sNotifyIcon.Icon = sIconDefault;
            // Needs MsgTable loaded, since GetNotifyText reads the title message from it.
            sNotifyIcon.Text = GetNotifyText();
            sNotifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
            // Made visible last, so it appears with its icon and text already set.
            sNotifyIcon.Visible = true;
        }

        public static void InitIconUpdater()
        {
            // This is the Windows Forms timer, so Tick runs on the thread that created it; this
            // has to be called from the UI thread with a message loop.
            sIconUpdater = new Timer();
            sIconUpdater.Interval = DEF_ICON_UPDATE_INTV;
            sIconUpdater.Tick += new EventHandler(iconUpdater_Tick);
            sIconUpdater.Start();
        }

        public static bool IsPaused()
        {
            return sStatus == StatusType.PAUSED;
        }

        public static bool IsIniting()
        {
            return sStatus == StatusType.INIT;
        }

        public static bool IsInitOrDiff()
        {
            return sStatus == StatusType.INIT || sStatus == StatusType.DIFF;
        }

        /// <summary>
        /// The queue and polling loops wait while this is true; Processing sets SYNC and wakes them.
        /// </summary>
        public static bool IsNotSyncing()
        {
            return sStatus != StatusType.SYNC;
        }

        /// <summary>
        /// Only stores the three values; the tray shows them on the next tick, within 500 ms.
        /// </summary>
        public static void SetStatus(StatusType status, IconType icon, string text)
        {
            sStatus = status;
            sIconType = icon;
            sSyncStatusText = text;
        }

        public static void SetStatusPaused()
        {
            // Paused shows the default icon, not the error or syncing one.
            SetStatus(StatusType.PAUSED, IconType.DEFAULT, MsgTable.MsgHash["MSG_SCSC_STATUS_PAUSED"].ToString());
        }

        public static void SetSyncStatus(string text)
        {
            SetStatus(StatusType.SYNC, IconType.SYNCING, text);
        }

        public static void SetDiffStatus(string text)
        {
            SetStatus(StatusType.DIFF, IconType.SYNCING, text);
        }

        /// <summary>
        /// Works the status out again from the flags and transfers (also after a language change).
        /// INIT and DIFF keep the text they were given unless the network is down.
        /// </summary>
        public static void RefreshStatus()
        {
            // PAUSED is checked first, so a network error never hides a pause.
            if (IsPaused())
            {
                SetStatusPaused();
            }
            else if (isNetworkError)
            {
                // Keeps sStatus as it is, so IsNotSyncing and the waiting loops see no change;
                // only the icon and text show the error.
                SetStatus(sStatus, IconType.ERROR, MsgTable.MsgHash["MSG_SCSC_STATUS_NETWORK_ERROR"].ToString());
            }
            else if (sStatus == StatusType.SYNC)
            {
                // Order in SYNC: quota first, then any running or waiting transfer, then done; for
                // example no threads and two files in sErrorFileList give the ERROR icon with the
                // done text.
                if (isQuotaExceeded)
                    SetStatus(StatusType.SYNC, IconType.ERROR, MsgTable.MsgHash["MSG_SCSC_STATUS_QUOTA_EXCEEDED"].ToString());
                else if (SCSFileTransfer.nDownloadThread > 0 || SCSFileTransfer.nUploadThread > 0 ||
                         SCSFileTransfer.nDownloadWaitingThread > 0 || SCSFileTransfer.nUploadWaitingThread > 0)
                    SetSyncStatus(MsgTable.MsgHash["MSG_SCSC_STATUS_SYNC_ING"].ToString());
                else
                    SetStatus(StatusType.SYNC, SCSFileHashList.sErrorFileList.Count > 0 ? IconType.ERROR : IconType.OK,
                        MsgTable.MsgHash["MSG_SCSC_STATUS_SYNC_DONE"].ToString());
            }
        }

        /// <summary>
        /// Recomputing right away lets a SYNC state leave the ERROR icon without waiting for other
        /// calls.
        /// </summary>
        public static void ReleaseQuotaExceededStatus()
        {
            isQuotaExceeded = false;
            RefreshStatus();
        }

        /// <summary>
        /// Only when notifications are on. May be called from any thread; the icon updater shows it.
        /// </summary>
        public static void ShowTrayBalloon(string title, string text, ToolTipIcon icon)
        {
            // The setting is read at call time; a balloon already queued is still shown if
            // notifications are turned off before the tick.
            if (!Properties.Settings.Default.SCSC_SHOW_NOTIFY)
                return;

            // Callers may be on any thread while the tick reads the slot on the UI thread.
            lock (sLockBalloon)
            {
                sBalloon = new string[] { title, text };
                sBalloonIcon = icon;
            }
        }

        /// <summary>
        /// Status text plus the transfer figures while syncing, cut to what NotifyIcon accepts.
        /// </summary>
        private static string GetNotifyText()
        {
            // Title, a newline, then the status text; for example "title\nsyncing" before any
            // figures are added.
            string text = MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString() + "\n" + sSyncStatusText;
            // The transfer figures follow the icon type, not the state, so DIFF (which uses
            // SYNCING) shows them too.
            if (sIconType == IconType.SYNCING)
            {
                if (!String.IsNullOrEmpty(SCSFileTransfer.TextUploadBPS)) text += "\n\u2191 " + SCSFileTransfer.TextUploadBPS;
                if (!String.IsNullOrEmpty(SCSFileTransfer.TextDownloadBPS)) text += "\n\u2193 " + SCSFileTransfer.TextDownloadBPS;
                if (!String.IsNullOrEmpty(SCSFileTransfer.TextLeftTime)) text += "\n" + SCSFileTransfer.TextLeftTime;
            }
            // A text of 80 characters keeps its first 63; the cut can fall in the middle of a
            // line.
            return text.Length > DEF_NOTIFY_TEXT_MAX ? text.Substring(0, DEF_NOTIFY_TEXT_MAX) : text;
        }

        /// <summary>
        /// On each tick: icon, then tooltip, then one balloon; any exception is logged and the
        /// timer keeps running.
        /// </summary>
        private static void iconUpdater_Tick(object sender, EventArgs e)
        {
            try
            {
                Icon icon;
                switch (sIconType)
                {
                    case IconType.SYNCING:
                        // The frame is advanced before use, so starting from 0 the frames shown
                        // are 1, 2, 0, 1, …
                        sSyncingFrame = (sSyncingFrame + 1) % sIconSyncing.Length;
                        icon = sIconSyncing[sSyncingFrame];
                        break;
                    case IconType.OK: icon = sIconOK; break;
                    case IconType.ERROR: icon = sIconError; break;
                    default: icon = sIconDefault; break;
                }
                // Assigning only on change means the tray is updated only when something differs.
                if (sNotifyIcon.Icon != icon) sNotifyIcon.Icon = icon;

                string text = GetNotifyText();
                if (sNotifyIcon.Text != text) sNotifyIcon.Text = text;

                string[] balloon;
                // Taking and clearing under the lock shows each queued balloon once.
                lock (sLockBalloon)
                {
                    balloon = sBalloon;
                    sBalloon = null;
                }
                if (balloon != null)
                {
                    sNotifyIcon.ShowBalloonTip(DEF_BALLOON_TIMEOUT, balloon[0], balloon[1], sBalloonIcon);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("ICON UPDATE ERROR - {0}", ex.Message));
            }
        }

        // A balloon click shows the file it tells of (or opens the folder) in Explorer
        private static void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                // An existing folder opens itself; anything else is given to /select, which opens
                // the parent folder with the file selected. The quotes keep paths with spaces
                // together.
                string param = Directory.Exists(sBalloonPath) ? "\"" + sBalloonPath + "\"" : "/select, \"" + sBalloonPath + "\"";
                // Failure to start Explorer is only logged as a warning.
                System.Diagnostics.Process.Start("explorer.exe", param);
            }
            catch (Exception ex)
            {
                Logger.Warn(String.Format("Cannot Open Balloon Path - {0}, path:{1}", ex.Message, sBalloonPath));
            }
        }
    }
}
