using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MiteNia.Properties;

namespace MiteNia
{
    /// <summary>
    /// Helpers shared by the login wizard, the settings dialog and the path dialog: the folder
    /// paths, the proxy boxes, text boxes that show a grey hint while empty, and balloon tips.
    /// </summary>
    public static class SCSSettingControl
    {
        public static SCSCopyFolder sCopyFolder = new SCSCopyFolder();

        // Made by the first ShowToolTip, on the thread of the forms.
        private static CustomToolTip sToolTip;

        #region FOLDER
        /// <summary>
        /// "ObbeTor Folder" in the user's profile; it holds the Sync and Shared folders.
        /// </summary>
        public static string GetDefaultSyncFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SCSUtilIO.DEF_PATH_ROOT);
        }

        public static string GetSyncFolderPath()
        {
            return SCSApplicationContext.fPathSync;
        }

        public static string GetSharedPath()
        {
            return SCSApplicationContext.fPathShared;
        }

        /// <summary>
        /// The chosen base folder gets its own "ObbeTor Folder", unless it is one already.
        /// </summary>
        public static string GetFolderPath(string path)
        {
            if (string.Compare(Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)), SCSUtilIO.DEF_PATH_ROOT, true) == 0)
                return path;
            return Path.Combine(path, SCSUtilIO.DEF_PATH_ROOT);
        }

        public static string GetSyncPath(string folderPath)
        {
            return Path.Combine(folderPath, SCSUtilIO.DEF_PATH_SYNC);
        }

        public static string GetSharedPath(string folderPath)
        {
            return Path.Combine(folderPath, SCSUtilIO.DEF_PATH_SHARED);
        }

        private static bool IsSamePath(string path1, string path2)
        {
            return string.Compare((path1 ?? "").TrimEnd(Path.DirectorySeparatorChar), (path2 ?? "").TrimEnd(Path.DirectorySeparatorChar), true) == 0;
        }

        /// <summary>
        /// Saves the wizard's sync and shared paths (an empty one is taken from rootPath) and
        /// creates the folders. The cache describes the old folders, so it is emptied when the
        /// paths change: the next scan then starts afresh instead of taking the missing files as
        /// deleted.
        /// </summary>
        public static bool SaveSyncFolderPath(string syncPath, string sharedPath, string rootPath)
        {
            try {
                if (string.IsNullOrEmpty(syncPath)) syncPath = GetSyncPath(rootPath);
                if (string.IsNullOrEmpty(sharedPath)) sharedPath = GetSharedPath(rootPath);
                bool isChanged = !IsSamePath(syncPath, SCSApplicationContext.fPathSync) || !IsSamePath(sharedPath, SCSApplicationContext.fPathShared);

                SCSUtilIO.CreateDir(syncPath);
                SCSUtilIO.CreateDir(sharedPath);
                SavePaths(syncPath, sharedPath);

                if (isChanged && SCSApplicationContext.sCacheDB != null) {
                    SCSApplicationContext.sCacheDB.Refresh();
                }
                Logger.Info(string.Format("Sync path saved - sync:{0}, shared:{1}", syncPath, sharedPath));
                return true;
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to save sync path - {0}, sync:{1}, shared:{2}", ex.Message, syncPath, sharedPath));
                return false;
            }
        }

        // Keeps the folder paths in the settings and moves the sync to them.
        internal static void SavePaths(string syncPath, string sharedPath)
        {
            Settings.Default.SCSC_SYNC_PATH = syncPath;
            Settings.Default.SCSC_SHARED_PATH = sharedPath;
            Settings.Default.Save();
            SCSApplicationContext.UpdateSyncFolder(true);
        }

        /// <summary>
        /// Settings dialog: when the Sync tab shows other folders than the current ones, sync is
        /// paused and the content of the current folders is copied there in the background (the
        /// button shows the progress); the copy then saves the new paths and starts sync again.
        /// isReplace: files already in the new folders are overwritten.
        /// </summary>
        public static bool UpdateSyncFolderPath(TextBox folderPath, TextBox sharedPath, Button setupPathButton, bool isReplace)
        {
            string syncPath = folderPath.Text;
            string sharedPathText = sharedPath.Text;
            if (string.IsNullOrEmpty(syncPath) || sCopyFolder.IsBusyCopyFolder() ||
                (IsSamePath(syncPath, SCSApplicationContext.fPathSync) && IsSamePath(sharedPathText, SCSApplicationContext.fPathShared)))
                return true;

            try {
                // A folder inside the one it is copied from would receive its own copy again and again.
                if (SCSUtilIO.IsParentLocalPath(syncPath, SCSApplicationContext.fPathSync) ||
                    SCSUtilIO.IsParentLocalPath(sharedPathText, SCSApplicationContext.fPathShared))
                    throw new Exception("NEW FOLDER INSIDE THE OLD ONE");
                SCSUtilIO.CreateDir(syncPath);
                SCSUtilIO.CreateDir(sharedPathText);
            }
            catch (Exception ex) {
                Logger.Error(string.Format("Failed to update sync path - {0}, sync:{1}, shared:{2}", ex.Message, syncPath, sharedPathText));
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_FPATH"].ToString(), MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            sCopyFolder.CopyFolder(syncPath, sharedPathText, isReplace, setupPathButton);
            return true;
        }

        /// <summary>
        /// The wizard's folder box holds the folder the sync folder is in.
        /// </summary>
        public static void SetTextBoxFolderPath(TextBox folderPath)
        {
            folderPath.Text = Path.GetDirectoryName(GetSyncFolderPath());
        }

        /// <summary>
        /// Folder dialog opened at the text box's path; null when cancelled.
        /// </summary>
        public static string SelectFolder(TextBox textBox, FolderBrowserDialog dialog)
        {
            dialog.SelectedPath = textBox.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
                return dialog.SelectedPath;
            return null;
        }

        public static void SetDialogPathFromTextBox(TextBox textBox, FolderBrowserDialog dialog)
        {
            dialog.SelectedPath = textBox.Text;
        }

        /// <summary>
        /// The shared folder must lie outside the sync folder.
        /// </summary>
        public static bool CheckSharedPath(TextBox sharedPath, TextBox syncPath)
        {
            if (string.IsNullOrEmpty(sharedPath.Text) || IsSamePath(sharedPath.Text, syncPath.Text) ||
                SCSUtilIO.IsParentLocalPath(sharedPath.Text, syncPath.Text)) {
                ShowToolTip(sharedPath, MsgTable.MsgHash["MSG_SCSC_LOGIN_WARN_PATH"].ToString());
                return false;
            }
            return true;
        }
        #endregion

        public static bool CheckServerURL(TextBox url)
        {
            if (!IsTextBoxEdited(url) || !SCSUtilities.IsValidUrl(SCSUtilities.ConvertToHTTPUrl(url.Text.Trim()))) {
                ShowToolTip(url, MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_URL_ERROR"].ToString());
                return false;
            }
            return true;
        }

        #region PROXY
        /// <summary>
        /// Fills the proxy controls from the settings; each text box keeps its designer text as
        /// its hint. There is no setting for the proxy type: it is always HTTP.
        /// </summary>
        public static void SetProxySettings(ComboBox setup, ComboBox type, TextBox address, TextBox port, TextBox username, TextBox password)
        {
            setup.SelectedIndex = Settings.Default.SCSC_PROXY;
            type.SelectedIndex = 0;
            SetTextBox(address, Settings.Default.SCSC_PROXY_ADDR, (address.Tag ?? address.Text).ToString(), false);
            SetTextBox(port, Settings.Default.SCSC_PROXY_PORT.ToString(), (port.Tag ?? port.Text).ToString(), false);
            SetTextBox(username, Settings.Default.SCSC_PROXY_USERNAME, (username.Tag ?? username.Text).ToString(), false);
            SetTextBox(password, Settings.Default.SCSC_PROXY_PASSWORD, (password.Tag ?? password.Text).ToString(), true);
        }

        /// <summary>
        /// A manual proxy needs a port number (DEF_PROXY_PORT when the box is left empty); false
        /// leaves the settings as they were.
        /// </summary>
        public static bool SaveProxySettings(ComboBox setup, ComboBox type, CheckBox auth, TextBox address, TextBox port, TextBox username, TextBox password)
        {
            int proxyPort = Settings.Default.SCSC_PROXY_PORT;
            if (setup.SelectedIndex == (int)SCSProxySetupType.MANUAL) {
                proxyPort = SCSUtilities.DEF_PROXY_PORT;
                if (IsTextBoxEdited(port) && (!Int32.TryParse(port.Text.Trim(), out proxyPort) || !SCSUtilities.IsValidPort(proxyPort))) {
                    MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_PROXY_PORT"].ToString(), MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString(),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            Settings.Default.SCSC_PROXY = setup.SelectedIndex;
            Settings.Default.SCSC_PROXY_ADDR = IsTextBoxEdited(address) ? address.Text.Trim() : "";
            Settings.Default.SCSC_PROXY_PORT = proxyPort;
            Settings.Default.SCSC_PROXY_AUTH = auth.Checked;
            Settings.Default.SCSC_PROXY_USERNAME = IsTextBoxEdited(username) ? username.Text : "";
            Settings.Default.SCSC_PROXY_PASSWORD = IsTextBoxEdited(password) ? password.Text : "";
            Settings.Default.Save();
            return true;
        }

        public static void SetComboBoxProxySetupIndexChanged(object sender, ComboBox type, TextBox address, TextBox port, CheckBox auth, TextBox username, TextBox password)
        {
            bool isManual = ((ComboBox)sender).SelectedIndex == (int)SCSProxySetupType.MANUAL;
            type.Enabled = isManual;
            address.Enabled = isManual;
            port.Enabled = isManual;
            auth.Enabled = isManual;
            username.Enabled = isManual && auth.Checked;
            password.Enabled = isManual && auth.Checked;
        }

        public static void SetCheckBoxProxyAuthCheckedChanged(object sender, ComboBox setup, TextBox username, TextBox password)
        {
            bool isEnabled = ((CheckBox)sender).Checked && setup.SelectedIndex == (int)SCSProxySetupType.MANUAL;
            username.Enabled = isEnabled;
            password.Enabled = isEnabled;
        }
        #endregion

        #region HINT TEXT
        // A text box shows its hint (kept in Tag) in grey while it has no value of its own.
        private static bool IsHintShown(TextBox textBox)
        {
            return textBox.ForeColor == SystemColors.GrayText;
        }

        private static void ShowHint(TextBox textBox)
        {
            textBox.UseSystemPasswordChar = false;
            textBox.ForeColor = SystemColors.GrayText;
            textBox.Text = textBox.Tag as string;
        }

        private static void HideHint(TextBox textBox, bool isPassword)
        {
            textBox.Text = "";
            textBox.ForeColor = SystemColors.WindowText;
            if (isPassword) textBox.UseSystemPasswordChar = true;
        }

        public static void SetTextBox(TextBox textBox, string value, string hintText, bool isPassword)
        {
            textBox.Tag = hintText;
            if (string.IsNullOrEmpty(value)) {
                ShowHint(textBox);
            }
            else {
                HideHint(textBox, isPassword);
                textBox.Text = value;
            }
        }

        public static void SetAutoCompleteTextBox(TextBox textBox, string[] items)
        {
            AutoCompleteStringCollection source = new AutoCompleteStringCollection();
            source.AddRange(items);
            textBox.AutoCompleteCustomSource = source;
            textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
        }

        /// <summary>
        /// False while the hint is shown or the box is empty.
        /// </summary>
        public static bool IsTextBoxEdited(TextBox textBox)
        {
            return !IsHintShown(textBox) && !string.IsNullOrEmpty(textBox.Text);
        }

        /// <summary>
        /// Keeps the caret in front of the hint; the first key press clears it (ResetTextBox).
        /// </summary>
        public static void EnterTextBox(object sender)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && IsHintShown(textBox)) {
                textBox.Select(0, 0);
            }
        }

        public static void EnterPasswordTextBox(object sender)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && IsHintShown(textBox)) {
                HideHint(textBox, true);
            }
        }

        public static void ResetTextBox(object sender)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && IsHintShown(textBox)) {
                HideHint(textBox, false);
            }
        }

        public static void LeaveTextBox(object sender)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && string.IsNullOrEmpty(textBox.Text) && textBox.Tag is string) {
                ShowHint(textBox);
            }
        }
        #endregion

        #region TOOLTIP
        /// <summary>
        /// Balloon under the text box until the next key press, leave or HideToolTip.
        /// </summary>
        public static void ShowToolTip(TextBox textBox, string text)
        {
            if (sToolTip == null) sToolTip = new CustomToolTip();
            sToolTip.SetToolTip(textBox, text);
            sToolTip.Show(text, textBox, 0, textBox.Height);
        }

        public static void HideToolTip(object control)
        {
            Control c = control as Control;
            if (c != null && sToolTip != null) {
                sToolTip.Hide(c);
                sToolTip.SetToolTip(c, null);
            }
        }
        #endregion
    }

    /// <summary>
    /// Background copy of the sync and shared folders to new places (SCSSettingControl.UpdateSyncFolderPath).
    /// </summary>
    public class SCSCopyFolder
    {
        private BackgroundWorker _worker;
        private string _syncPath, _sharedPath, _buttonText;
        private bool _isReplace, _isPaused;
        private Button _button;

        public bool IsBusyCopyFolder()
        {
            return _worker != null && _worker.IsBusy;
        }

        public void CopyFolder(string syncPath, string sharedPath, bool isReplace, Button button)
        {
            _syncPath = syncPath;
            _sharedPath = sharedPath;
            _isReplace = isReplace;
            _button = button;
            _buttonText = button.Text;
            _isPaused = SCSStatus.IsPaused();

            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += new DoWorkEventHandler(copyFolder_DoWork);
            _worker.ProgressChanged += new ProgressChangedEventHandler(copyFolder_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(copyFolder_RunWorkerCompleted);

            SCSApplicationContext.PauseSync();
            button.Enabled = false;
            Logger.Info(string.Format("Copy folders - sync:{0} -> {1}, shared:{2} -> {3}", SCSApplicationContext.fPathSync, syncPath, SCSApplicationContext.fPathShared, sharedPath));
            _worker.RunWorkerAsync(new string[] { SCSApplicationContext.fPathSync, syncPath, SCSApplicationContext.fPathShared, sharedPath });
        }

        private void copyFolder_DoWork(object sender, DoWorkEventArgs e)
        {
            // source, target, source, target
            string[] paths = (string[])e.Argument;
            long total = 0, count = 0;
            for (int i = 0; i < paths.Length; i += 2) {
                if (Directory.Exists(paths[i])) total += SCSUtilIO.FileSizeCount(paths[i]);
            }
            for (int i = 0; i < paths.Length && !e.Cancel; i += 2) {
                if (Directory.Exists(paths[i]) && string.Compare(paths[i], paths[i + 1], true) != 0) {
                    SCSUtilIO.CopyDir(paths[i], paths[i + 1], _isReplace, ref count, total, _worker, e);
                }
            }
        }

        private void copyFolder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _button.Text = string.Format(MsgTable.MsgHash["MSG_SCSC_SETTINGS_COPY_PROGRESS"].ToString(), e.ProgressPercentage);
        }

        private void copyFolder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _button.Text = _buttonText;
            _button.Enabled = true;
            if (e.Error != null) {
                Logger.Error(string.Format("Failed to copy folders - {0}", e.Error.Message));
                MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_FPATH"].ToString(), MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else {
                SCSSettingControl.SavePaths(_syncPath, _sharedPath);
                Logger.Info(string.Format("Folders copied - sync:{0}, shared:{1}", _syncPath, _sharedPath));
            }

            if (!_isPaused) {
                SCSApplicationContext.InitSync();
            }
        }
    }
}
