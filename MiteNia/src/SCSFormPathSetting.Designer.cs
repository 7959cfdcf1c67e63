using MiteNia.Properties;
namespace MiteNia
{
	partial class SCSFormPathSetting 
	{
		System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SCSFormPathSetting));
            this.pictureBoxLogin = new System.Windows.Forms.PictureBox();
            this.folderBrowserDialogSync = new System.Windows.Forms.FolderBrowserDialog();
            this.wizardPageCtrl = new WizardPages();
            this.tab1 = new System.Windows.Forms.TabPage();
            this.advanceSettingButton = new System.Windows.Forms.Button();
            this.groupBoxFolder = new System.Windows.Forms.GroupBox();
            this.textBoxFolderPath = new System.Windows.Forms.TextBox();
            this.buttonSlctFolder = new System.Windows.Forms.Button();
            this.button1Cancel = new System.Windows.Forms.Button();
            this.button1Next = new System.Windows.Forms.Button();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.advSyncGroup = new System.Windows.Forms.GroupBox();
            this.defaultPathButton = new System.Windows.Forms.Button();
            this.textBoxAdvSyncPath = new System.Windows.Forms.TextBox();
            this.advSyncSlcButton = new System.Windows.Forms.Button();
            this.advSyncCancelButton = new System.Windows.Forms.Button();
            this.advSyncNextButton = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.warningLabel = new System.Windows.Forms.Label();
            this.advSharedGroup = new System.Windows.Forms.GroupBox();
            this.textBoxAdvSharePath = new System.Windows.Forms.TextBox();
            this.advShareSlcButton = new System.Windows.Forms.Button();
            this.advShareCancelButton = new System.Windows.Forms.Button();
            this.advShareNextButton = new System.Windows.Forms.Button();
            this.advShareBackButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogin)).BeginInit();
            this.wizardPageCtrl.SuspendLayout();
            this.tab1.SuspendLayout();
            this.groupBoxFolder.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.advSyncGroup.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.advSharedGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBoxLogin
            // 
            this.pictureBoxLogin.Image = global::MiteNia.Properties.Resources.ObbeTor;
            this.pictureBoxLogin.Location = new System.Drawing.Point(10, 13);
            this.pictureBoxLogin.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBoxLogin.Name = "pictureBoxLogin";
            this.pictureBoxLogin.Size = new System.Drawing.Size(129, 251);
            this.pictureBoxLogin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxLogin.TabIndex = 14;
            this.pictureBoxLogin.TabStop = false;
            // 
            // wizardPageCtrl
            // 
            this.wizardPageCtrl.Controls.Add(this.tab1);
            this.wizardPageCtrl.Controls.Add(this.tabPage1);
            this.wizardPageCtrl.Controls.Add(this.tabPage2);
            this.wizardPageCtrl.Location = new System.Drawing.Point(145, 12);
            this.wizardPageCtrl.Name = "wizardPageCtrl";
            this.wizardPageCtrl.SelectedIndex = 0;
            this.wizardPageCtrl.Size = new System.Drawing.Size(323, 280);
            this.wizardPageCtrl.TabIndex = 15;
            this.wizardPageCtrl.TabStop = false;
            // 
            // tab1
            // 
            this.tab1.Controls.Add(this.advanceSettingButton);
            this.tab1.Controls.Add(this.groupBoxFolder);
            this.tab1.Controls.Add(this.button1Cancel);
            this.tab1.Controls.Add(this.button1Next);
            this.tab1.Location = new System.Drawing.Point(4, 22);
            this.tab1.Name = "tab1";
            this.tab1.Padding = new System.Windows.Forms.Padding(3);
            this.tab1.Size = new System.Drawing.Size(315, 254);
            this.tab1.TabIndex = 0;
            this.tab1.Text = "1";
            this.tab1.UseVisualStyleBackColor = true;
            // 
            // advanceSettingButton
            // 
            this.advanceSettingButton.Location = new System.Drawing.Point(222, 170);
            this.advanceSettingButton.Name = "advanceSettingButton";
            this.advanceSettingButton.Size = new System.Drawing.Size(87, 27);
            this.advanceSettingButton.TabIndex = 21;
            this.advanceSettingButton.Text = "button1";
            this.advanceSettingButton.UseVisualStyleBackColor = true;
            this.advanceSettingButton.Click += new System.EventHandler(this.advanceSettingButton_Click);
            // 
            // groupBoxFolder
            // 
            this.groupBoxFolder.Controls.Add(this.textBoxFolderPath);
            this.groupBoxFolder.Controls.Add(this.buttonSlctFolder);
            this.groupBoxFolder.Location = new System.Drawing.Point(6, 6);
            this.groupBoxFolder.Name = "groupBoxFolder";
            this.groupBoxFolder.Size = new System.Drawing.Size(303, 106);
            this.groupBoxFolder.TabIndex = 20;
            this.groupBoxFolder.TabStop = false;
            this.groupBoxFolder.Text = "Sync Folder";
            // 
            // textBoxFolderPath
            // 
            this.textBoxFolderPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxFolderPath.Enabled = false;
            this.textBoxFolderPath.Location = new System.Drawing.Point(13, 28);
            this.textBoxFolderPath.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxFolderPath.Name = "textBoxFolderPath";
            this.textBoxFolderPath.Size = new System.Drawing.Size(274, 22);
            this.textBoxFolderPath.TabIndex = 20;
            // 
            // buttonSlctFolder
            // 
            this.buttonSlctFolder.Location = new System.Drawing.Point(13, 60);
            this.buttonSlctFolder.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSlctFolder.Name = "buttonSlctFolder";
            this.buttonSlctFolder.Size = new System.Drawing.Size(83, 30);
            this.buttonSlctFolder.TabIndex = 21;
            this.buttonSlctFolder.Text = "Select...";
            this.buttonSlctFolder.UseVisualStyleBackColor = true;
            this.buttonSlctFolder.Click += new System.EventHandler(this.buttonSlctFolder_Click);
            // 
            // button1Cancel
            // 
            this.button1Cancel.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1Cancel.Location = new System.Drawing.Point(224, 219);
            this.button1Cancel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button1Cancel.Name = "button1Cancel";
            this.button1Cancel.Size = new System.Drawing.Size(85, 27);
            this.button1Cancel.TabIndex = 17;
            this.button1Cancel.Text = "Cancel";
            this.button1Cancel.UseVisualStyleBackColor = true;
            this.button1Cancel.Click += new System.EventHandler(this.button1Cancel_Click);
            // 
            // button1Next
            // 
            this.button1Next.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1Next.Location = new System.Drawing.Point(133, 219);
            this.button1Next.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button1Next.Name = "button1Next";
            this.button1Next.Size = new System.Drawing.Size(85, 27);
            this.button1Next.TabIndex = 16;
            this.button1Next.Text = "Next >";
            this.button1Next.UseVisualStyleBackColor = true;
            this.button1Next.Click += new System.EventHandler(this.button1Next_Click);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.advSyncGroup);
            this.tabPage1.Controls.Add(this.advSyncCancelButton);
            this.tabPage1.Controls.Add(this.advSyncNextButton);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(315, 254);
            this.tabPage1.TabIndex = 5;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // advSyncGroup
            // 
            this.advSyncGroup.Controls.Add(this.defaultPathButton);
            this.advSyncGroup.Controls.Add(this.textBoxAdvSyncPath);
            this.advSyncGroup.Controls.Add(this.advSyncSlcButton);
            this.advSyncGroup.Location = new System.Drawing.Point(6, 6);
            this.advSyncGroup.Name = "advSyncGroup";
            this.advSyncGroup.Size = new System.Drawing.Size(303, 106);
            this.advSyncGroup.TabIndex = 26;
            this.advSyncGroup.TabStop = false;
            this.advSyncGroup.Text = "Sync Folder";
            // 
            // defaultPathButton
            // 
            this.defaultPathButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.defaultPathButton.Location = new System.Drawing.Point(168, 63);
            this.defaultPathButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.defaultPathButton.Name = "defaultPathButton";
            this.defaultPathButton.Size = new System.Drawing.Size(119, 27);
            this.defaultPathButton.TabIndex = 27;
            this.defaultPathButton.Text = "Default Path";
            this.defaultPathButton.UseVisualStyleBackColor = true;
            this.defaultPathButton.Click += new System.EventHandler(this.defaultPathButton_Click);
            // 
            // textBoxAdvSyncPath
            // 
            this.textBoxAdvSyncPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxAdvSyncPath.Enabled = false;
            this.textBoxAdvSyncPath.Location = new System.Drawing.Point(13, 28);
            this.textBoxAdvSyncPath.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdvSyncPath.Name = "textBoxAdvSyncPath";
            this.textBoxAdvSyncPath.Size = new System.Drawing.Size(274, 22);
            this.textBoxAdvSyncPath.TabIndex = 20;
            // 
            // advSyncSlcButton
            // 
            this.advSyncSlcButton.Location = new System.Drawing.Point(13, 60);
            this.advSyncSlcButton.Margin = new System.Windows.Forms.Padding(4);
            this.advSyncSlcButton.Name = "advSyncSlcButton";
            this.advSyncSlcButton.Size = new System.Drawing.Size(83, 30);
            this.advSyncSlcButton.TabIndex = 21;
            this.advSyncSlcButton.Text = "Select...";
            this.advSyncSlcButton.UseVisualStyleBackColor = true;
            this.advSyncSlcButton.Click += new System.EventHandler(this.advSyncSlcButton_Click);
            // 
            // advSyncCancelButton
            // 
            this.advSyncCancelButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advSyncCancelButton.Location = new System.Drawing.Point(222, 221);
            this.advSyncCancelButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.advSyncCancelButton.Name = "advSyncCancelButton";
            this.advSyncCancelButton.Size = new System.Drawing.Size(85, 27);
            this.advSyncCancelButton.TabIndex = 24;
            this.advSyncCancelButton.Text = "Cancel";
            this.advSyncCancelButton.UseVisualStyleBackColor = true;
            this.advSyncCancelButton.Click += new System.EventHandler(this.advSyncCancelButton_Click);
            // 
            // advSyncNextButton
            // 
            this.advSyncNextButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advSyncNextButton.Location = new System.Drawing.Point(131, 221);
            this.advSyncNextButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.advSyncNextButton.Name = "advSyncNextButton";
            this.advSyncNextButton.Size = new System.Drawing.Size(85, 27);
            this.advSyncNextButton.TabIndex = 23;
            this.advSyncNextButton.Text = "Next >";
            this.advSyncNextButton.UseVisualStyleBackColor = true;
            this.advSyncNextButton.Click += new System.EventHandler(this.advSyncNextButton_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.warningLabel);
            this.tabPage2.Controls.Add(this.advSharedGroup);
            this.tabPage2.Controls.Add(this.advShareCancelButton);
            this.tabPage2.Controls.Add(this.advShareNextButton);
            this.tabPage2.Controls.Add(this.advShareBackButton);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(315, 254);
            this.tabPage2.TabIndex = 6;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // warningLabel
            // 
            this.warningLabel.AutoSize = true;
            this.warningLabel.Font = new System.Drawing.Font("Microsoft JhengHei", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.warningLabel.Location = new System.Drawing.Point(16, 115);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(101, 17);
            this.warningLabel.TabIndex = 31;
            this.warningLabel.Text = "Warning: folder";
            // 
            // advSharedGroup
            // 
            this.advSharedGroup.Controls.Add(this.textBoxAdvSharePath);
            this.advSharedGroup.Controls.Add(this.advShareSlcButton);
            this.advSharedGroup.Location = new System.Drawing.Point(6, 6);
            this.advSharedGroup.Name = "advSharedGroup";
            this.advSharedGroup.Size = new System.Drawing.Size(303, 106);
            this.advSharedGroup.TabIndex = 30;
            this.advSharedGroup.TabStop = false;
            this.advSharedGroup.Text = "Sync Folder";
            // 
            // textBoxAdvSharePath
            // 
            this.textBoxAdvSharePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxAdvSharePath.Enabled = false;
            this.textBoxAdvSharePath.Location = new System.Drawing.Point(13, 28);
            this.textBoxAdvSharePath.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdvSharePath.Name = "textBoxAdvSharePath";
            this.textBoxAdvSharePath.Size = new System.Drawing.Size(274, 22);
            this.textBoxAdvSharePath.TabIndex = 20;
            // 
            // advShareSlcButton
            // 
            this.advShareSlcButton.Location = new System.Drawing.Point(13, 60);
            this.advShareSlcButton.Margin = new System.Windows.Forms.Padding(4);
            this.advShareSlcButton.Name = "advShareSlcButton";
            this.advShareSlcButton.Size = new System.Drawing.Size(83, 30);
            this.advShareSlcButton.TabIndex = 21;
            this.advShareSlcButton.Text = "Select...";
            this.advShareSlcButton.UseVisualStyleBackColor = true;
            this.advShareSlcButton.Click += new System.EventHandler(this.advShareSlcButton_Click);
            // 
            // advShareCancelButton
            // 
            this.advShareCancelButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advShareCancelButton.Location = new System.Drawing.Point(222, 221);
            this.advShareCancelButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.advShareCancelButton.Name = "advShareCancelButton";
            this.advShareCancelButton.Size = new System.Drawing.Size(85, 27);
            this.advShareCancelButton.TabIndex = 28;
            this.advShareCancelButton.Text = "Cancel";
            this.advShareCancelButton.UseVisualStyleBackColor = true;
            this.advShareCancelButton.Click += new System.EventHandler(this.advShareCancelButton_Click);
            // 
            // advShareNextButton
            // 
            this.advShareNextButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advShareNextButton.Location = new System.Drawing.Point(131, 221);
            this.advShareNextButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.advShareNextButton.Name = "advShareNextButton";
            this.advShareNextButton.Size = new System.Drawing.Size(85, 27);
            this.advShareNextButton.TabIndex = 27;
            this.advShareNextButton.Text = "Next >";
            this.advShareNextButton.UseVisualStyleBackColor = true;
            this.advShareNextButton.Click += new System.EventHandler(this.advShareNextButton_Click);
            // 
            // advShareBackButton
            // 
            this.advShareBackButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advShareBackButton.Location = new System.Drawing.Point(40, 221);
            this.advShareBackButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.advShareBackButton.Name = "advShareBackButton";
            this.advShareBackButton.Size = new System.Drawing.Size(85, 27);
            this.advShareBackButton.TabIndex = 29;
            this.advShareBackButton.Text = "< Back";
            this.advShareBackButton.UseVisualStyleBackColor = true;
            this.advShareBackButton.Click += new System.EventHandler(this.advShareBackButton_Click);
            // 
            // SCSFormPathSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new System.Drawing.Size(464, 268);
            this.Controls.Add(this.wizardPageCtrl);
            this.Controls.Add(this.pictureBoxLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SCSFormPathSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogin)).EndInit();
            this.wizardPageCtrl.ResumeLayout(false);
            this.tab1.ResumeLayout(false);
            this.groupBoxFolder.ResumeLayout(false);
            this.groupBoxFolder.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.advSyncGroup.ResumeLayout(false);
            this.advSyncGroup.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.advSharedGroup.ResumeLayout(false);
            this.advSharedGroup.PerformLayout();
            this.ResumeLayout(false);

		}

		private System.Windows.Forms.PictureBox pictureBoxLogin;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button advShareCancelButton;
		private System.Windows.Forms.Button advShareNextButton;
		private System.Windows.Forms.Button advShareBackButton;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Button advSyncCancelButton;
		private System.Windows.Forms.Button advSyncNextButton;
		private System.Windows.Forms.TabPage tab1;
		private System.Windows.Forms.Button advanceSettingButton;
		private System.Windows.Forms.GroupBox groupBoxFolder;
		private System.Windows.Forms.TextBox textBoxFolderPath;
		private System.Windows.Forms.Button buttonSlctFolder;
		private System.Windows.Forms.Button button1Cancel;
		private System.Windows.Forms.Button button1Next;
		private WizardPages wizardPageCtrl;
		private System.Windows.Forms.GroupBox advSharedGroup;
        private System.Windows.Forms.TextBox textBoxAdvSharePath;
        private System.Windows.Forms.Button advShareSlcButton;
        private System.Windows.Forms.GroupBox advSyncGroup;
        private System.Windows.Forms.TextBox textBoxAdvSyncPath;
        private System.Windows.Forms.Button advSyncSlcButton;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogSync;
        private System.Windows.Forms.Button defaultPathButton;
        private System.Windows.Forms.Label warningLabel;
        private SCSPathSelector pathSelector;
	}
}
