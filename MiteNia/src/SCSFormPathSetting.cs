/*
 * Shows a three-page wizard dialog for choosing a sync folder and a shared folder, and writes the
 * chosen pair into the SCSPathSelector given to the constructor. On the simple page one folder is
 * picked, and both paths are derived from it through SCSSettingControl.GetSyncPath and
 * GetSharedPath. The advanced pages let each path be picked on its own, and the shared page saves
 * only after SCSSettingControl.CheckSharedPath accepts the pair. Every cancel button closes the
 * dialog without calling the selector.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiteNia
{
    public partial class SCSFormPathSetting : Form
    {
        #region private memeber
        /// <summary>
        /// Each value is cast to int and used as the tab index, so the order must match the order
        /// the tabs are added in InitializeComponent: 0 is tab1, 1 is tabPage1 and 2 is tabPage2.
        /// </summary>
        public enum WizardPage
        {
            SIMPLE_SETUP,
            ADV_SYNC_SETUP,
            ADV_SHARED_SETUP,
        };
        #endregion

        public SCSFormPathSetting(SCSPathSelector pathSelector)
        {
            // Controls must exist before SetComponentMessage sets their text and paths.
            InitializeComponent();
            SetComponentMessage();

            this.pathSelector = pathSelector;
        }

        #region InitDialog
        public void SetComponentMessage()
        {
            // Moves the wizard control to the picture box's top edge, which is from 12 to 13 with
            // the designer values.
            wizardPageCtrl.Location = new Point(wizardPageCtrl.Location.X, pictureBoxLogin.Location.Y);

            // UI component message
            this.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_PATH_TITLE"].ToString();
            groupBoxFolder.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SYNC_FOLDER"].ToString();
            advSyncGroup.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SYNC_SELF_FOLDER"].ToString();
            advSharedGroup.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SHARED_FOLDER"].ToString();
            buttonSlctFolder.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SLCT_SYNC_FOLDER"].ToString();
            advSyncSlcButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SLCT_SYNC_FOLDER"].ToString();
            advShareSlcButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SLCT_SYNC_FOLDER"].ToString();
            // The simple page's Next button shows the save text because clicking it saves and
            // closes at once.
            button1Next.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SAVE"].ToString();
            defaultPathButton.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_DEFAULT_PATH_BTN"].ToString();
            advSyncNextButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_NEXT"].ToString();
            advShareNextButton.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_SAVE"].ToString();
            advShareBackButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_BACK"].ToString();
            button1Cancel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
            warningLabel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_WARN_PATH"].ToString();
            advSyncCancelButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
            advShareCancelButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
            advanceSettingButton.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_ADVANCE"].ToString();

            // Init the path 
            textBoxFolderPath.Text = SCSSettingControl.GetDefaultSyncFolderPath();
            // The advanced boxes start with the application's current paths, while the simple box
            // starts with the default folder.
            textBoxAdvSyncPath.Text = SCSApplicationContext.fPathSync;
            textBoxAdvSharePath.Text = SCSApplicationContext.fPathShared;
        }

        public void SetWizardPage(WizardPage page)
        {
            // A request for the simple page is redirected to the advanced sync page, so this
            // method never selects index 0. Only the designer's initial SelectedIndex of 0 shows
            // the simple page.
            if (page == WizardPage.SIMPLE_SETUP)
            {
                page = WizardPage.ADV_SYNC_SETUP;
            }

            wizardPageCtrl.SelectedIndex = (int)page;
        }
        #endregion

        #region Button Action
        private void button1Next_Click(object sender, EventArgs e)
        {
            // Both stored paths come from this one folder. Unlike the shared page's save, they are
            // not passed through CheckSharedPath.
            string folderPath = textBoxFolderPath.Text;

            pathSelector.SetFolderPath(SCSSettingControl.GetSyncPath(folderPath));
            pathSelector.SetSharedPath(SCSSettingControl.GetSharedPath(folderPath));
            ClosePathSetting();
        }

        private void advSyncNextButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.ADV_SHARED_SETUP);
        }

        private void buttonSlctFolder_Click(object sender, EventArgs e)
        {
            // hide the tooltip so it does not block the folder selection
            try
            {
                SCSSettingControl.HideToolTip(sender);

                string path = SCSSettingControl.SelectFolder(textBoxFolderPath, folderBrowserDialogSync);
                if (!String.IsNullOrEmpty(path))
                {
                    // The normalized folder replaces the raw selection both in the box and in
                    // path, so the derived paths below use the normalized value.
                    path = textBoxFolderPath.Text = SCSSettingControl.GetFolderPath(path);
                    // Keeps the advanced boxes in step, so opening the advanced pages shows the
                    // pair this folder would produce.
                    textBoxAdvSyncPath.Text = SCSSettingControl.GetSyncPath(path);
                    textBoxAdvSharePath.Text = SCSSettingControl.GetSharedPath(path);
                }
            }
            catch (Exception ex)
            {
                // On a failure the dialog stays open and any boxes not yet updated keep their
                // earlier values.
                Logger.Error("FORM LOGIN SELECT FOLDER ERROR - " + ex.Message);
            }
        }

        private void advanceSettingButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.ADV_SYNC_SETUP);
        }


        private void advSyncBackButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.SIMPLE_SETUP);
        }

        private void advShareBackButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.ADV_SYNC_SETUP);
        }

        private void advSyncSlcButton_Click(object sender, EventArgs e)
        {
            // hide the tooltip so it does not block the folder selection
            try
            {
                SCSSettingControl.HideToolTip(sender);

                // The dialog is shared with the other select buttons, and the text box is passed
                // in alongside it.
                string path = SCSSettingControl.SelectFolder(textBoxAdvSyncPath, folderBrowserDialogSync);
                // An empty result leaves the box unchanged, as happens when the selection is
                // cancelled.
                if (!String.IsNullOrEmpty(path))
                {
                    textBoxAdvSyncPath.Text = path;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FORM LOGIN SELECT FOLDER ERROR - " + ex.Message);
            }
        }

        /// <summary>
        /// Every save and cancel path closes the dialog through this method.
        /// </summary>
        private void ClosePathSetting()
        {
            Close();
        }


        private void button1Cancel_Click(object sender, EventArgs e)
        {
            ClosePathSetting();
        }

        private void advSyncCancelButton_Click(object sender, EventArgs e)
        {
            ClosePathSetting();
        }

        private void advShareCancelButton_Click(object sender, EventArgs e)
        {
            ClosePathSetting();
        }

        private void advShareSlcButton_Click(object sender, EventArgs e)
        {
            // hide the tooltip so it does not block the folder selection
            try
            {
                SCSSettingControl.HideToolTip(sender);

                string path = SCSSettingControl.SelectFolder(textBoxAdvSharePath, folderBrowserDialogSync);
                if (!String.IsNullOrEmpty(path))
                {
                    textBoxAdvSharePath.Text = path;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FORM LOGIN SELECT FOLDER ERROR - " + ex.Message);
            }
        }

        private void advShareNextButton_Click(object sender, EventArgs e)
        {
            // If the check fails, nothing is written and the dialog stays on the shared page.
            if (SCSSettingControl.CheckSharedPath(textBoxAdvSharePath, textBoxAdvSyncPath))
            {
                // The sync path is set before the shared path, the same order button1Next_Click
                // uses.
                pathSelector.SetFolderPath(textBoxAdvSyncPath.Text);
                pathSelector.SetSharedPath(textBoxAdvSharePath.Text);

                ClosePathSetting();
            }
        }

        private void UseDefaultPath()
        {
            // Only the advanced boxes are reset, and the simple page's box keeps its text.
            string defPath = SCSSettingControl.GetDefaultSyncFolderPath();
            textBoxAdvSyncPath.Text = SCSSettingControl.GetSyncPath(defPath);
            textBoxAdvSharePath.Text = SCSSettingControl.GetSharedPath(defPath);
        }

        private void defaultPathButton_Click(object sender, EventArgs e)
        {
            UseDefaultPath();
        }

        #endregion

    }
}
