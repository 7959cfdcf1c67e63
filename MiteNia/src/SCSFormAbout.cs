using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MiteNia
{
    public class SCSFormAbout : Form
    {
        private TableLayoutPanel tableLayoutPanel;
        private PictureBox logoPictureBox;
        private Label labelProductName;
        private Label labelCopyright;
        private Label labelVersion;
        private Panel buttonPanel;
        private Button okButton;
        private Button updateButton;
        private Panel updatePanel;
        private Label labelUpdateInfo;
        private PictureBox updatePictureBox;

        private System.ComponentModel.IContainer components = null;

        public SCSFormAbout(System.ComponentModel.IContainer container)
        {
            // Must run first, since SetMessages writes into the controls this creates.
            InitializeComponent();

            try
            {
                SetMessages();
                // The font is applied after the layout is built and the texts are set.
                this.Font = SystemFonts.MessageBoxFont;
                SCSUtilities.SetAllControlsFont(this);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("FORM ABOUT INIT ERROR - {0}", e.Message));
            }
        }
        /// <summary>
        /// One try covers all assignments, so a failing lookup stops the remaining ones; the error
        /// is logged and the texts already set stay.
        /// </summary>
        public void SetMessages()
        {
            try
            {
                this.Text = MsgTable.MsgHash["MSG_SCSC_MENU_ABOUT"].ToString();
                labelProductName.Text = MsgTable.MsgHash["MSG_SCSC_ABOUTBOX_PRODNAME"].ToString();
                // The version message is a format string whose {0} receives AssemblyVersion.
                labelVersion.Text = string.Format(MsgTable.MsgHash["MSG_SCSC_ABOUTBOX_VERSION"].ToString(), AssemblyVersion);
                labelCopyright.Text = this.AssemblyCopyright;
                okButton.Text = MsgTable.MsgHash["MSG_SCSC_ABOUTBOX_BTN_OK"].ToString();
                updateButton.Text = MsgTable.MsgHash["MSG_SCSC_ABOUTBOX_BTN_UPDATE"].ToString();
                labelUpdateInfo.Text = MsgTable.MsgHash["MSG_SCSC_UPDATER_CHECK"].ToString();
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Set Message of About Box ERROR - {0}", e.Message));
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Layout
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SCSFormAbout));
            this.tableLayoutPanel = new TableLayoutPanel();
            this.logoPictureBox = new PictureBox();
            this.labelCopyright = new Label();
            this.labelVersion = new Label();
            this.labelProductName = new Label();
            this.buttonPanel = new Panel();
            this.updateButton = new Button();
            this.okButton = new Button();
            this.updatePanel = new Panel();
            this.updatePictureBox = new PictureBox();
            this.labelUpdateInfo = new Label();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.updatePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updatePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.BackColor = Color.White;
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70F));
            this.tableLayoutPanel.Controls.Add(this.logoPictureBox, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.labelCopyright, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.labelVersion, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.labelProductName, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.buttonPanel, 1, 5);
            this.tableLayoutPanel.Controls.Add(this.updatePanel, 1, 2);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(9, 8);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 6;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel.Size = new Size(426, 256);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Dock = DockStyle.Fill;
            this.logoPictureBox.Image = Properties.Resources.ObbeTor;
            this.logoPictureBox.Location = new Point(3, 3);
            this.logoPictureBox.Name = "logoPictureBox";
            this.tableLayoutPanel.SetRowSpan(this.logoPictureBox, 6);
            this.logoPictureBox.Size = new Size(121, 250);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.logoPictureBox.TabIndex = 12;
            this.logoPictureBox.TabStop = false;
            // 
            // labelCopyright
            // 
            this.labelCopyright.Dock = DockStyle.Fill;
            this.labelCopyright.Font = new Font("PMingLiU", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.labelCopyright.ForeColor = SystemColors.ControlDarkDark;
            this.labelCopyright.Location = new Point(133, 90);
            this.labelCopyright.Margin = new Padding(6, 0, 3, 0);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new Size(290, 20);
            this.labelCopyright.TabIndex = 5;
            this.labelCopyright.Text = "Copyright";
            this.labelCopyright.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelVersion
            // 
            this.labelVersion.Dock = DockStyle.Fill;
            this.labelVersion.Font = new Font("PMingLiU", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.labelVersion.ForeColor = SystemColors.ControlDarkDark;
            this.labelVersion.Location = new Point(133, 50);
            this.labelVersion.Margin = new Padding(6, 0, 3, 0);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new Size(290, 20);
            this.labelVersion.TabIndex = 3;
            this.labelVersion.Text = "Version";
            this.labelVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelProductName
            // 
            this.labelProductName.Dock = DockStyle.Fill;
            this.labelProductName.Font = new Font("PMingLiU", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.labelProductName.ForeColor = Color.Black;
            this.labelProductName.Location = new Point(133, 0);
            this.labelProductName.Margin = new Padding(6, 0, 3, 0);
            this.labelProductName.Name = "labelProductName";
            this.labelProductName.Size = new Size(290, 50);
            this.labelProductName.TabIndex = 2;
            this.labelProductName.Text = "ObbeTor";
            this.labelProductName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.updateButton);
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Dock = DockStyle.Fill;
            this.buttonPanel.Location = new Point(130, 224);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new Size(293, 29);
            this.buttonPanel.TabIndex = 13;
            // 
            // updateButton
            // 
            this.updateButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.updateButton.BackColor = Color.Transparent;
            this.updateButton.DialogResult = DialogResult.Cancel;
            this.updateButton.Location = new Point(114, 2);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new Size(85, 27);
            this.updateButton.TabIndex = 3;
            this.updateButton.Text = "&Update";
            this.updateButton.UseVisualStyleBackColor = false;
            this.updateButton.Visible = false;
            this.updateButton.Click += new EventHandler(this.updateButton_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.BackColor = Color.Transparent;
            this.okButton.DialogResult = DialogResult.Cancel;
            this.okButton.Location = new Point(205, 2);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(85, 27);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // updatePanel
            // 
            this.updatePanel.Controls.Add(this.updatePictureBox);
            this.updatePanel.Controls.Add(this.labelUpdateInfo);
            this.updatePanel.Dock = DockStyle.Fill;
            this.updatePanel.Location = new Point(133, 70);
            this.updatePanel.Margin = new Padding(6, 0, 3, 0);
            this.updatePanel.Name = "updatePanel";
            this.updatePanel.Size = new Size(290, 20);
            this.updatePanel.TabIndex = 14;
            // 
            // updatePictureBox
            // 
            this.updatePictureBox.Dock = DockStyle.Left;
            this.updatePictureBox.Image = Properties.Resources.AJAX_LOADER;
            this.updatePictureBox.Location = new Point(0, 0);
            this.updatePictureBox.Name = "updatePictureBox";
            this.updatePictureBox.Size = new Size(20, 20);
            this.updatePictureBox.TabIndex = 7;
            this.updatePictureBox.TabStop = false;
            // 
            // labelUpdateInfo
            // 
            this.labelUpdateInfo.Dock = DockStyle.Right;
            this.labelUpdateInfo.Font = new Font("PMingLiU", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(136)));
            this.labelUpdateInfo.ForeColor = SystemColors.ControlDarkDark;
            this.labelUpdateInfo.Location = new Point(23, 0);
            this.labelUpdateInfo.Margin = new Padding(0);
            this.labelUpdateInfo.Name = "labelUpdateInfo";
            this.labelUpdateInfo.Size = new Size(267, 20);
            this.labelUpdateInfo.TabIndex = 6;
            this.labelUpdateInfo.Text = "Update Information";
            this.labelUpdateInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // SCSFormAbout
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(444, 272);
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SCSFormAbout";
            this.Padding = new Padding(9, 8, 9, 8);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ObbeTor";
            this.FormClosing += new FormClosingEventHandler(this.SCSAboutBox_FormClosing);
            this.VisibleChanged += new EventHandler(this.SCSAboutBox_VisibleChanged);
            this.tableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.updatePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.updatePictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region AssemblyInfo
        /// <summary>
        /// Falls back to the executable's file name without extension when there is no title
        /// attribute or its title is empty.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Full four-part version string of the executing assembly, such as 1.2.3.4.
        /// </summary>
        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion
        #region EventHandler
        /// <summary>
        /// Fires on both show and hide; only on show are texts refreshed and a new SCSUpdater
        /// started with the update server setting, product and version, reporting back through
        /// UpdateAction and EndAction.
        /// </summary>
        private void SCSAboutBox_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                SetMessages();
                SCSUpdater su = new SCSUpdater();
                su.RunUpdater(new SCSUpdaterInfo(SCSUpdaterType.CHECK, Properties.Settings.Default.SCSC_UPDATE_SERVER, this.AssemblyProduct, this.AssemblyVersion, UpdateAction, EndAction));
            }
        }
        /// <summary>
        /// Hiding and then cancelling keeps this instance alive for later shows; only a Windows
        /// shutdown lets the close go through.
        /// </summary>
        private void SCSAboutBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Hide();
            // if OS is shutting down, we should let it shut down
            if (e.CloseReason != CloseReason.WindowsShutDown) e.Cancel = true;
        }
        /// <summary>
        /// The button is shown only after a check reported NEW, and this starts a separate updater
        /// run.
        /// </summary>
        private void updateButton_Click(object sender, EventArgs e)
        {
            SCSUpdater su = new SCSUpdater();
            su.StartUpdater();
        }
        /// <summary>
        /// Setting Visible to false raises VisibleChanged, but no check starts because the form is
        /// no longer visible.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.Visible = false;
        }
        #endregion
        #region Updater
        /// <summary>
        /// Called by the updater, possibly off the UI thread, so each change goes through
        /// SetControlPropertyThreadSafe by property name; docking the label right leaves the left
        /// side for the loading image.
        /// </summary>
        public void UpdateAction(SCSUpdaterStatus status, double percent)
        {
            SCSUtilities.SetControlPropertyThreadSafe(updateButton, "Visible", false);
            SCSUtilities.SetControlPropertyThreadSafe(labelUpdateInfo, "Text", MsgTable.MsgHash["MSG_SCSC_UPDATER_CHECK"].ToString());
            SCSUtilities.SetControlPropertyThreadSafe(labelUpdateInfo, "Dock", DockStyle.Right);
            SCSUtilities.SetControlPropertyThreadSafe(updatePictureBox, "Visible", true);
        }
        /// <summary>
        /// The NONE message is the default, so any code other than NEW or ERROR also shows it.
        /// </summary>
        public void EndAction(SCSUpdaterStatus status, SCSUpdaterRetCode retCode)
        {
            string resultMsg = MsgTable.MsgHash["MSG_SCSC_UPDATER_NONE"].ToString();
            if (retCode == SCSUpdaterRetCode.NEW)
            {
                resultMsg = MsgTable.MsgHash["MSG_SCSC_UPDATER_NEW"].ToString();
            }
            else if (retCode == SCSUpdaterRetCode.NONE)
            {
                resultMsg = MsgTable.MsgHash["MSG_SCSC_UPDATER_NONE"].ToString();
            }
            else if (retCode == SCSUpdaterRetCode.ERROR)
            {
                resultMsg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR_CHECK"].ToString();
            }

            // The update button appears only for NEW; docking the label to Fill lets the message
            // take the whole row once the loading image is hidden.
            SCSUtilities.SetControlPropertyThreadSafe(updateButton, "Visible", (retCode == SCSUpdaterRetCode.NEW));
            SCSUtilities.SetControlPropertyThreadSafe(labelUpdateInfo, "Text", resultMsg);
            SCSUtilities.SetControlPropertyThreadSafe(labelUpdateInfo, "Dock", DockStyle.Fill);
            SCSUtilities.SetControlPropertyThreadSafe(updatePictureBox, "Visible", false);
        }
        #endregion
    }
}
