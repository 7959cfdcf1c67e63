/*
 * Shows a dialog with one row per failed sync item, giving its time, its path and an error text
 * derived from its retCode. The constructor builds the controls, sets the localized texts and
 * fonts, and then fills the list once from a snapshot. The list does not refresh afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MiteNia
{
    /// <summary>
    /// Lists the files that failed to sync (SCSFileHashList.sErrorFileList), newest first.
    /// </summary>
    public class SCSFormEventViewer : Form
    {
        private ListView listViewEvents;
        private ColumnHeader columnTime;
        private ColumnHeader columnPath;
        private ColumnHeader columnError;
        private Button closeButton;

        public SCSFormEventViewer()
        {
            // Must run before SetMessages and LoadEvents, because they write to the controls it
            // creates.
            InitializeComponent();

            try
            {
                SetMessages();
                this.Font = SystemFonts.MessageBoxFont;
                SCSUtilities.SetAllControlsFont(this);
                LoadEvents();
            }
            catch (Exception e)
            {
                // An error here, such as a missing message key making the Hashtable indexer return
                // null so that ToString throws, is logged, and the form still opens with whatever
                // was set up to that point.
                Logger.Error(string.Format("FORM EVENT VIEWER INIT ERROR - {0}", e.Message));
            }
        }

        private void SetMessages()
        {
            this.Text = MsgTable.MsgHash["MSG_SCSC_EVENT_TITLE"].ToString();
            columnTime.Text = MsgTable.MsgHash["MSG_SCSC_EVENT_COL_TIME"].ToString();
            columnPath.Text = MsgTable.MsgHash["MSG_SCSC_EVENT_COL_PATH"].ToString();
            columnError.Text = MsgTable.MsgHash["MSG_SCSC_EVENT_COL_ERROR"].ToString();
            closeButton.Text = MsgTable.MsgHash["MSG_SCSC_EVENT_BTN_CLOSE"].ToString();
        }

        private void LoadEvents()
        {
            // the sync threads keep writing the list, so work on a copy
            Hashtable errorList = (Hashtable)SCSFileHashList.sErrorFileList.Clone();
            foreach (KeyValuePair<string, DateTime> kv in SCSFileHashList.GetSortedListByValue(errorList))
            {
                // The sorted pairs supply the path and the time; the error entry itself is looked
                // up in the copy under the same path.
                SCSEventItem item = (SCSEventItem)errorList[kv.Key];
                listViewEvents.Items.Add(new ListViewItem(new string[] {
                    kv.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                    kv.Key,
                    SCSEventItem.EventRetCodeToMsg(item.retCode)
                }));
            }
        }

        #region Layout
        private void InitializeComponent()
        {
            this.listViewEvents = new ListView();
            this.columnTime = new ColumnHeader();
            this.columnPath = new ColumnHeader();
            this.columnError = new ColumnHeader();
            this.closeButton = new Button();
            this.SuspendLayout();
            // 
            // listViewEvents
            // 
            this.listViewEvents.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewEvents.Columns.AddRange(new ColumnHeader[] { this.columnTime, this.columnPath, this.columnError });
            this.listViewEvents.FullRowSelect = true;
            this.listViewEvents.Location = new Point(12, 12);
            this.listViewEvents.Name = "listViewEvents";
            this.listViewEvents.Size = new Size(660, 300);
            this.listViewEvents.TabIndex = 0;
            this.listViewEvents.View = View.Details;
            this.columnTime.Width = 150;
            this.columnPath.Width = 300;
            this.columnError.Width = 180;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.DialogResult = DialogResult.OK;
            this.closeButton.Location = new Point(572, 322);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(100, 27);
            this.closeButton.TabIndex = 1;
            // 
            // SCSFormEventViewer
            // 
            this.AcceptButton = this.closeButton;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(684, 361);
            this.Controls.Add(this.listViewEvents);
            this.Controls.Add(this.closeButton);
            this.MinimizeBox = false;
            this.Name = "SCSFormEventViewer";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
