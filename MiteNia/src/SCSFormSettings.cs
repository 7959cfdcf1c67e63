/*
 * Shows a four-tab settings window that loads stored settings into its controls, writes them back
 * on OK or Apply, and shows the sign-in state and storage usage of the account. SetSettings copies
 * Settings.Default into the controls and SaveSettings validates the controls and copies them back.
 * formChanged enables all four Apply buttons after any edit, and SetApplyFalse turns them off
 * again once the controls are reloaded. The sign-in check runs on a BackgroundWorker: DoWork sets
 * the shared static isLogined, and the completion handler rewrites the Account tab from that flag.
 * Closing the window only hides it, except at Windows shutdown, so one instance is reused and is
 * refreshed through ResetSettings or SetMessages.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using MiteNia.Properties;

namespace MiteNia
{
    /// <summary>
    /// One form serves all four tabs, and every OK, Cancel and Apply button on each tab is wired to
    /// the same three handlers. Saving always covers every tab, whichever tab's button was pressed.
    /// </summary>
    public class SCSFormSettings : Form
    {
        #region STATIC VARIABLES
        /// <summary>
        /// Static, so every instance and any other class see the same value. It is written on the
        /// worker thread in checkLogin_DoWork and read on the UI thread. It starts false, so until
        /// the first check finishes the window treats the user as signed out.
        /// </summary>
        public static Boolean isLogined = false;
        #endregion

        #region ENUMs
        /// <summary>
        /// Used in SaveSettings when the download limit text is not a positive integer: "abc", "0",
        /// "-5" and an empty box all become 1024.
        /// </summary>
        private const int DEF_DOWNLOAD_LIMIT = 1024;
        /// <summary>
        /// The same fallback for the upload limit box. For example "512" is kept, while "0" becomes
        /// 1024.
        /// </summary>
        private const int DEF_UPLOAD_LIMIT = 1024;

        /// <summary>
        /// Lets SetTabIndex call itself again through Control.Invoke when it is called from a
        /// thread other than the UI thread.
        /// </summary>
        private delegate void SetTabIndexCallback(TabPageIndex index);

        /// <summary>
        /// Stored as an int in SCSC_SYNC_MODE, so these numbers are persisted and must not be
        /// renumbered. SetSettings shows any stored value outside 0..2 as ONLY.
        /// </summary>
        public enum SyncMode
        {
            ONLY = 0,
            ALL = 1,
            CUSTOM = 2
        }

        /// <summary>
        /// Cast directly to tabControl.SelectedIndex. The values must match the order in which
        /// InitializeComponent adds the pages: General, Account, Network, Sync.
        /// </summary>
        public enum TabPageIndex
        {
            GENERAL = 0,
            ACCOUNT = 1,
            NETWORK = 2,
            SYNC = 3
        }
        #endregion

        #region CONTROLS
        /// <summary>
        /// Owns designer components such as imageTabIcon, and Dispose disposes it. It stays null
        /// until InitializeComponent creates it.
        /// </summary>
        private IContainer components = null;
        private FolderBrowserDialog folderBrowserDialogSync;
        private TabPage tabPageNetwork;
        private GroupBox groupBoxProxy;
        private ComboBox comboBoxProxySetup;
        private ComboBox comboBoxProxyType;
        private TextBox textBoxProxyPort;
        private TextBox textBoxProxyPassword;
        private CheckBox checkBoxProxyAuth;
        private TextBox textBoxProxyUsername;
        private TextBox textBoxProxyAddress;
        private GroupBox groupBoxBandwidth;
        private CheckBox checkBoxUploadLimit;
        private CheckBox checkBoxDownloadLimit;
        private Label labelUploadUnit;
        private Label labelDownloadUnit;
        private TextBox textBoxUploadLimit;
        private TextBox textBoxDownloadLimit;
        private Button buttonNetworkApply;
        private Button buttonNetworkCancel;
        private Button buttonNetworkOK;
        private TabPage tabPageAccount;
        private Button buttonServerApply;
        private Button buttonServerCancel;
        private Button buttonServerOK;
        private GroupBox groupBoxAuth;
        private Button buttonLogin;
        private TabPage tabPageGeneral;
        private GroupBox groupBoxLang;
        private ComboBox comboBoxLang;
        private Button buttonGeneralApply;
        private Button buttonGeneralCancel;
        private Button buttonGeneralOK;
        private GroupBox groupBoxOptions;
        private CheckBox checkBoxStartup;
        private CheckBox checkBoxShowNotify;
        private TabPage tabPageSync;
        private GroupBox groupBoxSyncMode;
        private Button buttonLocalApply;
        private Button buttonLocalCancel;
        private Button buttonLocalOK;
        private GroupBox groupBoxFolder;
        /// <summary>
        /// Its pages are ordered General, Account, Network, Sync, which is the order TabPageIndex
        /// relies on.
        /// </summary>
        private SCSTabControl tabControl;
        private ImageList imageTabIcon;
        private RadioButton radioButtonOnly;
        private RadioButton radioButtonCustom;
        private RadioButton radioButtonAll;
        internal Button buttonCustomSync;
        private GroupBox groupBoxUsage;
        private CustomProgressBar progressBarUsage;
        private SplitContainer splitContainerUsage;
        private Label labelUsage;
        private Label labelTotal;
        private CheckBox checkBoxAutoUpdate;
        private CheckBox checkBoxTrustSSL;
        private Panel panelUsageInfo;
        private Label labelSync;
        private Label labelPrefix;
        private Label labelRecBin;
        private Label labelMiddle;
        private LinkLabel linkLabelCleanRecBin;
        private Label labelAuth2;
        private Button buttonSwitch;
        private Panel panelServURL;
        private LinkLabel linkLabelURL;
        private Label labelAuth;
        private TextBox textBoxFolderPath;
        private TextBox textBoxSharedPath;
        private Label labelSharedFolder;
        private Label labelSyncFolder;
        internal Button buttonSetupPath;
        /// <summary>
        /// Created in the constructor, not in InitializeComponent. UpdateAuthStatus checks its
        /// IsBusy so that two sign-in checks never overlap.
        /// </summary>
        private BackgroundWorker checkLoginWorker;
        #endregion

        #region MORE VARIABLES
        /// <summary>
        /// Used only on hover over linkLabelURL, to show the whole server address when the label
        /// cuts it off with an ellipsis.
        /// </summary>
        private ToolTip toolTip = new ToolTip();
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// The order matters here. The worker must exist before SetMessages, because SetMessages
        /// ends in UpdateAuthStatus, which reads checkLoginWorker.IsBusy and starts the worker.
        /// ResetStartupShortcut then makes the Startup folder match the stored setting each time
        /// the form is built.
        /// </summary>
        public SCSFormSettings(System.ComponentModel.IContainer container)
        {
            InitializeComponent();

            checkLoginWorker = new BackgroundWorker();
            checkLoginWorker.DoWork += new DoWorkEventHandler(checkLogin_DoWork);
            checkLoginWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(checkLogin_RunWorkerCompleted);

            SetSettings();
            SetMessages();
            ResetStartupShortcut();
        }
        #endregion

        /// <summary>
        /// Disposes the designer container only when called with disposing true, then lets Form
        /// dispose its own controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on the worker thread, so it changes controls only through
        /// SetControlPropertyThreadSafe. The usage box is hidden first so that old figures are not
        /// shown during the check. Any exception from the session check leaves isLogined false. A
        /// failure while building the folder tree is only logged and keeps isLogined true.
        /// </summary>
        private void checkLogin_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                SCSUtilities.SetControlPropertyThreadSafe(groupBoxUsage, "Visible", false);
                // On success the usage figures are refreshed here, on the worker thread, so they
                // are ready when checkLogin_RunWorkerCompleted and UpdateUsageOnAuthPage read
                // them.
                if (SCSUserAPI.AuthCheckSession(false, false) == SCSUserAPI.UserAPIRetCode.OK) {
                    isLogined = true;
                    SCSApplicationMenu.sUsageInfo.UpdateUsageInfo();

                    try {
                        InitFolderTree();
                    } catch (Exception ex) {
                        Logger.Warn(string.Format("Failed to init folder tree - {0}", ex.Message));
                    }
                } else {
                    isLogined = false;
                }
            } catch (Exception ex) {
                isLogined = false;
                Logger.Warn(string.Format("Failed to check login - {0}", ex.Message));
            }
        }

        // The folder tree is WPF; in a method of its own, a runtime without WPF (Mono) fails
        // only this call and not the whole sign-in check.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void InitFolderTree()
        {
            SCSFolderViewModel.InitFolderTree();
        }

        /// <summary>
        /// Sets the Account tab to one of three states. With no stored account it offers Login and
        /// hides Switch. With a stored account but no session it shows the account with a
        /// not-logged-in message, offers Re-login and shows Switch. When signed in it shows the
        /// server link, the account name and the usage box.
        /// </summary>
        private void checkLogin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!isLogined) {
                if (string.IsNullOrEmpty(Settings.Default.SCSC_ACCOUNT)) {
                    SCSUtilities.SetControlPropertyThreadSafe(labelAuth, "Text", MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTLOGIN"].ToString());
                    SCSUtilities.SetControlPropertyThreadSafe(buttonLogin, "Text", MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_LOGIN"].ToString());
                    SCSUtilities.SetControlPropertyThreadSafe(buttonSwitch, "Visible", false);
                }
                else {
                    SCSUtilities.SetControlPropertyThreadSafe(labelAuth, "Text", Settings.Default.SCSC_ACCOUNT + " " + MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTLOGIN"].ToString());
                    SCSUtilities.SetControlPropertyThreadSafe(buttonLogin, "Text", MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_RELOGIN"].ToString());
                    SCSUtilities.SetControlPropertyThreadSafe(buttonSwitch, "Visible", true);
                }
                SCSUtilities.SetControlPropertyThreadSafe(labelAuth2, "Text", MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTLOGIN_2"].ToString());
                SCSUtilities.SetControlPropertyThreadSafe(groupBoxUsage, "Visible", false);
                SCSUtilities.SetControlPropertyThreadSafe(linkLabelURL, "Visible", false);
            }
            else {
                SCSUtilities.SetControlPropertyThreadSafe(labelAuth, "Text", MsgTable.MsgHash["MSG_SCSC_SETTINGS_SERVURL"].ToString());
                SCSUtilities.SetControlPropertyThreadSafe(labelAuth2, "Text", string.Format(MsgTable.MsgHash["MSG_SCSC_SETTINGS_LOGGEDIN"].ToString(), Settings.Default.SCSC_ACCOUNT));
                SCSUtilities.SetControlPropertyThreadSafe(buttonLogin, "Text", MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_RELOGIN"].ToString());
                SCSUtilities.SetControlPropertyThreadSafe(buttonSwitch, "Visible", true);
                SCSUtilities.SetControlPropertyThreadSafe(linkLabelURL, "Text", Settings.Default.SCSC_SERVURL);
                SCSUtilities.SetControlPropertyThreadSafe(linkLabelURL, "Visible", true);
                // Called only in the signed-in branch. In the other branches the usage box is
                // hidden directly.
                UpdateUsageOnAuthPage();
            }
        }

        /// <summary>
        /// Public, and also called after the recycle bin is emptied. The whole usage box is hidden
        /// while signed out or when the total string is empty. The sync and recycle-bin breakdown
        /// panel appears only when the sync string is non-empty. The used and total labels and the
        /// bar are filled whenever the box is shown.
        /// </summary>
        public void UpdateUsageOnAuthPage()
        {
            if (!isLogined || string.IsNullOrEmpty(SCSApplicationMenu.sUsageInfo.usageTotalString)) {
                SCSUtilities.SetControlPropertyThreadSafe(groupBoxUsage, "Visible", false);
            }
            else {
                SCSUtilities.SetControlPropertyThreadSafe(groupBoxUsage, "Visible", true);
                if (string.IsNullOrEmpty(SCSApplicationMenu.sUsageInfo.usageSyncString)) {
                    SCSUtilities.SetControlPropertyThreadSafe(panelUsageInfo, "Visible", false);
                }
                else {
                    SCSUtilities.SetControlPropertyThreadSafe(panelUsageInfo, "Visible", true);
                    SCSUtilities.SetControlPropertyThreadSafe(labelSync, "Text", SCSApplicationMenu.sUsageInfo.usageSyncString);
                    SCSUtilities.SetControlPropertyThreadSafe(labelRecBin, "Text", SCSApplicationMenu.sUsageInfo.usageRecBinString);
                }
                // used, total and the bar lie outside the panel
                SCSUtilities.SetControlPropertyThreadSafe(labelUsage, "Text", SCSApplicationMenu.sUsageInfo.usageUsedString);
                SCSUtilities.SetControlPropertyThreadSafe(labelTotal, "Text", SCSApplicationMenu.sUsageInfo.usageTotalString);
                // usagePercent is treated as a fraction and scaled for the bar, so 0.25 gives a
                // Value of 25. recbinPercent is passed through without scaling.
                SCSUtilities.SetControlPropertyThreadSafe(progressBarUsage, "Value", (float)SCSApplicationMenu.sUsageInfo.usagePercent * 100f);
                SCSUtilities.SetControlPropertyThreadSafe(progressBarUsage, "RecBinPercent", (float)SCSApplicationMenu.sUsageInfo.recbinPercent);
            }
        }

        /// <summary>
        /// Throws away unsaved edits by reloading every control from stored settings, then starts a
        /// fresh sign-in check.
        /// </summary>
        public void ResetSettings()
        {
            SetSettings();
            UpdateAuthStatus();
        }

        #region SET SETTINGS
        /// <summary>
        /// Setting Checked, Text and SelectedIndex here raises the change events wired to
        /// formChanged, which enable the Apply buttons. For that reason SetApplyFalse must stay the
        /// last step. The usage box and auth labels are not touched here.
        /// </summary>
        private void SetSettings()
        {
            textBoxFolderPath.Text = SCSSettingControl.GetSyncFolderPath();
            textBoxSharedPath.Text = SCSSettingControl.GetSharedPath();

            // Proxy 
            SCSSettingControl.SetProxySettings(comboBoxProxySetup, comboBoxProxyType, textBoxProxyAddress, textBoxProxyPort, textBoxProxyUsername, textBoxProxyPassword);

            // Executable
            checkBoxStartup.Checked = Settings.Default.SCSC_RUN_STARTUP;
            checkBoxShowNotify.Checked = Settings.Default.SCSC_SHOW_NOTIFY;
            checkBoxAutoUpdate.Checked = Settings.Default.SCSC_AUTO_CHECK_UPDATE;
            checkBoxTrustSSL.Checked = Settings.Default.SCSC_SSL_ALL_TRUST;

            // Attributes
            string[] items = {
                                 MsgTable.MsgHash["MSG_SCSC_SETTINGS_LANG_ZHTW"].ToString(),
                                 MsgTable.MsgHash["MSG_SCSC_SETTINGS_LANG_ZHCN"].ToString(),
                                 MsgTable.MsgHash["MSG_SCSC_SETTINGS_LANG_EN"].ToString(),
                                 MsgTable.MsgHash["MSG_SCSC_SETTINGS_LANG_JP"].ToString()
                             };
            // Clear drops the designer's five placeholder items, so the four entries above are
            // what the indices refer to. Their order must agree with MsgTable.GetLangValueToOrder
            // here and GetLangOrderToType in SaveSettings.
            comboBoxLang.Items.Clear();
            comboBoxLang.Items.AddRange(items);
            comboBoxLang.SelectedIndex = MsgTable.GetLangValueToOrder(Settings.Default.SCSC_LANG_TYPE);

            // Network
            checkBoxDownloadLimit.Checked = Settings.Default.SCSC_BANDW_DOWN;
            checkBoxUploadLimit.Checked = Settings.Default.SCSC_BANDW_UP;
            checkBoxProxyAuth.Checked = Settings.Default.SCSC_PROXY_AUTH;

            // The stored limits are shown even when limiting is turned off, so turning it back on
            // brings back the last value.
            textBoxDownloadLimit.Text = Settings.Default.SCSC_BANDW_DOWN_LIMIT.ToString();
            textBoxUploadLimit.Text = Settings.Default.SCSC_BANDW_UP_LIMIT.ToString();

            // Auth Tab
            buttonSwitch.Visible = !string.IsNullOrEmpty(Settings.Default.SCSC_ACCOUNT);

            // Checking one radio button clears the others in the group, and each change runs
            // radioButton_CheckedChanged, which also sets whether the custom-sync button is
            // enabled.
            switch ((SyncMode)Settings.Default.SCSC_SYNC_MODE) {
                case SyncMode.ONLY:
                    radioButtonOnly.Checked = true;
                    break;
                case SyncMode.ALL:
                    radioButtonAll.Checked = true;
                    break;
                case SyncMode.CUSTOM:
                    radioButtonCustom.Checked = true;
                    break;
                default:
                    radioButtonOnly.Checked = true;
                    break;
            }

            SetApplyFalse();
        }

        /// <summary>
        /// All four Apply buttons share one dirty state, because any Apply saves every tab.
        /// </summary>
        private void SetApplyFalse()
        {
            buttonGeneralApply.Enabled = false;
            buttonLocalApply.Enabled = false;
            buttonNetworkApply.Enabled = false;
            buttonServerApply.Enabled = false;
        }
        #endregion

        #region REFRESH MESSAGES
        /// <summary>
        /// Looks up every caption from MsgTable.MsgHash for the current language. If any step
        /// throws, the remaining captions are skipped, and the error is shown in a message box and
        /// logged. Captions set before the failure stay. It ends by starting a sign-in check, so
        /// the auth texts set here are provisional.
        /// </summary>
        public void SetMessages()
        {
            try {
                tabPageGeneral.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_TAB_GENERAL"].ToString();
                tabPageAccount.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_TAB_ACCOUNT"].ToString();
                tabPageNetwork.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_TAB_NETWORK"].ToString();
                tabPageSync.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_TAB_SYNC"].ToString();

                checkBoxStartup.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_STARTUP"].ToString();
                checkBoxShowNotify.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTIFY"].ToString();
                checkBoxAutoUpdate.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_AUTOUPDATE"].ToString();
                checkBoxTrustSSL.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_TRUST_SSL"].ToString();

                this.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_TITLE"].ToString();
                groupBoxFolder.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_GRP_FOLDER"].ToString();
                groupBoxSyncMode.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_GRP_SYNC_MODE"].ToString();
                radioButtonOnly.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_RADIOBTN_ONLY"].ToString();
                radioButtonAll.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_RADIOBTN_ALL"].ToString();
                radioButtonCustom.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_RADIOBTN_CUSTOM"].ToString();
                buttonCustomSync.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_CUSTOMSYNC"].ToString();

                buttonGeneralOK.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SAVE"].ToString();
                buttonGeneralCancel.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_CANCEL"].ToString();
                buttonGeneralApply.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_APPLY"].ToString();
                buttonLocalOK.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SAVE"].ToString();
                buttonLocalCancel.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_CANCEL"].ToString();
                buttonLocalApply.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_APPLY"].ToString();
                buttonNetworkOK.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SAVE"].ToString();
                buttonNetworkCancel.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_CANCEL"].ToString();
                buttonNetworkApply.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_APPLY"].ToString();
                buttonServerOK.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SAVE"].ToString();
                buttonServerCancel.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_CANCEL"].ToString();
                buttonServerApply.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_APPLY"].ToString();

                groupBoxAuth.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_LABEL_LOGIN"].ToString();
                groupBoxOptions.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_GRP_OPTIONS"].ToString();
                groupBoxLang.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_GRP_LANG"].ToString();
                groupBoxBandwidth.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BANDLIMIT"].ToString();
                checkBoxDownloadLimit.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_DOWNLOAD_LIMIT"].ToString();
                checkBoxUploadLimit.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_UPLOAD_LIMIT"].ToString();
                labelDownloadUnit.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_DOWNLOAD_UNIT"].ToString();
                labelUploadUnit.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_UPLOAD_UNIT"].ToString();

                groupBoxProxy.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_PROXY"].ToString();
                checkBoxProxyAuth.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_PROXY_AUTH"].ToString();

                // A provisional text that the sign-in check replaces: a stored account is shown
                // with the not-logged-in message until the worker reports otherwise.
                labelAuth.Text = string.IsNullOrEmpty(Settings.Default.SCSC_ACCOUNT) ? MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTLOGIN"].ToString() : Settings.Default.SCSC_ACCOUNT + " " + MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTLOGIN"].ToString();
                labelAuth2.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_NOTLOGIN_2"].ToString();

                labelSyncFolder.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_LABEL_SYNCPATH"].ToString();
                labelSharedFolder.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_LABEL_SHAREDPATH"].ToString();
                buttonSetupPath.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SETUPPATH"].ToString();

                linkLabelURL.Text = Settings.Default.SCSC_SERVURL;
                buttonLogin.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_LOGIN"].ToString();
                buttonSwitch.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SWITCH"].ToString();

                groupBoxUsage.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_GRP_USAGE"].ToString();
                linkLabelCleanRecBin.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_CLEAN_RECBIN"].ToString();

                // Runs after the captions and replaces the designer fonts on every control with
                // the system message-box font.
                this.Font = SystemFonts.MessageBoxFont;
                SCSUtilities.SetAllControlsFont(this);

                UpdateAuthStatus();
            } catch (Exception ex) {
                MessageBox.Show(string.Format("Settings Message Error - {0}", ex.Message));
                Logger.Error(string.Format("Settings Message Error - {0}", ex.Message));
            }                       
        }
        #endregion

        #region SAVE SETTINGS
        /// <summary>
        /// Saves in stages and calls Settings.Default.Save several times. The General options, SSL
        /// trust, language, Startup shortcut and UI captions are applied before any validation. An
        /// invalid sync path or invalid proxy settings switch to the matching tab and throw
        /// MissingFieldException. Steps already done stay saved. The OK and Apply handlers catch
        /// the exception.
        /// </summary>
        private void SaveSettings()
        {
            // Executable
            Settings.Default.SCSC_RUN_STARTUP = checkBoxStartup.Checked;
            Settings.Default.SCSC_SHOW_NOTIFY = checkBoxShowNotify.Checked;
            Settings.Default.SCSC_AUTO_CHECK_UPDATE = checkBoxAutoUpdate.Checked;
            Settings.Default.SCSC_SSL_ALL_TRUST = checkBoxTrustSSL.Checked;

            // ServicePointManager.ServerCertificateValidationCallback applies to the whole
            // process, so this affects every later HTTPS request. Setting it to null restores the
            // default certificate validation. SCSStatus.isTrustedSSL is kept in step with the
            // callback.
            if (checkBoxTrustSSL.Checked) {
                SCSStatus.isTrustedSSL = true;
                ServicePointManager.ServerCertificateValidationCallback = SCSUtilities._cbTrustServer;
            } else {
                SCSStatus.isTrustedSSL = false;
                ServicePointManager.ServerCertificateValidationCallback = null; // back original validation
            }

            // Maps the combo box position back to a stored language type, using the same order
            // SetSettings used to select it.
            Settings.Default.SCSC_LANG_TYPE = MsgTable.GetLangOrderToType(comboBoxLang.SelectedIndex);
            Settings.Default.Save();

            // Runs after the save, so the Startup folder matches the new checkbox state.
            // RefreshUIMessages then loads the messages for the newly chosen language.
            ResetStartupShortcut();
            RefreshUIMessages();

            // Config Code - Local
            if (!SCSSettingControl.UpdateSyncFolderPath(textBoxFolderPath, textBoxSharedPath, buttonSetupPath, false)) {
                SetTabIndex(TabPageIndex.SYNC);
                throw new MissingFieldException("INVALID SYNC FOLDER PATH");
            }

            // The previous mode is kept so that only a real change sets the rescan flag. If no
            // radio button is checked, the stored mode stays as it was.
            int syncMode = Settings.Default.SCSC_SYNC_MODE;
            if (radioButtonOnly.Checked) {
                Settings.Default.SCSC_SYNC_MODE = (int)SyncMode.ONLY;
            }
            else if (radioButtonAll.Checked) {
                Settings.Default.SCSC_SYNC_MODE = (int)SyncMode.ALL;
            }
            else if (radioButtonCustom.Checked) {
                Settings.Default.SCSC_SYNC_MODE = (int)SyncMode.CUSTOM;
            }
            if (syncMode != Settings.Default.SCSC_SYNC_MODE) {
                Settings.Default.Save();
                Logger.Debug("Rescan - Sync Mode Settings Saved");
                SCSStatus.isNeedRescan = true; // turn on rescan flag
            }


            // Config Code - Network
            int downloadLimit = DEF_DOWNLOAD_LIMIT;
            // TryParse fails on empty text, non-digits and values above Int32.MaxValue. So "2048"
            // is kept, while "", "0" and "99999999999" all fall back to 1024. The box is then
            // rewritten to show the value that is stored.
            if (!Int32.TryParse(textBoxDownloadLimit.Text, out downloadLimit) || downloadLimit <= 0) {
                downloadLimit = DEF_DOWNLOAD_LIMIT;
            }
            textBoxDownloadLimit.Text = downloadLimit.ToString();

            Settings.Default.SCSC_BANDW_DOWN_LIMIT = downloadLimit;
            Settings.Default.Save();

            int uploadLimit = DEF_UPLOAD_LIMIT;
            if (!Int32.TryParse(textBoxUploadLimit.Text, out uploadLimit) || uploadLimit <= 0) {
                uploadLimit = DEF_UPLOAD_LIMIT;
            }
            textBoxUploadLimit.Text = uploadLimit.ToString();

            Settings.Default.SCSC_BANDW_UP_LIMIT = uploadLimit;
            Settings.Default.Save();

            // Checked only after both limit values are saved. If the proxy settings fail, the
            // limits stay saved, but the two enable flags below do not.
            if (!SCSSettingControl.SaveProxySettings(comboBoxProxySetup, comboBoxProxyType, checkBoxProxyAuth, textBoxProxyAddress, textBoxProxyPort, textBoxProxyUsername, textBoxProxyPassword)) {
                SetTabIndex(TabPageIndex.NETWORK);
                throw new MissingFieldException("INVALID PROXY SETTINGS");
            }

            Settings.Default.SCSC_BANDW_DOWN = checkBoxDownloadLimit.Checked;
            Settings.Default.SCSC_BANDW_UP = checkBoxUploadLimit.Checked;
            Settings.Default.Save();

            // 更新頻寬設定
            ThrottledStream.SetMaxBPS();

            // After the new bandwidth limits have been applied, this offers to start syncing. It
            // asks only while sync is paused, the user is signed in and no folder copy is running.
            // Yes calls SCSApplicationContext.InitSync.
            if (SCSStatus.IsPaused() && isLogined) {
                if (!SCSSettingControl.sCopyFolder.IsBusyCopyFolder()) {
                    if (MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_START_SYNC_YESNO"].ToString(), MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                        DialogResult.Yes) {
                        SCSApplicationContext.InitSync();
                    }
                }
            }
        }
        #endregion

        #region CLICK EVENTS
        /// <summary>
        /// The window hides only when SaveSettings finishes. A MissingFieldException is only
        /// logged, because SaveSettings has already switched to the tab that needs fixing. Any
        /// other error is shown with its message after the localized save-error text.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try {
                SaveSettings();
                Visible = false;
            }
            catch (MissingFieldException ex) {
                Logger.Debug(string.Format("Save Settings Missing Field Error - {0}", ex.Message));
            }
            catch (Exception ex) {
                Logger.Debug(string.Format("Save Settings Error - {0}", ex.Message));
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_SAVE"].ToString() + ex.Message);
            }
        }

        /// <summary>
        /// Only hides the window. Edited values stay in the controls, and the Apply buttons stay
        /// enabled, until SetSettings or ResetSettings reloads them.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Visible = false;
        }

        /// <summary>
        /// After a successful save, SetSettings reloads the controls from stored values, for
        /// example showing a limit of 1024 after invalid text, and disables Apply again.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            try {
                SaveSettings();
                SetSettings();
            }
            catch (MissingFieldException ex) {
                Logger.Debug(string.Format("Apply Settings Missing Field Error - {0}", ex.Message));
            }
            catch (Exception ex) {
                Logger.Debug(string.Format("Apply Settings Error - {0}", ex.Message));
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_SAVE"].ToString() + ex.Message);
            }
        }
        #endregion

        #region CLOSE FUNCTION
        /// <summary>
        /// Loads the message table for the language that SetUILang picks, then re-captions this
        /// form, rebuilds the tray menu and refreshes the status and pipe-server strings. Because
        /// SetMessages also calls UpdateAuthStatus, saving starts a new sign-in check. The About
        /// window is hidden.
        /// </summary>
        private void RefreshUIMessages()
        {
            MsgTable.Load(SCSUtilities.SetUILang());
            SetMessages();
            SCSApplicationContext.sSCSMenu.InitContextMenu();
            SCSStatus.RefreshStatus();
            SCSPipeServer.RefreshMsgString();
            SCSApplicationContext.sSCSFormAbout.Visible = false;
        }
        /// <summary>
        /// Hides the window and cancels the close, so the same instance can be shown again. Only a
        /// close caused by Windows shutdown goes through, so the session end is not blocked.
        /// </summary>
        private void SCSSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            Hide();
            if (e.CloseReason != CloseReason.WindowsShutDown) {
                e.Cancel = true; 
            }
        }
        #endregion

        /// <summary>
        /// Wired in InitializeComponent to the change events of most editable controls. Any edit
        /// enables all four Apply buttons, because each Apply saves every tab.
        /// </summary>
        private void formChanged(object sender, EventArgs e)
        {
            buttonGeneralApply.Enabled = true;
            buttonNetworkApply.Enabled = true;
            buttonLocalApply.Enabled = true;
            buttonServerApply.Enabled = true;
        }

        /// <summary>
        /// Entering the Account tab starts a fresh sign-in check each time, unless one is already
        /// running.
        /// </summary>
        private void tabPageAuth_Enter(object sender, EventArgs e)
        {
            UpdateAuthStatus();
        }

        /// <summary>
        /// Skips the call when a check is running, since calling RunWorkerAsync on a busy
        /// BackgroundWorker throws InvalidOperationException. The "logging in" placeholder is shown
        /// only when not already signed in, so the signed-in view stays in place while it is
        /// checked again.
        /// </summary>
        public void UpdateAuthStatus()
        {
            if (!checkLoginWorker.IsBusy) {
                if (!isLogined) {
                    labelAuth.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_LOGGINGIN"].ToString();
                    labelAuth2.Text = "";
                    buttonLogin.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_RELOGIN"].ToString();
                }
                checkLoginWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Can be called from any thread. Invoke blocks until the UI thread runs the same method,
        /// which then takes the direct branch and selects the page.
        /// </summary>
        public void SetTabIndex(TabPageIndex index)
        {
            if (this.tabControl.InvokeRequired) {
                SetTabIndexCallback d = new SetTabIndexCallback(SetTabIndex);
                this.Invoke(d, new object[] { index });
            }
            else {
                this.tabControl.SelectedIndex = (int)index;
            }
        }

        #region NETWORK TAB
        /// <summary>
        /// Enables the download limit box only while limiting is checked. If the box is empty when
        /// it is enabled, it is refilled with the stored limit. Unchecking keeps the text.
        /// </summary>
        private void checkBoxDownloadLimit_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox) {
                CheckBox c = sender as CheckBox;
                if (c.Checked) {
                    if (string.IsNullOrEmpty(textBoxDownloadLimit.Text)) textBoxDownloadLimit.Text = Settings.Default.SCSC_BANDW_DOWN_LIMIT.ToString();
                    textBoxDownloadLimit.Enabled = true;                    
                } else {
                    textBoxDownloadLimit.Enabled = false;
                }
            }
            formChanged(sender, e);
        }
        /// <summary>
        /// Works like the download handler, for the upload limit box and the stored upload limit.
        /// </summary>
        private void checkBoxUploadLimit_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox) {
                CheckBox c = sender as CheckBox;

                if (c.Checked) {
                    if (string.IsNullOrEmpty(textBoxUploadLimit.Text)) textBoxUploadLimit.Text = Settings.Default.SCSC_BANDW_UP_LIMIT.ToString();
                    textBoxUploadLimit.Enabled = true;
                } else {
                    textBoxUploadLimit.Enabled = false;
                }
            }
            formChanged(sender, e);
        }
        /// <summary>
        /// SCSSettingControl decides which proxy fields are enabled for the chosen setup mode.
        /// </summary>
        private void comboBoxProxySetup_SelectedIndexChanged(object sender, EventArgs e)
        {
            SCSSettingControl.SetComboBoxProxySetupIndexChanged(sender, comboBoxProxyType, textBoxProxyAddress, textBoxProxyPort, checkBoxProxyAuth, textBoxProxyUsername, textBoxProxyPassword);
            formChanged(sender, e);
        }

        /// <summary>
        /// InitializeComponent also attaches this handler to the checkbox's EnabledChanged event.
        /// So the username and password boxes follow along when the proxy setup enables or disables
        /// the checkbox, not only when it is checked.
        /// </summary>
        private void checkBoxProxyAuth_CheckedChanged(object sender, EventArgs e)
        {
            SCSSettingControl.SetCheckBoxProxyAuthCheckedChanged(sender, comboBoxProxySetup, textBoxProxyUsername, textBoxProxyPassword);
            formChanged(sender, e);
        }
        #endregion

        private void buttonSlctFolder_Click(object sender, EventArgs e)
        {
            // A non-empty selection is normalized through GetFolderPath before it is written to
            // the path box. After that the dialog's starting path is set from the box.
            string selectedPath = SCSSettingControl.SelectFolder(textBoxFolderPath, folderBrowserDialogSync);
            if (!string.IsNullOrEmpty(selectedPath)) {
                selectedPath = textBoxFolderPath.Text = SCSSettingControl.GetFolderPath(selectedPath);
            }

            try {
                SCSSettingControl.SetDialogPathFromTextBox(textBoxFolderPath, folderBrowserDialogSync);
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to open folder tree - {0}", ex.Message));
            }
        }

        private void buttonCustomSync_Click(object sender, EventArgs e)
        {
            try {
                // Disabled while the modal folder tree is open, so that a second click cannot open
                // another one.
                buttonCustomSync.Enabled = false;
               
                ShowFolderTree();

                buttonCustomSync.Enabled = true;
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to open Custom Sync folder tree - {0}", ex.Message));
            }
            
        }

        // Like InitFolderTree: where WPF does not load (Mono), only this call fails and the catch
        // above takes it, instead of the click ending the message loop.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowFolderTree()
        {
            SCSFolderTreeWPF scsft = new SCSFolderTreeWPF();
            // ShowDialog blocks until the folder tree window is closed.
            scsft.ShowDialog();
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Runs for the button being unchecked and for the one being checked, so it runs twice
            // per switch. The custom-sync button is usable only in CUSTOM mode.
            buttonCustomSync.Enabled = radioButtonCustom.Checked;
            formChanged(sender, e);
        }

        // Text
        private void textBox_MouseDown(object sender, MouseEventArgs e)
        {
            // InitializeComponent attaches this handler, the MouseUp handler and the Enter handler
            // only to the proxy address, port and username boxes. All three make the same
            // EnterTextBox call.
            SCSSettingControl.EnterTextBox(sender);
        }

        private void textBox_MouseUp(object sender, MouseEventArgs e)
        {
            SCSSettingControl.EnterTextBox(sender);
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Runs before the key reaches the box: the tooltip is hidden and the box is reset by
            // SCSSettingControl.
            SCSSettingControl.HideToolTip(sender);
            SCSSettingControl.ResetTextBox(sender);
        }

        private void textBox_Enter(object sender, EventArgs e)
        {
            SCSSettingControl.EnterTextBox(sender);
        }

        private void textBoxPassword_Enter(object sender, EventArgs e)
        {
            // The password box gets its own Enter handling and has no key or mouse handlers.
            SCSSettingControl.EnterPasswordTextBox(sender);
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            SCSSettingControl.HideToolTip(sender);
            // Shared by all four proxy text boxes, including the password box.
            SCSSettingControl.LeaveTextBox(sender);
        }

        private void CreateStartupShortcut()
        {
            try {
                // Uses the Windows Script Host COM shell to write a .lnk file into the current
                // user's Startup folder. It points at this executable and its folder. Saving under
                // the same name each time replaces an earlier shortcut. Failures are only logged.
                var wsh = new IWshRuntimeLibrary.WshShell();
                string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                IWshRuntimeLibrary.IWshShortcut shortcut = 
                    (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(System.IO.Path.Combine(startupFolderPath, "ObbeTor.lnk"));
                shortcut.TargetPath = Application.ExecutablePath;
                shortcut.WorkingDirectory = Application.StartupPath;
                shortcut.Description = MsgTable.MsgHash["MSG_SCSC_SHOTRCUT_DESC"].ToString();
                shortcut.Save();
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to create startup shortcut - {0}", ex.Message));
            }
        }

        private Shell32.Folder GetShell32NameSpace(object folder)
        {
            try {
                // Creates Shell.Application by ProgID and calls NameSpace by late binding. Any
                // failure is logged with the inner exception's message, since errors raised inside
                // InvokeMember come wrapped in TargetInvocationException. The method then returns
                // null.
                Type shellApplicationType = Type.GetTypeFromProgID("Shell.Application");
                object shellApplication = Activator.CreateInstance(shellApplicationType);
                return (Shell32.Folder)shellApplicationType.InvokeMember("NameSpace", BindingFlags.InvokeMethod, null, shellApplication, new[] { folder });
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to GetShell32NameSpace - {0}, {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                return null;
            }
        }

        private string GetShortcutTargetFile(string shortcutFilename)
        {
            // Splits the shortcut path into folder and file name, because Shell32 looks items up
            // by name within a folder. An empty string means the folder or the item could not be
            // found.
            string pathOnly = System.IO.Path.GetDirectoryName(shortcutFilename);
            string filenameOnly = System.IO.Path.GetFileName(shortcutFilename);

            Shell32.Folder folder = GetShell32NameSpace(pathOnly);
            if (folder == null) {
                return String.Empty;
            }
            Shell32.FolderItem folderItem = folder.ParseName(filenameOnly);
            if (folderItem != null) {
                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;
                return link.Path;
            }

            return String.Empty; // Not found
        }

        private void RemoveStartupShortcut()
        {
            try {
                // Checks every .lnk in the Startup folder and deletes each whose target ends with
                // this executable's path, ignoring case. Shortcuts with any name that point here
                // are removed. Because one try wraps the whole loop, a failure on one file stops
                // the rest.
                string targetPath = Application.ExecutablePath;
                string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(startupFolderPath);
                System.IO.FileInfo[] files = dir.GetFiles("*.lnk");
                foreach (System.IO.FileInfo file in files) {
                    string t = GetShortcutTargetFile(file.FullName);
                    if (!string.IsNullOrEmpty(t) && t.EndsWith(targetPath, StringComparison.InvariantCultureIgnoreCase)) {
                        SCSUtilIO.DeleteFile(file.FullName);
                    }
                }
            } catch (Exception ex) {
                Logger.Error(string.Format("Failed to remove startup shortcut - {0}", ex.Message));
            }
        }

        private void ResetStartupShortcut()
        {
            // Called from the constructor and after every save, so the Startup folder always
            // follows SCSC_RUN_STARTUP.
            if (Settings.Default.SCSC_RUN_STARTUP)
                CreateStartupShortcut();
            else
                RemoveStartupShortcut();
        }

        private void SCSFormSettings_Deactivate(object sender, EventArgs e)
        {
            if (sender is Form) {
                Form f = sender as Form;
                // Goes only through the form's direct children, which InitializeComponent sets to
                // just tabControl. Whether nested tooltips close depends on HideToolTip.
                foreach (var control in f.Controls) {
                    SCSSettingControl.HideToolTip(control);
                }
            }
        }

        private void cleanRecBin_click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try {
                // Runs only after the user confirms. A return code other than OK is thrown and
                // then only logged, with no message to the user. On success the usage figures are
                // fetched again and the Account tab is redrawn.
                if (MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_CLEAN_RECBIN_CONFIRM"].ToString(), MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString(), 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    Int32 retCode = SCSWebAPI.CleanRecycleBin();
                    if (retCode != (int)SCSWebAPI.RetCode.OK) {
                        throw new Exception(string.Format("retCode: {0}", retCode));
                    }
                    SCSApplicationMenu.sUsageInfo.UpdateUsageInfo();
                    UpdateUsageOnAuthPage();
                }
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to clean recycle bin - {0}", ex.Message));
            }
        }

        private void InitLogin()
        {
            // With no arguments the wizard starts at the sync folder page and keeps the stored
            // account.
            InitLogin(SCSFormLogin.WizardPage.SYNC_FOLDER, false);
        }

        private void InitLogin(SCSFormLogin.WizardPage page, Boolean isReset)
        {
            try {
                // Opens the login wizard modally and disposes it when it closes. When isReset is
                // true, the stored account is cleared before the page is chosen. An exception is
                // shown in a message box and skips the Dispose call.
                SCSFormLogin scsfl = new SCSFormLogin();
                if (isReset) scsfl.ResetAccount();
                scsfl.SetWizardPage(page);
                scsfl.ShowDialog();
                scsfl.Dispose();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void buttonSwitch_Click(object sender, EventArgs e)
        {
            // Switch clears the account first, then runs the wizard from the sync folder page.
            InitLogin(SCSFormLogin.WizardPage.SYNC_FOLDER, true);
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            // With no stored account the whole wizard runs from the sync folder page. Otherwise it
            // opens directly at the login page.
            if (string.IsNullOrEmpty(Settings.Default.SCSC_ACCOUNT)) {
                InitLogin();
            }
            else {
                InitLogin(SCSFormLogin.WizardPage.LOGIN, false);
            }
        }

        public void SyncFolderAlert()
        {
            // Public, so other classes can show the localized invalid-sync-folder message.
            MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_FPATH"].ToString());
        }

        public void LoginAlert()
        {
            // The message box is shown on the calling thread. Invoke then runs PerformClick on the
            // UI thread, which goes through buttonLogin_Click and opens the wizard. Invoke blocks
            // until that modal wizard closes.
            MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_AUTH"].ToString());
            this.Invoke(new System.Action(() => {
                buttonLogin.PerformClick();
            }));
        }

        private void linkLabelURL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the stored server URL rather than the label text. The two are the same once
            // the completion handler has set the label.
            SCSUtilities.OpenWebSite(Settings.Default.SCSC_SERVURL);
        }

        private void linkLabelURL_MouseHover(object sender, EventArgs e)
        {
            try {
                if (sender is LinkLabel) {
                    LinkLabel ll = sender as LinkLabel;
                    // The label has a maximum width of 300 and uses an ellipsis, so the tooltip
                    // shows the full address.
                    toolTip.SetToolTip(ll, ll.Text);
                }
            } catch (Exception ex) {
                Logger.Error("FORM SETTING LINK URL HOVER ERROR - " + ex.Message);
            }
        }

        private void buttonSetupPath_Click(object sender, EventArgs e)
        {
            try {
                // Gives the path wizard both path boxes through SCSPathSelector. If it writes new
                // paths into them, their TextChanged events enable Apply through formChanged.
                SCSFormPathSetting scsfps = 
                    new SCSFormPathSetting(new SCSPathSelector(this.textBoxFolderPath, this.textBoxSharedPath));
                scsfps.SetWizardPage(SCSFormPathSetting.WizardPage.ADV_SYNC_SETUP);
                scsfps.ShowDialog();
                scsfps.Dispose();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        #region COMPONENT INITIALIZATION
        /// <summary>
        /// Builds the control tree with layout suspended and resumes layout at the end. It also
        /// wires the change events to formChanged and the buttons to the shared OK, Cancel and
        /// Apply handlers. Most captions here are placeholders that SetMessages replaces, and
        /// SetSettings replaces the comboBoxLang items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SCSFormSettings));
            this.folderBrowserDialogSync = new FolderBrowserDialog();
            this.imageTabIcon = new ImageList(this.components);
            this.tabControl = new SCSTabControl();
            this.tabPageGeneral = new TabPage();
            this.groupBoxLang = new GroupBox();
            this.comboBoxLang = new ComboBox();
            this.buttonGeneralApply = new Button();
            this.buttonGeneralCancel = new Button();
            this.buttonGeneralOK = new Button();
            this.groupBoxOptions = new GroupBox();
            this.checkBoxTrustSSL = new CheckBox();
            this.checkBoxAutoUpdate = new CheckBox();
            this.checkBoxStartup = new CheckBox();
            this.checkBoxShowNotify = new CheckBox();
            this.tabPageAccount = new TabPage();
            this.groupBoxUsage = new GroupBox();
            this.panelUsageInfo = new Panel();
            this.linkLabelCleanRecBin = new LinkLabel();
            this.labelRecBin = new Label();
            this.labelMiddle = new Label();
            this.labelSync = new Label();
            this.labelPrefix = new Label();
            this.splitContainerUsage = new SplitContainer();
            this.labelUsage = new Label();
            this.labelTotal = new Label();
            this.progressBarUsage = new CustomProgressBar();
            this.buttonServerApply = new Button();
            this.buttonServerCancel = new Button();
            this.buttonServerOK = new Button();
            this.groupBoxAuth = new GroupBox();
            this.panelServURL = new Panel();
            this.linkLabelURL = new LinkLabel();
            this.labelAuth = new Label();
            this.buttonSwitch = new Button();
            this.labelAuth2 = new Label();
            this.buttonLogin = new Button();
            this.tabPageNetwork = new TabPage();
            this.groupBoxProxy = new GroupBox();
            this.comboBoxProxySetup = new ComboBox();
            this.comboBoxProxyType = new ComboBox();
            this.textBoxProxyPort = new TextBox();
            this.textBoxProxyPassword = new TextBox();
            this.checkBoxProxyAuth = new CheckBox();
            this.textBoxProxyUsername = new TextBox();
            this.textBoxProxyAddress = new TextBox();
            this.groupBoxBandwidth = new GroupBox();
            this.checkBoxUploadLimit = new CheckBox();
            this.checkBoxDownloadLimit = new CheckBox();
            this.labelUploadUnit = new Label();
            this.labelDownloadUnit = new Label();
            this.textBoxUploadLimit = new TextBox();
            this.textBoxDownloadLimit = new TextBox();
            this.buttonNetworkApply = new Button();
            this.buttonNetworkCancel = new Button();
            this.buttonNetworkOK = new Button();
            this.tabPageSync = new TabPage();
            this.groupBoxSyncMode = new GroupBox();
            this.radioButtonCustom = new RadioButton();
            this.radioButtonAll = new RadioButton();
            this.radioButtonOnly = new RadioButton();
            this.buttonCustomSync = new Button();
            this.buttonLocalApply = new Button();
            this.buttonLocalCancel = new Button();
            this.buttonLocalOK = new Button();
            this.groupBoxFolder = new GroupBox();
            this.buttonSetupPath = new Button();
            this.labelSharedFolder = new Label();
            this.labelSyncFolder = new Label();
            this.textBoxSharedPath = new TextBox();
            this.textBoxFolderPath = new TextBox();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxLang.SuspendLayout();
            this.groupBoxOptions.SuspendLayout();
            this.tabPageAccount.SuspendLayout();
            this.groupBoxUsage.SuspendLayout();
            this.panelUsageInfo.SuspendLayout();
            ((ISupportInitialize)(this.splitContainerUsage)).BeginInit();
            this.splitContainerUsage.Panel1.SuspendLayout();
            this.splitContainerUsage.Panel2.SuspendLayout();
            this.splitContainerUsage.SuspendLayout();
            this.groupBoxAuth.SuspendLayout();
            this.panelServURL.SuspendLayout();
            this.tabPageNetwork.SuspendLayout();
            this.groupBoxProxy.SuspendLayout();
            this.groupBoxBandwidth.SuspendLayout();
            this.tabPageSync.SuspendLayout();
            this.groupBoxSyncMode.SuspendLayout();
            this.groupBoxFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageTabIcon
            // 
            this.imageTabIcon.ImageStream = ((ImageListStreamer)(resources.GetObject("imageTabIcon.ImageStream")));
            this.imageTabIcon.TransparentColor = Color.White;
            this.imageTabIcon.Images.SetKeyName(0, "menu01.png");
            this.imageTabIcon.Images.SetKeyName(1, "menu02.png");
            this.imageTabIcon.Images.SetKeyName(2, "menu03.png");
            this.imageTabIcon.Images.SetKeyName(3, "menu04.png");
            // 
            // tabControl
            // 
            this.tabControl.Alignment = TabAlignment.Left;
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPageAccount);
            this.tabControl.Controls.Add(this.tabPageNetwork);
            this.tabControl.Controls.Add(this.tabPageSync);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
            this.tabControl.Font = new Font("PMingLiU", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.tabControl.HotTrack = true;
            this.tabControl.ImageList = this.imageTabIcon;
            this.tabControl.ItemSize = new Size(50, 175);
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Margin = new Padding(4);
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(619, 372);
            this.tabControl.SizeMode = TabSizeMode.Fixed;
            this.tabControl.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.BackColor = Color.White;
            this.tabPageGeneral.Controls.Add(this.groupBoxLang);
            this.tabPageGeneral.Controls.Add(this.buttonGeneralApply);
            this.tabPageGeneral.Controls.Add(this.buttonGeneralCancel);
            this.tabPageGeneral.Controls.Add(this.buttonGeneralOK);
            this.tabPageGeneral.Controls.Add(this.groupBoxOptions);
            this.tabPageGeneral.Location = new Point(178, 3);
            this.tabPageGeneral.Margin = new Padding(4);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new Padding(4);
            this.tabPageGeneral.Size = new Size(438, 366);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            // 
            // groupBoxLang
            // 
            this.groupBoxLang.AutoSize = true;
            this.groupBoxLang.Controls.Add(this.comboBoxLang);
            this.groupBoxLang.Location = new Point(8, 8);
            this.groupBoxLang.Margin = new Padding(4);
            this.groupBoxLang.Name = "groupBoxLang";
            this.groupBoxLang.Padding = new Padding(4);
            this.groupBoxLang.Size = new Size(422, 72);
            this.groupBoxLang.TabIndex = 0;
            this.groupBoxLang.TabStop = false;
            this.groupBoxLang.Text = "Language";
            // 
            // comboBoxLang
            // 
            this.comboBoxLang.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxLang.FormattingEnabled = true;
            this.comboBoxLang.Items.AddRange(new object[] {
            "System Default",
            "English",
            "Japanese",
            "Traditional Chinese",
            "Simplified Chinese"});
            this.comboBoxLang.Location = new Point(33, 29);
            this.comboBoxLang.Margin = new Padding(4);
            this.comboBoxLang.Name = "comboBoxLang";
            this.comboBoxLang.Size = new Size(288, 20);
            this.comboBoxLang.TabIndex = 1;
            this.comboBoxLang.SelectedIndexChanged += new EventHandler(this.formChanged);
            // 
            // buttonGeneralApply
            // 
            this.buttonGeneralApply.Enabled = false;
            this.buttonGeneralApply.Location = new Point(343, 329);
            this.buttonGeneralApply.Margin = new Padding(4);
            this.buttonGeneralApply.Name = "buttonGeneralApply";
            this.buttonGeneralApply.Size = new Size(85, 27);
            this.buttonGeneralApply.TabIndex = 103;
            this.buttonGeneralApply.Text = "Apply";
            this.buttonGeneralApply.UseVisualStyleBackColor = true;
            this.buttonGeneralApply.Click += new EventHandler(this.buttonApply_Click);
            // 
            // buttonGeneralCancel
            // 
            this.buttonGeneralCancel.Location = new Point(250, 329);
            this.buttonGeneralCancel.Margin = new Padding(4);
            this.buttonGeneralCancel.Name = "buttonGeneralCancel";
            this.buttonGeneralCancel.Size = new Size(85, 27);
            this.buttonGeneralCancel.TabIndex = 102;
            this.buttonGeneralCancel.Text = "Cancel";
            this.buttonGeneralCancel.UseVisualStyleBackColor = true;
            this.buttonGeneralCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonGeneralOK
            // 
            this.buttonGeneralOK.BackColor = Color.Transparent;
            this.buttonGeneralOK.Location = new Point(157, 329);
            this.buttonGeneralOK.Margin = new Padding(4);
            this.buttonGeneralOK.Name = "buttonGeneralOK";
            this.buttonGeneralOK.Size = new Size(85, 27);
            this.buttonGeneralOK.TabIndex = 101;
            this.buttonGeneralOK.Text = "OK";
            this.buttonGeneralOK.UseVisualStyleBackColor = false;
            this.buttonGeneralOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // groupBoxOptions
            // 
            this.groupBoxOptions.AutoSize = true;
            this.groupBoxOptions.BackColor = Color.Transparent;
            this.groupBoxOptions.Controls.Add(this.checkBoxTrustSSL);
            this.groupBoxOptions.Controls.Add(this.checkBoxAutoUpdate);
            this.groupBoxOptions.Controls.Add(this.checkBoxStartup);
            this.groupBoxOptions.Controls.Add(this.checkBoxShowNotify);
            this.groupBoxOptions.Location = new Point(8, 88);
            this.groupBoxOptions.Margin = new Padding(4);
            this.groupBoxOptions.Name = "groupBoxOptions";
            this.groupBoxOptions.Padding = new Padding(4);
            this.groupBoxOptions.Size = new Size(422, 138);
            this.groupBoxOptions.TabIndex = 1;
            this.groupBoxOptions.TabStop = false;
            this.groupBoxOptions.Text = "Options";
            // 
            // checkBoxTrustSSL
            // 
            this.checkBoxTrustSSL.Anchor = AnchorStyles.None;
            this.checkBoxTrustSSL.AutoSize = true;
            this.checkBoxTrustSSL.Location = new Point(8, 98);
            this.checkBoxTrustSSL.Margin = new Padding(4);
            this.checkBoxTrustSSL.Name = "checkBoxTrustSSL";
            this.checkBoxTrustSSL.Padding = new Padding(23, 0, 0, 0);
            this.checkBoxTrustSSL.Size = new Size(168, 16);
            this.checkBoxTrustSSL.TabIndex = 5;
            this.checkBoxTrustSSL.Text = "Trust all SSL Connections";
            this.checkBoxTrustSSL.UseVisualStyleBackColor = true;
            this.checkBoxTrustSSL.CheckedChanged += new EventHandler(this.formChanged);
            // 
            // checkBoxAutoUpdate
            // 
            this.checkBoxAutoUpdate.Anchor = AnchorStyles.None;
            this.checkBoxAutoUpdate.AutoSize = true;
            this.checkBoxAutoUpdate.Checked = true;
            this.checkBoxAutoUpdate.CheckState = CheckState.Checked;
            this.checkBoxAutoUpdate.Location = new Point(8, 74);
            this.checkBoxAutoUpdate.Margin = new Padding(4);
            this.checkBoxAutoUpdate.Name = "checkBoxAutoUpdate";
            this.checkBoxAutoUpdate.Padding = new Padding(23, 0, 0, 0);
            this.checkBoxAutoUpdate.Size = new Size(197, 16);
            this.checkBoxAutoUpdate.TabIndex = 4;
            this.checkBoxAutoUpdate.Text = "Automatically check for updates";
            this.checkBoxAutoUpdate.UseVisualStyleBackColor = true;
            this.checkBoxAutoUpdate.CheckedChanged += new EventHandler(this.formChanged);
            // 
            // checkBoxStartup
            // 
            this.checkBoxStartup.Anchor = AnchorStyles.None;
            this.checkBoxStartup.AutoSize = true;
            this.checkBoxStartup.Checked = true;
            this.checkBoxStartup.CheckState = CheckState.Checked;
            this.checkBoxStartup.Location = new Point(8, 26);
            this.checkBoxStartup.Margin = new Padding(4);
            this.checkBoxStartup.Name = "checkBoxStartup";
            this.checkBoxStartup.Padding = new Padding(23, 0, 0, 0);
            this.checkBoxStartup.Size = new Size(165, 16);
            this.checkBoxStartup.TabIndex = 2;
            this.checkBoxStartup.Text = "Run on Windows Startup";
            this.checkBoxStartup.UseVisualStyleBackColor = true;
            this.checkBoxStartup.CheckedChanged += new EventHandler(this.formChanged);
            // 
            // checkBoxShowNotify
            // 
            this.checkBoxShowNotify.Anchor = AnchorStyles.None;
            this.checkBoxShowNotify.AutoSize = true;
            this.checkBoxShowNotify.Checked = true;
            this.checkBoxShowNotify.CheckState = CheckState.Checked;
            this.checkBoxShowNotify.Location = new Point(8, 50);
            this.checkBoxShowNotify.Margin = new Padding(4);
            this.checkBoxShowNotify.Name = "checkBoxShowNotify";
            this.checkBoxShowNotify.Padding = new Padding(23, 0, 0, 0);
            this.checkBoxShowNotify.Size = new Size(133, 16);
            this.checkBoxShowNotify.TabIndex = 3;
            this.checkBoxShowNotify.Text = "Show notifications";
            this.checkBoxShowNotify.UseVisualStyleBackColor = true;
            this.checkBoxShowNotify.CheckedChanged += new EventHandler(this.formChanged);
            // 
            // tabPageAccount
            // 
            this.tabPageAccount.BackColor = Color.White;
            this.tabPageAccount.Controls.Add(this.groupBoxUsage);
            this.tabPageAccount.Controls.Add(this.buttonServerApply);
            this.tabPageAccount.Controls.Add(this.buttonServerCancel);
            this.tabPageAccount.Controls.Add(this.buttonServerOK);
            this.tabPageAccount.Controls.Add(this.groupBoxAuth);
            this.tabPageAccount.Location = new Point(178, 3);
            this.tabPageAccount.Margin = new Padding(4);
            this.tabPageAccount.Name = "tabPageAccount";
            this.tabPageAccount.Padding = new Padding(4);
            this.tabPageAccount.Size = new Size(438, 366);
            this.tabPageAccount.TabIndex = 1;
            this.tabPageAccount.Text = "Account";
            this.tabPageAccount.Enter += new EventHandler(this.tabPageAuth_Enter);
            // 
            // groupBoxUsage
            // 
            this.groupBoxUsage.AutoSize = true;
            this.groupBoxUsage.Controls.Add(this.panelUsageInfo);
            this.groupBoxUsage.Controls.Add(this.splitContainerUsage);
            this.groupBoxUsage.Controls.Add(this.progressBarUsage);
            this.groupBoxUsage.Location = new Point(8, 150);
            this.groupBoxUsage.Name = "groupBoxUsage";
            this.groupBoxUsage.Size = new Size(422, 114);
            this.groupBoxUsage.TabIndex = 104;
            this.groupBoxUsage.TabStop = false;
            this.groupBoxUsage.Text = "Usage";
            this.groupBoxUsage.Visible = false;
            // 
            // panelUsageInfo
            // 
            this.panelUsageInfo.Controls.Add(this.linkLabelCleanRecBin);
            this.panelUsageInfo.Controls.Add(this.labelRecBin);
            this.panelUsageInfo.Controls.Add(this.labelMiddle);
            this.panelUsageInfo.Controls.Add(this.labelSync);
            this.panelUsageInfo.Controls.Add(this.labelPrefix);
            this.panelUsageInfo.Location = new Point(24, 45);
            this.panelUsageInfo.Name = "panelUsageInfo";
            this.panelUsageInfo.Size = new Size(377, 18);
            this.panelUsageInfo.TabIndex = 101;
            // 
            // linkLabelCleanRecBin
            // 
            this.linkLabelCleanRecBin.AutoSize = true;
            this.linkLabelCleanRecBin.Dock = DockStyle.Right;
            this.linkLabelCleanRecBin.Location = new Point(285, 0);
            this.linkLabelCleanRecBin.Name = "linkLabelCleanRecBin";
            this.linkLabelCleanRecBin.Size = new Size(92, 12);
            this.linkLabelCleanRecBin.TabIndex = 13;
            this.linkLabelCleanRecBin.TabStop = true;
            this.linkLabelCleanRecBin.Text = "Clean Recycle Bin";
            this.linkLabelCleanRecBin.VisitedLinkColor = Color.Blue;
            this.linkLabelCleanRecBin.LinkClicked += new LinkLabelLinkClickedEventHandler(this.cleanRecBin_click);
            // 
            // labelRecBin
            // 
            this.labelRecBin.AutoSize = true;
            this.labelRecBin.BackColor = Color.White;
            this.labelRecBin.Dock = DockStyle.Left;
            this.labelRecBin.ForeColor = Color.Gray;
            this.labelRecBin.Location = new Point(56, 0);
            this.labelRecBin.Name = "labelRecBin";
            this.labelRecBin.Padding = new Padding(2);
            this.labelRecBin.Size = new Size(66, 16);
            this.labelRecBin.TabIndex = 11;
            this.labelRecBin.Text = "Recycle Bin";
            this.labelRecBin.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelMiddle
            // 
            this.labelMiddle.AutoSize = true;
            this.labelMiddle.BackColor = Color.White;
            this.labelMiddle.Dock = DockStyle.Left;
            this.labelMiddle.ForeColor = SystemColors.ControlText;
            this.labelMiddle.Location = new Point(45, 0);
            this.labelMiddle.Name = "labelMiddle";
            this.labelMiddle.Padding = new Padding(0, 2, 0, 2);
            this.labelMiddle.Size = new Size(11, 16);
            this.labelMiddle.TabIndex = 10;
            this.labelMiddle.Text = "+";
            this.labelMiddle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelSync
            // 
            this.labelSync.AutoSize = true;
            this.labelSync.BackColor = Color.White;
            this.labelSync.Dock = DockStyle.Left;
            this.labelSync.ForeColor = Color.FromArgb(0, 137, 169);
            this.labelSync.Location = new Point(13, 0);
            this.labelSync.Name = "labelSync";
            this.labelSync.Padding = new Padding(2);
            this.labelSync.Size = new Size(32, 16);
            this.labelSync.TabIndex = 8;
            this.labelSync.Text = "Sync";
            this.labelSync.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelPrefix
            // 
            this.labelPrefix.AutoSize = true;
            this.labelPrefix.BackColor = Color.White;
            this.labelPrefix.Dock = DockStyle.Left;
            this.labelPrefix.ForeColor = SystemColors.ControlText;
            this.labelPrefix.Location = new Point(0, 0);
            this.labelPrefix.Name = "labelPrefix";
            this.labelPrefix.Padding = new Padding(2, 2, 0, 2);
            this.labelPrefix.Size = new Size(13, 16);
            this.labelPrefix.TabIndex = 6;
            this.labelPrefix.Text = "=";
            this.labelPrefix.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // splitContainerUsage
            // 
            this.splitContainerUsage.IsSplitterFixed = true;
            this.splitContainerUsage.Location = new Point(24, 26);
            this.splitContainerUsage.Name = "splitContainerUsage";
            this.splitContainerUsage.Panel1.Controls.Add(this.labelUsage);
            this.splitContainerUsage.Panel2.Controls.Add(this.labelTotal);
            this.splitContainerUsage.Size = new Size(375, 22);
            this.splitContainerUsage.SplitterDistance = 240;
            this.splitContainerUsage.TabIndex = 100;
            this.splitContainerUsage.TabStop = false;
            // 
            // labelUsage
            // 
            this.labelUsage.AutoSize = true;
            this.labelUsage.BackColor = Color.White;
            this.labelUsage.Dock = DockStyle.Top;
            this.labelUsage.ForeColor = SystemColors.ControlText;
            this.labelUsage.Location = new Point(0, 0);
            this.labelUsage.Name = "labelUsage";
            this.labelUsage.Padding = new Padding(2);
            this.labelUsage.Size = new Size(37, 16);
            this.labelUsage.TabIndex = 0;
            this.labelUsage.Text = "Usage";
            this.labelUsage.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelTotal
            // 
            this.labelTotal.AutoSize = true;
            this.labelTotal.Dock = DockStyle.Right;
            this.labelTotal.Location = new Point(102, 0);
            this.labelTotal.Name = "labelTotal";
            this.labelTotal.Size = new Size(29, 12);
            this.labelTotal.TabIndex = 0;
            this.labelTotal.Text = "Total";
            this.labelTotal.TextAlign = ContentAlignment.TopRight;
            // 
            // progressBarUsage
            // 
            this.progressBarUsage.Location = new Point(24, 70);
            this.progressBarUsage.Name = "progressBarUsage";
            this.progressBarUsage.OverlayAddAmount = 1.5F;
            this.progressBarUsage.OverlayReshowDelay = 50F;
            this.progressBarUsage.OverlayWidth = 71F;
            this.progressBarUsage.Percentage = 0F;
            this.progressBarUsage.RecBinColor = Color.LightGray;
            this.progressBarUsage.RecBinPercent = 0.5F;
            this.progressBarUsage.ShowText = false;
            this.progressBarUsage.Size = new Size(377, 23);
            this.progressBarUsage.Step = 0;
            this.progressBarUsage.TabIndex = 0;
            this.progressBarUsage.UsageColor = Color.FromArgb(0, 137, 169);
            this.progressBarUsage.Value = 0F;
            // 
            // buttonServerApply
            // 
            this.buttonServerApply.Enabled = false;
            this.buttonServerApply.Location = new Point(343, 329);
            this.buttonServerApply.Margin = new Padding(4);
            this.buttonServerApply.Name = "buttonServerApply";
            this.buttonServerApply.Size = new Size(85, 27);
            this.buttonServerApply.TabIndex = 103;
            this.buttonServerApply.Text = "Apply";
            this.buttonServerApply.UseVisualStyleBackColor = true;
            this.buttonServerApply.Click += new EventHandler(this.buttonApply_Click);
            // 
            // buttonServerCancel
            // 
            this.buttonServerCancel.Location = new Point(250, 329);
            this.buttonServerCancel.Margin = new Padding(4);
            this.buttonServerCancel.Name = "buttonServerCancel";
            this.buttonServerCancel.Size = new Size(85, 27);
            this.buttonServerCancel.TabIndex = 102;
            this.buttonServerCancel.Text = "Cancel";
            this.buttonServerCancel.UseVisualStyleBackColor = true;
            this.buttonServerCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonServerOK
            // 
            this.buttonServerOK.Location = new Point(157, 329);
            this.buttonServerOK.Margin = new Padding(4);
            this.buttonServerOK.Name = "buttonServerOK";
            this.buttonServerOK.Size = new Size(85, 27);
            this.buttonServerOK.TabIndex = 101;
            this.buttonServerOK.Text = "OK";
            this.buttonServerOK.UseVisualStyleBackColor = true;
            this.buttonServerOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // groupBoxAuth
            // 
            this.groupBoxAuth.AutoSize = true;
            this.groupBoxAuth.Controls.Add(this.panelServURL);
            this.groupBoxAuth.Controls.Add(this.buttonSwitch);
            this.groupBoxAuth.Controls.Add(this.labelAuth2);
            this.groupBoxAuth.Controls.Add(this.buttonLogin);
            this.groupBoxAuth.Location = new Point(8, 8);
            this.groupBoxAuth.Margin = new Padding(4);
            this.groupBoxAuth.Name = "groupBoxAuth";
            this.groupBoxAuth.Padding = new Padding(4);
            this.groupBoxAuth.Size = new Size(422, 135);
            this.groupBoxAuth.TabIndex = 1;
            this.groupBoxAuth.TabStop = false;
            this.groupBoxAuth.Text = "Login Status";
            // 
            // panelServURL
            // 
            this.panelServURL.Controls.Add(this.linkLabelURL);
            this.panelServURL.Controls.Add(this.labelAuth);
            this.panelServURL.Location = new Point(20, 30);
            this.panelServURL.Name = "panelServURL";
            this.panelServURL.Size = new Size(377, 18);
            this.panelServURL.TabIndex = 5;
            // 
            // linkLabelURL
            // 
            this.linkLabelURL.AutoEllipsis = true;
            this.linkLabelURL.AutoSize = true;
            this.linkLabelURL.Dock = DockStyle.Left;
            this.linkLabelURL.Location = new Point(141, 0);
            this.linkLabelURL.MaximumSize = new Size(300, 18);
            this.linkLabelURL.Name = "linkLabelURL";
            this.linkLabelURL.Size = new Size(300, 18);
            this.linkLabelURL.TabIndex = 5;
            this.linkLabelURL.TabStop = true;
            this.linkLabelURL.Text = "http://server.long.long.long.long.long.long.long.long.long.long.long.long.long";
            this.linkLabelURL.Visible = false;
            this.linkLabelURL.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelURL_LinkClicked);
            this.linkLabelURL.MouseHover += new EventHandler(this.linkLabelURL_MouseHover);
            // 
            // labelAuth
            // 
            this.labelAuth.AutoEllipsis = true;
            this.labelAuth.AutoSize = true;
            this.labelAuth.Dock = DockStyle.Left;
            this.labelAuth.Font = new Font("PMingLiU", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.labelAuth.Location = new Point(0, 0);
            this.labelAuth.Margin = new Padding(4, 0, 4, 0);
            this.labelAuth.MaximumSize = new Size(0, 18);
            this.labelAuth.Name = "labelAuth";
            this.labelAuth.Size = new Size(141, 12);
            this.labelAuth.TabIndex = 2;
            this.labelAuth.Text = "You have not logged in.";
            // 
            // buttonSwitch
            // 
            this.buttonSwitch.Location = new Point(115, 81);
            this.buttonSwitch.Margin = new Padding(4);
            this.buttonSwitch.Name = "buttonSwitch";
            this.buttonSwitch.Size = new Size(85, 27);
            this.buttonSwitch.TabIndex = 3;
            this.buttonSwitch.Text = "Switch...";
            this.buttonSwitch.UseVisualStyleBackColor = true;
            this.buttonSwitch.Visible = false;
            this.buttonSwitch.Click += new EventHandler(this.buttonSwitch_Click);
            // 
            // labelAuth2
            // 
            this.labelAuth2.AutoEllipsis = true;
            this.labelAuth2.AutoSize = true;
            this.labelAuth2.Font = new Font("PMingLiU", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.labelAuth2.Location = new Point(20, 53);
            this.labelAuth2.Margin = new Padding(4, 0, 4, 0);
            this.labelAuth2.MaximumSize = new Size(377, 18);
            this.labelAuth2.Name = "labelAuth2";
            this.labelAuth2.Size = new Size(300, 12);
            this.labelAuth2.TabIndex = 2;
            this.labelAuth2.Text = "Please click the Login button to begin login process.";
            // 
            // buttonLogin
            // 
            this.buttonLogin.Location = new Point(22, 81);
            this.buttonLogin.Margin = new Padding(4);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new Size(85, 27);
            this.buttonLogin.TabIndex = 1;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new EventHandler(this.buttonLogin_Click);
            // 
            // tabPageNetwork
            // 
            this.tabPageNetwork.BackColor = Color.White;
            this.tabPageNetwork.Controls.Add(this.groupBoxProxy);
            this.tabPageNetwork.Controls.Add(this.groupBoxBandwidth);
            this.tabPageNetwork.Controls.Add(this.buttonNetworkApply);
            this.tabPageNetwork.Controls.Add(this.buttonNetworkCancel);
            this.tabPageNetwork.Controls.Add(this.buttonNetworkOK);
            this.tabPageNetwork.Location = new Point(178, 3);
            this.tabPageNetwork.Margin = new Padding(4);
            this.tabPageNetwork.Name = "tabPageNetwork";
            this.tabPageNetwork.Padding = new Padding(4);
            this.tabPageNetwork.Size = new Size(438, 366);
            this.tabPageNetwork.TabIndex = 2;
            this.tabPageNetwork.Text = "Network";
            // 
            // groupBoxProxy
            // 
            this.groupBoxProxy.AutoSize = true;
            this.groupBoxProxy.Controls.Add(this.comboBoxProxySetup);
            this.groupBoxProxy.Controls.Add(this.comboBoxProxyType);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyPort);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyPassword);
            this.groupBoxProxy.Controls.Add(this.checkBoxProxyAuth);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyUsername);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyAddress);
            this.groupBoxProxy.Location = new Point(8, 176);
            this.groupBoxProxy.Margin = new Padding(4);
            this.groupBoxProxy.Name = "groupBoxProxy";
            this.groupBoxProxy.Padding = new Padding(4);
            this.groupBoxProxy.Size = new Size(422, 142);
            this.groupBoxProxy.TabIndex = 2;
            this.groupBoxProxy.TabStop = false;
            this.groupBoxProxy.Text = "Proxy";
            // 
            // comboBoxProxySetup
            // 
            this.comboBoxProxySetup.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxProxySetup.FormattingEnabled = true;
            this.comboBoxProxySetup.Items.AddRange(new object[] {
            "No Proxy",
            "Auto-detect Proxy",
            "Manual Proxy Settings"});
            this.comboBoxProxySetup.Location = new Point(19, 28);
            this.comboBoxProxySetup.Margin = new Padding(4);
            this.comboBoxProxySetup.Name = "comboBoxProxySetup";
            this.comboBoxProxySetup.Size = new Size(151, 20);
            this.comboBoxProxySetup.TabIndex = 5;
            this.comboBoxProxySetup.SelectedIndexChanged += new EventHandler(this.comboBoxProxySetup_SelectedIndexChanged);
            // 
            // comboBoxProxyType
            // 
            this.comboBoxProxyType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxProxyType.Enabled = false;
            this.comboBoxProxyType.FormattingEnabled = true;
            this.comboBoxProxyType.Items.AddRange(new object[] {
            "HTTP",
            "SOCKS4",
            "SOCKS5"});
            this.comboBoxProxyType.Location = new Point(43, 64);
            this.comboBoxProxyType.Margin = new Padding(4);
            this.comboBoxProxyType.Name = "comboBoxProxyType";
            this.comboBoxProxyType.Size = new Size(83, 20);
            this.comboBoxProxyType.TabIndex = 6;
            this.comboBoxProxyType.SelectedIndexChanged += new EventHandler(this.formChanged);
            // 
            // textBoxProxyPort
            // 
            this.textBoxProxyPort.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxProxyPort.Enabled = false;
            this.textBoxProxyPort.ForeColor = SystemColors.GrayText;
            this.textBoxProxyPort.Location = new Point(343, 65);
            this.textBoxProxyPort.Margin = new Padding(4);
            this.textBoxProxyPort.Name = "textBoxProxyPort";
            this.textBoxProxyPort.Size = new Size(63, 22);
            this.textBoxProxyPort.TabIndex = 8;
            this.textBoxProxyPort.Text = "Port";
            this.textBoxProxyPort.TextChanged += new EventHandler(this.formChanged);
            this.textBoxProxyPort.Enter += new EventHandler(this.textBox_Enter);
            this.textBoxProxyPort.KeyPress += new KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxProxyPort.Leave += new EventHandler(this.textBox_Leave);
            this.textBoxProxyPort.MouseDown += new MouseEventHandler(this.textBox_MouseDown);
            this.textBoxProxyPort.MouseUp += new MouseEventHandler(this.textBox_MouseUp);
            // 
            // textBoxProxyPassword
            // 
            this.textBoxProxyPassword.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxProxyPassword.Enabled = false;
            this.textBoxProxyPassword.ForeColor = SystemColors.GrayText;
            this.textBoxProxyPassword.Location = new Point(281, 97);
            this.textBoxProxyPassword.Margin = new Padding(4);
            this.textBoxProxyPassword.Name = "textBoxProxyPassword";
            this.textBoxProxyPassword.Size = new Size(125, 22);
            this.textBoxProxyPassword.TabIndex = 11;
            this.textBoxProxyPassword.Text = "Password";
            this.textBoxProxyPassword.TextChanged += new EventHandler(this.formChanged);
            this.textBoxProxyPassword.Enter += new EventHandler(this.textBoxPassword_Enter);
            this.textBoxProxyPassword.Leave += new EventHandler(this.textBox_Leave);
            // 
            // checkBoxProxyAuth
            // 
            this.checkBoxProxyAuth.AutoSize = true;
            this.checkBoxProxyAuth.Enabled = false;
            this.checkBoxProxyAuth.Location = new Point(43, 98);
            this.checkBoxProxyAuth.Margin = new Padding(4);
            this.checkBoxProxyAuth.Name = "checkBoxProxyAuth";
            this.checkBoxProxyAuth.Size = new Size(78, 16);
            this.checkBoxProxyAuth.TabIndex = 9;
            this.checkBoxProxyAuth.Text = "Proxy Auth";
            this.checkBoxProxyAuth.UseVisualStyleBackColor = true;
            this.checkBoxProxyAuth.CheckedChanged += new EventHandler(this.checkBoxProxyAuth_CheckedChanged);
            this.checkBoxProxyAuth.EnabledChanged += new EventHandler(this.checkBoxProxyAuth_CheckedChanged);
            // 
            // textBoxProxyUsername
            // 
            this.textBoxProxyUsername.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxProxyUsername.Enabled = false;
            this.textBoxProxyUsername.ForeColor = SystemColors.GrayText;
            this.textBoxProxyUsername.Location = new Point(148, 97);
            this.textBoxProxyUsername.Margin = new Padding(4);
            this.textBoxProxyUsername.Name = "textBoxProxyUsername";
            this.textBoxProxyUsername.Size = new Size(125, 22);
            this.textBoxProxyUsername.TabIndex = 10;
            this.textBoxProxyUsername.Text = "Username";
            this.textBoxProxyUsername.TextChanged += new EventHandler(this.formChanged);
            this.textBoxProxyUsername.Enter += new EventHandler(this.textBox_Enter);
            this.textBoxProxyUsername.KeyPress += new KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxProxyUsername.Leave += new EventHandler(this.textBox_Leave);
            this.textBoxProxyUsername.MouseDown += new MouseEventHandler(this.textBox_MouseDown);
            this.textBoxProxyUsername.MouseUp += new MouseEventHandler(this.textBox_MouseUp);
            // 
            // textBoxProxyAddress
            // 
            this.textBoxProxyAddress.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxProxyAddress.Enabled = false;
            this.textBoxProxyAddress.ForeColor = SystemColors.GrayText;
            this.textBoxProxyAddress.Location = new Point(148, 65);
            this.textBoxProxyAddress.Margin = new Padding(4);
            this.textBoxProxyAddress.Name = "textBoxProxyAddress";
            this.textBoxProxyAddress.Size = new Size(187, 22);
            this.textBoxProxyAddress.TabIndex = 7;
            this.textBoxProxyAddress.Text = "Proxy Address";
            this.textBoxProxyAddress.TextChanged += new EventHandler(this.formChanged);
            this.textBoxProxyAddress.Enter += new EventHandler(this.textBox_Enter);
            this.textBoxProxyAddress.KeyPress += new KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxProxyAddress.Leave += new EventHandler(this.textBox_Leave);
            this.textBoxProxyAddress.MouseDown += new MouseEventHandler(this.textBox_MouseDown);
            this.textBoxProxyAddress.MouseUp += new MouseEventHandler(this.textBox_MouseUp);
            // 
            // groupBoxBandwidth
            // 
            this.groupBoxBandwidth.AutoSize = true;
            this.groupBoxBandwidth.Controls.Add(this.checkBoxUploadLimit);
            this.groupBoxBandwidth.Controls.Add(this.checkBoxDownloadLimit);
            this.groupBoxBandwidth.Controls.Add(this.labelUploadUnit);
            this.groupBoxBandwidth.Controls.Add(this.labelDownloadUnit);
            this.groupBoxBandwidth.Controls.Add(this.textBoxUploadLimit);
            this.groupBoxBandwidth.Controls.Add(this.textBoxDownloadLimit);
            this.groupBoxBandwidth.Location = new Point(8, 8);
            this.groupBoxBandwidth.Margin = new Padding(4);
            this.groupBoxBandwidth.Name = "groupBoxBandwidth";
            this.groupBoxBandwidth.Padding = new Padding(4);
            this.groupBoxBandwidth.Size = new Size(422, 160);
            this.groupBoxBandwidth.TabIndex = 1;
            this.groupBoxBandwidth.TabStop = false;
            this.groupBoxBandwidth.Text = "Bandwidth Limit";
            // 
            // checkBoxUploadLimit
            // 
            this.checkBoxUploadLimit.AutoSize = true;
            this.checkBoxUploadLimit.Location = new Point(19, 86);
            this.checkBoxUploadLimit.Margin = new Padding(4);
            this.checkBoxUploadLimit.Name = "checkBoxUploadLimit";
            this.checkBoxUploadLimit.Size = new Size(133, 16);
            this.checkBoxUploadLimit.TabIndex = 3;
            this.checkBoxUploadLimit.Text = "Maximum Upload Rate";
            this.checkBoxUploadLimit.UseVisualStyleBackColor = true;
            this.checkBoxUploadLimit.CheckedChanged += new EventHandler(this.checkBoxUploadLimit_CheckedChanged);
            // 
            // checkBoxDownloadLimit
            // 
            this.checkBoxDownloadLimit.AutoSize = true;
            this.checkBoxDownloadLimit.Location = new Point(19, 26);
            this.checkBoxDownloadLimit.Margin = new Padding(4);
            this.checkBoxDownloadLimit.Name = "checkBoxDownloadLimit";
            this.checkBoxDownloadLimit.Size = new Size(147, 16);
            this.checkBoxDownloadLimit.TabIndex = 1;
            this.checkBoxDownloadLimit.Text = "Maximum Download Rate";
            this.checkBoxDownloadLimit.UseVisualStyleBackColor = true;
            this.checkBoxDownloadLimit.CheckedChanged += new EventHandler(this.checkBoxDownloadLimit_CheckedChanged);
            // 
            // labelUploadUnit
            // 
            this.labelUploadUnit.AutoSize = true;
            this.labelUploadUnit.Location = new Point(120, 111);
            this.labelUploadUnit.Margin = new Padding(4, 0, 4, 0);
            this.labelUploadUnit.Name = "labelUploadUnit";
            this.labelUploadUnit.Size = new Size(31, 12);
            this.labelUploadUnit.TabIndex = 6;
            this.labelUploadUnit.Text = "KBps";
            // 
            // labelDownloadUnit
            // 
            this.labelDownloadUnit.AutoSize = true;
            this.labelDownloadUnit.Location = new Point(120, 51);
            this.labelDownloadUnit.Margin = new Padding(4, 0, 4, 0);
            this.labelDownloadUnit.Name = "labelDownloadUnit";
            this.labelDownloadUnit.Size = new Size(31, 12);
            this.labelDownloadUnit.TabIndex = 5;
            this.labelDownloadUnit.Text = "KBps";
            // 
            // textBoxUploadLimit
            // 
            this.textBoxUploadLimit.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxUploadLimit.Enabled = false;
            this.textBoxUploadLimit.Location = new Point(43, 109);
            this.textBoxUploadLimit.Margin = new Padding(4);
            this.textBoxUploadLimit.Name = "textBoxUploadLimit";
            this.textBoxUploadLimit.Size = new Size(69, 22);
            this.textBoxUploadLimit.TabIndex = 4;
            this.textBoxUploadLimit.TextChanged += new EventHandler(this.formChanged);
            // 
            // textBoxDownloadLimit
            // 
            this.textBoxDownloadLimit.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxDownloadLimit.Enabled = false;
            this.textBoxDownloadLimit.Font = new Font("Microsoft JhengHei", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDownloadLimit.Location = new Point(43, 49);
            this.textBoxDownloadLimit.Margin = new Padding(4);
            this.textBoxDownloadLimit.Name = "textBoxDownloadLimit";
            this.textBoxDownloadLimit.Size = new Size(69, 23);
            this.textBoxDownloadLimit.TabIndex = 2;
            this.textBoxDownloadLimit.TextChanged += new EventHandler(this.formChanged);
            // 
            // buttonNetworkApply
            // 
            this.buttonNetworkApply.Enabled = false;
            this.buttonNetworkApply.ImageAlign = ContentAlignment.MiddleRight;
            this.buttonNetworkApply.Location = new Point(343, 329);
            this.buttonNetworkApply.Margin = new Padding(4);
            this.buttonNetworkApply.Name = "buttonNetworkApply";
            this.buttonNetworkApply.Size = new Size(85, 27);
            this.buttonNetworkApply.TabIndex = 103;
            this.buttonNetworkApply.Text = "Apply";
            this.buttonNetworkApply.UseVisualStyleBackColor = true;
            this.buttonNetworkApply.Click += new EventHandler(this.buttonApply_Click);
            // 
            // buttonNetworkCancel
            // 
            this.buttonNetworkCancel.Location = new Point(250, 329);
            this.buttonNetworkCancel.Margin = new Padding(4);
            this.buttonNetworkCancel.Name = "buttonNetworkCancel";
            this.buttonNetworkCancel.Size = new Size(85, 27);
            this.buttonNetworkCancel.TabIndex = 102;
            this.buttonNetworkCancel.Text = "Cancel";
            this.buttonNetworkCancel.UseVisualStyleBackColor = true;
            this.buttonNetworkCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonNetworkOK
            // 
            this.buttonNetworkOK.Location = new Point(157, 329);
            this.buttonNetworkOK.Margin = new Padding(4);
            this.buttonNetworkOK.Name = "buttonNetworkOK";
            this.buttonNetworkOK.Size = new Size(85, 27);
            this.buttonNetworkOK.TabIndex = 101;
            this.buttonNetworkOK.Text = "OK";
            this.buttonNetworkOK.UseVisualStyleBackColor = true;
            this.buttonNetworkOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // tabPageSync
            // 
            this.tabPageSync.BackColor = Color.White;
            this.tabPageSync.Controls.Add(this.groupBoxSyncMode);
            this.tabPageSync.Controls.Add(this.buttonLocalApply);
            this.tabPageSync.Controls.Add(this.buttonLocalCancel);
            this.tabPageSync.Controls.Add(this.buttonLocalOK);
            this.tabPageSync.Controls.Add(this.groupBoxFolder);
            this.tabPageSync.Location = new Point(178, 3);
            this.tabPageSync.Margin = new Padding(4);
            this.tabPageSync.Name = "tabPageSync";
            this.tabPageSync.Padding = new Padding(4);
            this.tabPageSync.Size = new Size(438, 366);
            this.tabPageSync.TabIndex = 3;
            this.tabPageSync.Text = "Sync";
            // 
            // groupBoxSyncMode
            // 
            this.groupBoxSyncMode.AutoSize = true;
            this.groupBoxSyncMode.Controls.Add(this.radioButtonCustom);
            this.groupBoxSyncMode.Controls.Add(this.radioButtonAll);
            this.groupBoxSyncMode.Controls.Add(this.radioButtonOnly);
            this.groupBoxSyncMode.Controls.Add(this.buttonCustomSync);
            this.groupBoxSyncMode.Location = new Point(8, 172);
            this.groupBoxSyncMode.Margin = new Padding(4);
            this.groupBoxSyncMode.Name = "groupBoxSyncMode";
            this.groupBoxSyncMode.Padding = new Padding(4);
            this.groupBoxSyncMode.Size = new Size(422, 142);
            this.groupBoxSyncMode.TabIndex = 1;
            this.groupBoxSyncMode.TabStop = false;
            this.groupBoxSyncMode.Text = "Sync Mode";
            // 
            // radioButtonCustom
            // 
            this.radioButtonCustom.AutoSize = true;
            this.radioButtonCustom.Location = new Point(19, 69);
            this.radioButtonCustom.Name = "radioButtonCustom";
            this.radioButtonCustom.Size = new Size(100, 16);
            this.radioButtonCustom.TabIndex = 5;
            this.radioButtonCustom.TabStop = true;
            this.radioButtonCustom.Text = "Custom Sync by";
            this.radioButtonCustom.UseVisualStyleBackColor = true;
            this.radioButtonCustom.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonAll
            // 
            this.radioButtonAll.AutoSize = true;
            this.radioButtonAll.Location = new Point(19, 47);
            this.radioButtonAll.Name = "radioButtonAll";
            this.radioButtonAll.Size = new Size(259, 16);
            this.radioButtonAll.TabIndex = 4;
            this.radioButtonAll.TabStop = true;
            this.radioButtonAll.Text = "Both Sync and Shared Folder will be synchronized";
            this.radioButtonAll.UseVisualStyleBackColor = true;
            this.radioButtonAll.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonOnly
            // 
            this.radioButtonOnly.AutoSize = true;
            this.radioButtonOnly.Location = new Point(19, 25);
            this.radioButtonOnly.Name = "radioButtonOnly";
            this.radioButtonOnly.Size = new Size(204, 16);
            this.radioButtonOnly.TabIndex = 3;
            this.radioButtonOnly.TabStop = true;
            this.radioButtonOnly.Text = "Only Sync Folder will be synchronized";
            this.radioButtonOnly.UseVisualStyleBackColor = true;
            this.radioButtonOnly.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
            // 
            // buttonCustomSync
            // 
            this.buttonCustomSync.AutoSize = true;
            this.buttonCustomSync.Location = new Point(37, 92);
            this.buttonCustomSync.Margin = new Padding(4);
            this.buttonCustomSync.Name = "buttonCustomSync";
            this.buttonCustomSync.Size = new Size(156, 27);
            this.buttonCustomSync.TabIndex = 6;
            this.buttonCustomSync.Text = "Select Folders...";
            this.buttonCustomSync.UseVisualStyleBackColor = true;
            this.buttonCustomSync.Click += new EventHandler(this.buttonCustomSync_Click);
            // 
            // buttonLocalApply
            // 
            this.buttonLocalApply.Enabled = false;
            this.buttonLocalApply.Location = new Point(343, 329);
            this.buttonLocalApply.Margin = new Padding(4);
            this.buttonLocalApply.Name = "buttonLocalApply";
            this.buttonLocalApply.Size = new Size(85, 27);
            this.buttonLocalApply.TabIndex = 103;
            this.buttonLocalApply.Text = "Apply";
            this.buttonLocalApply.UseVisualStyleBackColor = true;
            this.buttonLocalApply.Click += new EventHandler(this.buttonApply_Click);
            // 
            // buttonLocalCancel
            // 
            this.buttonLocalCancel.Location = new Point(250, 329);
            this.buttonLocalCancel.Margin = new Padding(4);
            this.buttonLocalCancel.Name = "buttonLocalCancel";
            this.buttonLocalCancel.Size = new Size(85, 27);
            this.buttonLocalCancel.TabIndex = 102;
            this.buttonLocalCancel.Text = "Cancel";
            this.buttonLocalCancel.UseVisualStyleBackColor = true;
            this.buttonLocalCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonLocalOK
            // 
            this.buttonLocalOK.Location = new Point(157, 329);
            this.buttonLocalOK.Margin = new Padding(4);
            this.buttonLocalOK.Name = "buttonLocalOK";
            this.buttonLocalOK.Size = new Size(85, 27);
            this.buttonLocalOK.TabIndex = 101;
            this.buttonLocalOK.Text = "OK";
            this.buttonLocalOK.UseVisualStyleBackColor = true;
            this.buttonLocalOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // groupBoxFolder
            // 
            this.groupBoxFolder.AutoSize = true;
            this.groupBoxFolder.Controls.Add(this.buttonSetupPath);
            this.groupBoxFolder.Controls.Add(this.labelSharedFolder);
            this.groupBoxFolder.Controls.Add(this.labelSyncFolder);
            this.groupBoxFolder.Controls.Add(this.textBoxSharedPath);
            this.groupBoxFolder.Controls.Add(this.textBoxFolderPath);
            this.groupBoxFolder.Location = new Point(8, 10);
            this.groupBoxFolder.Margin = new Padding(4);
            this.groupBoxFolder.Name = "groupBoxFolder";
            this.groupBoxFolder.Padding = new Padding(4);
            this.groupBoxFolder.Size = new Size(422, 154);
            this.groupBoxFolder.TabIndex = 0;
            this.groupBoxFolder.TabStop = false;
            this.groupBoxFolder.Text = "Folder Settings";
            // 
            // buttonSetupPath
            // 
            this.buttonSetupPath.AutoSize = true;
            this.buttonSetupPath.Location = new Point(299, 103);
            this.buttonSetupPath.Margin = new Padding(4);
            this.buttonSetupPath.Name = "buttonSetupPath";
            this.buttonSetupPath.Size = new Size(112, 27);
            this.buttonSetupPath.TabIndex = 7;
            this.buttonSetupPath.Text = "Setup Path";
            this.buttonSetupPath.UseVisualStyleBackColor = true;
            this.buttonSetupPath.Click += new EventHandler(this.buttonSetupPath_Click);
            // 
            // labelSharedFolder
            // 
            this.labelSharedFolder.AutoSize = true;
            this.labelSharedFolder.Location = new Point(17, 65);
            this.labelSharedFolder.Name = "labelSharedFolder";
            this.labelSharedFolder.Size = new Size(63, 12);
            this.labelSharedFolder.TabIndex = 5;
            this.labelSharedFolder.Text = "Shared Path:";
            // 
            // labelSyncFolder
            // 
            this.labelSyncFolder.AutoSize = true;
            this.labelSyncFolder.Location = new Point(17, 32);
            this.labelSyncFolder.Name = "labelSyncFolder";
            this.labelSyncFolder.Size = new Size(54, 12);
            this.labelSyncFolder.TabIndex = 4;
            this.labelSyncFolder.Text = "Sync Path:";
            // 
            // textBoxSharedPath
            // 
            this.textBoxSharedPath.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxSharedPath.Enabled = false;
            this.textBoxSharedPath.Location = new Point(89, 63);
            this.textBoxSharedPath.Margin = new Padding(4);
            this.textBoxSharedPath.Name = "textBoxSharedPath";
            this.textBoxSharedPath.Size = new Size(322, 22);
            this.textBoxSharedPath.TabIndex = 3;
            this.textBoxSharedPath.TextChanged += new EventHandler(this.formChanged);
            // 
            // textBoxFolderPath
            // 
            this.textBoxFolderPath.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxFolderPath.Enabled = false;
            this.textBoxFolderPath.Location = new Point(89, 30);
            this.textBoxFolderPath.Margin = new Padding(4);
            this.textBoxFolderPath.Name = "textBoxFolderPath";
            this.textBoxFolderPath.Size = new Size(322, 22);
            this.textBoxFolderPath.TabIndex = 1;
            this.textBoxFolderPath.TextChanged += new EventHandler(this.formChanged);
            // 
            // SCSFormSettings
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.ClientSize = new Size(619, 372);
            this.Controls.Add(this.tabControl);
            this.Font = new Font("Microsoft JhengHei", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.Name = "SCSFormSettings";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ObbeTor Settings";
            this.Deactivate += new EventHandler(this.SCSFormSettings_Deactivate);
            this.FormClosing += new FormClosingEventHandler(this.SCSSettings_FormClosing);
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.groupBoxLang.ResumeLayout(false);
            this.groupBoxOptions.ResumeLayout(false);
            this.groupBoxOptions.PerformLayout();
            this.tabPageAccount.ResumeLayout(false);
            this.tabPageAccount.PerformLayout();
            this.groupBoxUsage.ResumeLayout(false);
            this.panelUsageInfo.ResumeLayout(false);
            this.panelUsageInfo.PerformLayout();
            this.splitContainerUsage.Panel1.ResumeLayout(false);
            this.splitContainerUsage.Panel1.PerformLayout();
            this.splitContainerUsage.Panel2.ResumeLayout(false);
            this.splitContainerUsage.Panel2.PerformLayout();
            ((ISupportInitialize)(this.splitContainerUsage)).EndInit();
            this.splitContainerUsage.ResumeLayout(false);
            this.groupBoxAuth.ResumeLayout(false);
            this.groupBoxAuth.PerformLayout();
            this.panelServURL.ResumeLayout(false);
            this.panelServURL.PerformLayout();
            this.tabPageNetwork.ResumeLayout(false);
            this.tabPageNetwork.PerformLayout();
            this.groupBoxProxy.ResumeLayout(false);
            this.groupBoxProxy.PerformLayout();
            this.groupBoxBandwidth.ResumeLayout(false);
            this.groupBoxBandwidth.PerformLayout();
            this.tabPageSync.ResumeLayout(false);
            this.tabPageSync.PerformLayout();
            this.groupBoxSyncMode.ResumeLayout(false);
            this.groupBoxSyncMode.PerformLayout();
            this.groupBoxFolder.ResumeLayout(false);
            this.groupBoxFolder.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
