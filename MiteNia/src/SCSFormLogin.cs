/*
 * Runs a sign-in wizard in a fixed dialog. The user picks a local sync folder, or separate sync
 * and shared paths on two advanced pages, then enters a server URL with optional proxy settings,
 * then logs in with an account and password. Each page is a tab of wizardPageCtrl, chosen by
 * casting a WizardPage value to a tab index. Every page change runs SetDefaultPageItems, which
 * focuses fields and, on the login page, starts a background server-version check. LoginClick
 * validates input on the UI thread, pauses sync, saves the folder paths and hands URL, account and
 * password to loginWorker. The worker sets the static SCSFormSettings.isLogined flag, and its
 * completed handler reads it to show the finish page or refocus a field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using MiteNia.Properties;
using System.IO;
namespace MiteNia
{
    /// <summary>
    /// Keeps its wizard state in its controls and two background workers. The login result and the
    /// last server version pass through static fields, so they outlive any single instance of the
    /// form.
    /// </summary>
    public class SCSFormLogin : Form
    {
        /// <summary>
        /// Members map by position to tab indices in wizardPageCtrl; PROXY (4) and the ADV pages
        /// (5, 6) come after FINISH because their tabs were added after tabPage4.
        /// </summary>
        public enum WizardPage
        {
            /// <summary>
            /// Index 0, tab1: the simple folder page, which can branch to ADV_PATH through the
            /// advanced button.
            /// </summary>
            SYNC_FOLDER,
            SERVER_URL,
            LOGIN,
            /// <summary>
            /// Index 3, tabPage4: the finish page. Within this form it is selected only by
            /// loginWorker_RunWorkerCompleted after a successful login, and its Back returns to
            /// LOGIN.
            /// </summary>
            FINISH,
            /// <summary>
            /// Index 4, tab5: reached only from the proxy link on the server page. Its Cancel
            /// always returns to SERVER_URL, and its Save does so only when saving succeeds.
            /// </summary>
            PROXY,
            /// <summary>
            /// Index 5, tabPage1: its Back goes to SYNC_FOLDER and its Next to ADV_SHARE_PATH.
            /// </summary>
            ADV_PATH,
            /// <summary>
            /// Index 6, tabPage2: its Next leads to SERVER_URL only when CheckSharedPath passes.
            /// </summary>
            ADV_SHARE_PATH
        }

        /// <summary>
        /// Stored in pictureBoxCheck.Tag to record the state of the server check; the hover handler
        /// reads it back to choose the tooltip text.
        /// </summary>
        private enum CheckResultType
        {
            OK,
            ERROR,
            /// <summary>
            /// Set in the constructor and again each time a new check starts, so the Tag has a
            /// value before the first hover.
            /// </summary>
            LOADING
        }

        /// <summary>
        /// Static, so the last version reported is shared by every instance of this form.
        /// </summary>
        static string sServerVersionString = "";

        private PictureBox pictureBoxLogin;
        /// <summary>
        /// One tooltip instance serves both hover handlers; each SetToolTip call replaces the text
        /// for that control.
        /// </summary>
        private ToolTip toolTip = new ToolTip();

        #region "Designer"
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The order in which tabs are added to this control defines what each WizardPage value
        /// selects.
        /// </summary>
        private WizardPages wizardPageCtrl;
        private TabPage tab1;
        private TabPage tab2;
        private Button button2Cancel;
        private Button button2Next;
        private Button button2Back;
        private TabPage tab3;
        private Button button1Cancel;
        private Button button1Next;
        private Button button3Cancel;
        private Button button3Login;
        private Button button3Back;
        private TabPage tabPage4;
        private GroupBox groupBoxFolder;
        /// <summary>
        /// Disabled, so only the folder dialog, the constructor and ResetAccount fill it. It is the
        /// source from which the advanced paths are derived.
        /// </summary>
        private TextBox textBoxFolderPath;
        private Button buttonSlctFolder;
        private GroupBox groupBoxServer;
        private Label labelURL;
        private TextBox textBoxURL;
        private GroupBox groupBoxAuth;
        private Label labelAccount;
        private TextBox textBoxPwd;
        private TextBox textBoxAccount;
        private Label labelPassword;
        private PictureBox pictureBoxLoading;
        private Button button4End;
        private Button button4Sync;
        private Button button4Back;
        private FolderBrowserDialog folderBrowserDialogSync;
        private Label labelLoginMessage;
        private Label labelWelcome;
        private TabPage tab5;
        private GroupBox groupBoxProxy;
        private ComboBox comboBoxProxySetup;
        private ComboBox comboBoxProxyType;
        private TextBox textBoxProxyPort;
        private TextBox textBoxProxyPassword;
        private CheckBox checkBoxProxyAuth;
        private TextBox textBoxProxyUsername;
        private TextBox textBoxProxyAddress;
        private Button buttonProxyCancel;
        private Button buttonProxySave;
        private Panel panelProxy;
        private LinkLabel linkLabelProxy;
        private Label labelDescText;
        private LinkLabel linkLabelReadme;
        private Panel panelServer;
        private Label labelServer;
        private LinkLabel linkLabelURL;
        /// <summary>
        /// Shows the loader, OK or error image, and its Tag holds the matching CheckResultType so
        /// the image and the hover text stay in step.
        /// </summary>
        private PictureBox pictureBoxCheck;
        private Button advanceSettingButton;
        private TabPage tabPage1;
        private GroupBox advSyncGroup;
        /// <summary>
        /// Together with textBoxAdvSharePath, this holds the values LoginClick actually saves,
        /// whichever page the user used to choose them.
        /// </summary>
        private TextBox textBoxAdvSyncPath;
        private Button advSyncSlcButton;
        private Button advSyncCancelButton;
        private Button advSyncNextButton;
        private TabPage tabPage2;
        private Button advShareCancelButton;
        private Button advShareNextButton;
        private Button advShareBackButton;
        private GroupBox advSharedGroup;
        private TextBox textBoxAdvSharePath;
        private Button advShareSlcButton;
        private Label warningLabel;
        private Button defaultPathButton;
        private Button advSyncPrevButton;
        /// <summary>
        /// Declared with the control fields, but the constructor creates and wires it after
        /// InitializeComponent.
        /// </summary>
        private BackgroundWorker loginWorker;
        private BackgroundWorker checkServerWorker;

        /// <summary>
        /// The null check covers a components container that was never created; base.Dispose then
        /// disposes the form's child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the seven tab pages in the order that WizardPage relies on and wires every
        /// control event to the handlers below. The constructor overwrites most of the Text values
        /// set here with localized strings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SCSFormLogin));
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
            this.tab2 = new System.Windows.Forms.TabPage();
            this.groupBoxServer = new System.Windows.Forms.GroupBox();
            this.panelProxy = new System.Windows.Forms.Panel();
            this.linkLabelProxy = new System.Windows.Forms.LinkLabel();
            this.labelURL = new System.Windows.Forms.Label();
            this.textBoxURL = new System.Windows.Forms.TextBox();
            this.button2Cancel = new System.Windows.Forms.Button();
            this.button2Next = new System.Windows.Forms.Button();
            this.button2Back = new System.Windows.Forms.Button();
            this.tab3 = new System.Windows.Forms.TabPage();
            this.pictureBoxLoading = new System.Windows.Forms.PictureBox();
            this.groupBoxAuth = new System.Windows.Forms.GroupBox();
            this.panelServer = new System.Windows.Forms.Panel();
            this.pictureBoxCheck = new System.Windows.Forms.PictureBox();
            this.linkLabelURL = new System.Windows.Forms.LinkLabel();
            this.labelServer = new System.Windows.Forms.Label();
            this.labelAccount = new System.Windows.Forms.Label();
            this.textBoxPwd = new System.Windows.Forms.TextBox();
            this.textBoxAccount = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.button3Cancel = new System.Windows.Forms.Button();
            this.button3Login = new System.Windows.Forms.Button();
            this.button3Back = new System.Windows.Forms.Button();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.linkLabelReadme = new System.Windows.Forms.LinkLabel();
            this.labelDescText = new System.Windows.Forms.Label();
            this.labelWelcome = new System.Windows.Forms.Label();
            this.labelLoginMessage = new System.Windows.Forms.Label();
            this.button4End = new System.Windows.Forms.Button();
            this.button4Sync = new System.Windows.Forms.Button();
            this.button4Back = new System.Windows.Forms.Button();
            this.tab5 = new System.Windows.Forms.TabPage();
            this.buttonProxySave = new System.Windows.Forms.Button();
            this.buttonProxyCancel = new System.Windows.Forms.Button();
            this.groupBoxProxy = new System.Windows.Forms.GroupBox();
            this.comboBoxProxySetup = new System.Windows.Forms.ComboBox();
            this.comboBoxProxyType = new System.Windows.Forms.ComboBox();
            this.textBoxProxyPort = new System.Windows.Forms.TextBox();
            this.textBoxProxyPassword = new System.Windows.Forms.TextBox();
            this.checkBoxProxyAuth = new System.Windows.Forms.CheckBox();
            this.textBoxProxyUsername = new System.Windows.Forms.TextBox();
            this.textBoxProxyAddress = new System.Windows.Forms.TextBox();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.advSyncPrevButton = new System.Windows.Forms.Button();
            this.advSyncCancelButton = new System.Windows.Forms.Button();
            this.advSyncNextButton = new System.Windows.Forms.Button();
            this.advSyncGroup = new System.Windows.Forms.GroupBox();
            this.defaultPathButton = new System.Windows.Forms.Button();
            this.textBoxAdvSyncPath = new System.Windows.Forms.TextBox();
            this.advSyncSlcButton = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.warningLabel = new System.Windows.Forms.Label();
            this.advShareCancelButton = new System.Windows.Forms.Button();
            this.advShareNextButton = new System.Windows.Forms.Button();
            this.advShareBackButton = new System.Windows.Forms.Button();
            this.advSharedGroup = new System.Windows.Forms.GroupBox();
            this.textBoxAdvSharePath = new System.Windows.Forms.TextBox();
            this.advShareSlcButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogin)).BeginInit();
            this.wizardPageCtrl.SuspendLayout();
            this.tab1.SuspendLayout();
            this.groupBoxFolder.SuspendLayout();
            this.tab2.SuspendLayout();
            this.groupBoxServer.SuspendLayout();
            this.panelProxy.SuspendLayout();
            this.tab3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            this.groupBoxAuth.SuspendLayout();
            this.panelServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheck)).BeginInit();
            this.tabPage4.SuspendLayout();
            this.tab5.SuspendLayout();
            this.groupBoxProxy.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.advSyncGroup.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.advSharedGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBoxLogin
            // 
            this.pictureBoxLogin.Image = global::MiteNia.Properties.Resources.ObbeTor;
            this.pictureBoxLogin.Location = new System.Drawing.Point(12, 12);
            this.pictureBoxLogin.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBoxLogin.Name = "pictureBoxLogin";
            this.pictureBoxLogin.Size = new System.Drawing.Size(129, 268);
            this.pictureBoxLogin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxLogin.TabIndex = 12;
            this.pictureBoxLogin.TabStop = false;
            // 
            // wizardPageCtrl
            // 
            this.wizardPageCtrl.Controls.Add(this.tab1);
            this.wizardPageCtrl.Controls.Add(this.tab2);
            this.wizardPageCtrl.Controls.Add(this.tab3);
            this.wizardPageCtrl.Controls.Add(this.tabPage4);
            this.wizardPageCtrl.Controls.Add(this.tab5);
            this.wizardPageCtrl.Controls.Add(this.tabPage1);
            this.wizardPageCtrl.Controls.Add(this.tabPage2);
            this.wizardPageCtrl.Location = new System.Drawing.Point(147, 0);
            this.wizardPageCtrl.Name = "wizardPageCtrl";
            this.wizardPageCtrl.SelectedIndex = 0;
            this.wizardPageCtrl.Size = new System.Drawing.Size(380, 280);
            this.wizardPageCtrl.TabIndex = 13;
            this.wizardPageCtrl.TabStop = false;
            this.wizardPageCtrl.SelectedIndexChanged += new System.EventHandler(this.wizardPageCtrl_SelectedIndexChanged);
            // 
            // tab1
            // 
            this.tab1.Controls.Add(this.advanceSettingButton);
            this.tab1.Controls.Add(this.groupBoxFolder);
            this.tab1.Controls.Add(this.button1Cancel);
            this.tab1.Controls.Add(this.button1Next);
            this.tab1.Location = new System.Drawing.Point(4, 25);
            this.tab1.Name = "tab1";
            this.tab1.Padding = new System.Windows.Forms.Padding(3);
            this.tab1.Size = new System.Drawing.Size(372, 251);
            this.tab1.TabIndex = 0;
            this.tab1.Text = "1";
            this.tab1.UseVisualStyleBackColor = true;
            // 
            // advanceSettingButton
            // 
            this.advanceSettingButton.Location = new System.Drawing.Point(220, 172);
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
            this.groupBoxFolder.Location = new System.Drawing.Point(6, 1);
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
            this.textBoxFolderPath.Size = new System.Drawing.Size(274, 23);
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
            this.button1Cancel.Location = new System.Drawing.Point(222, 221);
            this.button1Cancel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button1Cancel.Name = "button1Cancel";
            this.button1Cancel.Size = new System.Drawing.Size(85, 27);
            this.button1Cancel.TabIndex = 17;
            this.button1Cancel.Text = "Cancel";
            this.button1Cancel.UseVisualStyleBackColor = true;
            this.button1Cancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // button1Next
            // 
            this.button1Next.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1Next.Location = new System.Drawing.Point(131, 221);
            this.button1Next.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button1Next.Name = "button1Next";
            this.button1Next.Size = new System.Drawing.Size(85, 27);
            this.button1Next.TabIndex = 16;
            this.button1Next.Text = "Next >";
            this.button1Next.UseVisualStyleBackColor = true;
            this.button1Next.Click += new System.EventHandler(this.button1Next_Click);
            // 
            // tab2
            // 
            this.tab2.Controls.Add(this.groupBoxServer);
            this.tab2.Controls.Add(this.button2Cancel);
            this.tab2.Controls.Add(this.button2Next);
            this.tab2.Controls.Add(this.button2Back);
            this.tab2.Location = new System.Drawing.Point(4, 25);
            this.tab2.Name = "tab2";
            this.tab2.Padding = new System.Windows.Forms.Padding(3);
            this.tab2.Size = new System.Drawing.Size(372, 251);
            this.tab2.TabIndex = 1;
            this.tab2.Text = "2";
            this.tab2.UseVisualStyleBackColor = true;
            // 
            // groupBoxServer
            // 
            this.groupBoxServer.Controls.Add(this.panelProxy);
            this.groupBoxServer.Controls.Add(this.labelURL);
            this.groupBoxServer.Controls.Add(this.textBoxURL);
            this.groupBoxServer.Location = new System.Drawing.Point(6, 1);
            this.groupBoxServer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBoxServer.Name = "groupBoxServer";
            this.groupBoxServer.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBoxServer.Size = new System.Drawing.Size(303, 119);
            this.groupBoxServer.TabIndex = 15;
            this.groupBoxServer.TabStop = false;
            this.groupBoxServer.Text = "Server Connection";
            // 
            // panelProxy
            // 
            this.panelProxy.Controls.Add(this.linkLabelProxy);
            this.panelProxy.Location = new System.Drawing.Point(15, 79);
            this.panelProxy.Name = "panelProxy";
            this.panelProxy.Size = new System.Drawing.Size(277, 23);
            this.panelProxy.TabIndex = 7;
            // 
            // linkLabelProxy
            // 
            this.linkLabelProxy.AutoSize = true;
            this.linkLabelProxy.Dock = System.Windows.Forms.DockStyle.Right;
            this.linkLabelProxy.Location = new System.Drawing.Point(206, 0);
            this.linkLabelProxy.Name = "linkLabelProxy";
            this.linkLabelProxy.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.linkLabelProxy.Size = new System.Drawing.Size(84, 16);
            this.linkLabelProxy.TabIndex = 2;
            this.linkLabelProxy.TabStop = true;
            this.linkLabelProxy.Text = "Proxy Setup...";
            this.linkLabelProxy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelProxy_LinkClicked);
            // 
            // labelURL
            // 
            this.labelURL.AutoSize = true;
            this.labelURL.Location = new System.Drawing.Point(12, 28);
            this.labelURL.Name = "labelURL";
            this.labelURL.Size = new System.Drawing.Size(131, 16);
            this.labelURL.TabIndex = 5;
            this.labelURL.Text = "ObbeTor Server URL";
            // 
            // textBoxURL
            // 
            this.textBoxURL.Location = new System.Drawing.Point(12, 48);
            this.textBoxURL.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.textBoxURL.Name = "textBoxURL";
            this.textBoxURL.Size = new System.Drawing.Size(280, 23);
            this.textBoxURL.TabIndex = 0;
            this.textBoxURL.Tag = "";
            this.textBoxURL.Text = "https://yourdomain:port";
            this.textBoxURL.Enter += new System.EventHandler(this.textBox_Enter);
            this.textBoxURL.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxURL.Leave += new System.EventHandler(this.textBox_Leave);
            this.textBoxURL.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseDown);
            this.textBoxURL.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseUp);
            // 
            // button2Cancel
            // 
            this.button2Cancel.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2Cancel.Location = new System.Drawing.Point(222, 221);
            this.button2Cancel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button2Cancel.Name = "button2Cancel";
            this.button2Cancel.Size = new System.Drawing.Size(85, 27);
            this.button2Cancel.TabIndex = 3;
            this.button2Cancel.Text = "Cancel";
            this.button2Cancel.UseVisualStyleBackColor = true;
            this.button2Cancel.Click += new System.EventHandler(this.button2Cancel_Click);
            // 
            // button2Next
            // 
            this.button2Next.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2Next.Location = new System.Drawing.Point(131, 221);
            this.button2Next.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button2Next.Name = "button2Next";
            this.button2Next.Size = new System.Drawing.Size(85, 27);
            this.button2Next.TabIndex = 2;
            this.button2Next.Text = "Next >";
            this.button2Next.UseVisualStyleBackColor = true;
            this.button2Next.Click += new System.EventHandler(this.button2Next_Click);
            // 
            // button2Back
            // 
            this.button2Back.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2Back.Location = new System.Drawing.Point(40, 221);
            this.button2Back.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button2Back.Name = "button2Back";
            this.button2Back.Size = new System.Drawing.Size(85, 27);
            this.button2Back.TabIndex = 4;
            this.button2Back.Text = "< Back";
            this.button2Back.UseVisualStyleBackColor = true;
            this.button2Back.Click += new System.EventHandler(this.button2Back_Click);
            // 
            // tab3
            // 
            this.tab3.Controls.Add(this.pictureBoxLoading);
            this.tab3.Controls.Add(this.groupBoxAuth);
            this.tab3.Controls.Add(this.button3Cancel);
            this.tab3.Controls.Add(this.button3Login);
            this.tab3.Controls.Add(this.button3Back);
            this.tab3.Location = new System.Drawing.Point(4, 25);
            this.tab3.Name = "tab3";
            this.tab3.Padding = new System.Windows.Forms.Padding(3);
            this.tab3.Size = new System.Drawing.Size(372, 251);
            this.tab3.TabIndex = 2;
            this.tab3.Text = "3";
            this.tab3.UseVisualStyleBackColor = true;
            // 
            // pictureBoxLoading
            // 
            this.pictureBoxLoading.Image = global::MiteNia.Properties.Resources.AJAX_LOADER;
            this.pictureBoxLoading.Location = new System.Drawing.Point(19, 227);
            this.pictureBoxLoading.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxLoading.TabIndex = 19;
            this.pictureBoxLoading.TabStop = false;
            this.pictureBoxLoading.Visible = false;
            // 
            // groupBoxAuth
            // 
            this.groupBoxAuth.Controls.Add(this.panelServer);
            this.groupBoxAuth.Controls.Add(this.labelAccount);
            this.groupBoxAuth.Controls.Add(this.textBoxPwd);
            this.groupBoxAuth.Controls.Add(this.textBoxAccount);
            this.groupBoxAuth.Controls.Add(this.labelPassword);
            this.groupBoxAuth.Location = new System.Drawing.Point(6, 1);
            this.groupBoxAuth.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBoxAuth.Name = "groupBoxAuth";
            this.groupBoxAuth.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBoxAuth.Size = new System.Drawing.Size(303, 177);
            this.groupBoxAuth.TabIndex = 18;
            this.groupBoxAuth.TabStop = false;
            this.groupBoxAuth.Text = "Login";
            // 
            // panelServer
            // 
            this.panelServer.Controls.Add(this.pictureBoxCheck);
            this.panelServer.Controls.Add(this.linkLabelURL);
            this.panelServer.Controls.Add(this.labelServer);
            this.panelServer.Location = new System.Drawing.Point(12, 26);
            this.panelServer.MaximumSize = new System.Drawing.Size(280, 18);
            this.panelServer.Name = "panelServer";
            this.panelServer.Size = new System.Drawing.Size(280, 18);
            this.panelServer.TabIndex = 9;
            // 
            // pictureBoxCheck
            // 
            this.pictureBoxCheck.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBoxCheck.Image = global::MiteNia.Properties.Resources.AJAX_LOADER;
            this.pictureBoxCheck.Location = new System.Drawing.Point(264, 0);
            this.pictureBoxCheck.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBoxCheck.Name = "pictureBoxCheck";
            this.pictureBoxCheck.Size = new System.Drawing.Size(16, 18);
            this.pictureBoxCheck.TabIndex = 20;
            this.pictureBoxCheck.TabStop = false;
            this.pictureBoxCheck.MouseHover += new System.EventHandler(this.pictureBoxCheck_MouseHover);
            // 
            // linkLabelURL
            // 
            this.linkLabelURL.AutoEllipsis = true;
            this.linkLabelURL.AutoSize = true;
            this.linkLabelURL.Dock = System.Windows.Forms.DockStyle.Left;
            this.linkLabelURL.Location = new System.Drawing.Point(38, 0);
            this.linkLabelURL.MaximumSize = new System.Drawing.Size(200, 16);
            this.linkLabelURL.Name = "linkLabelURL";
            this.linkLabelURL.Size = new System.Drawing.Size(199, 16);
            this.linkLabelURL.TabIndex = 10;
            this.linkLabelURL.TabStop = true;
            this.linkLabelURL.Text = "http://server.long.long.long.long.long.long";
            this.linkLabelURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelURL_LinkClicked);
            this.linkLabelURL.MouseHover += new System.EventHandler(this.linkLabelURL_MouseHover);
            // 
            // labelServer
            // 
            this.labelServer.AutoSize = true;
            this.labelServer.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelServer.Location = new System.Drawing.Point(0, 0);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new System.Drawing.Size(46, 16);
            this.labelServer.TabIndex = 9;
            this.labelServer.Text = "Server:";
            // 
            // labelAccount
            // 
            this.labelAccount.AutoSize = true;
            this.labelAccount.Location = new System.Drawing.Point(12, 54);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.Size = new System.Drawing.Size(54, 16);
            this.labelAccount.TabIndex = 5;
            this.labelAccount.Text = "Account";
            // 
            // textBoxPwd
            // 
            this.textBoxPwd.Location = new System.Drawing.Point(12, 136);
            this.textBoxPwd.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.textBoxPwd.Name = "textBoxPwd";
            this.textBoxPwd.PasswordChar = '*';
            this.textBoxPwd.Size = new System.Drawing.Size(280, 23);
            this.textBoxPwd.TabIndex = 1;
            this.textBoxPwd.UseSystemPasswordChar = true;
            this.textBoxPwd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxPwd_KeyPress);
            // 
            // textBoxAccount
            // 
            this.textBoxAccount.Location = new System.Drawing.Point(12, 74);
            this.textBoxAccount.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.textBoxAccount.Name = "textBoxAccount";
            this.textBoxAccount.Size = new System.Drawing.Size(280, 23);
            this.textBoxAccount.TabIndex = 0;
            this.textBoxAccount.Tag = "";
            this.textBoxAccount.Text = "account@domain";
            this.textBoxAccount.Enter += new System.EventHandler(this.textBox_Enter);
            this.textBoxAccount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxAccount.Leave += new System.EventHandler(this.textBox_Leave);
            this.textBoxAccount.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseDown);
            this.textBoxAccount.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseUp);
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(12, 116);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(61, 16);
            this.labelPassword.TabIndex = 7;
            this.labelPassword.Text = "Password";
            // 
            // button3Cancel
            // 
            this.button3Cancel.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3Cancel.Location = new System.Drawing.Point(222, 221);
            this.button3Cancel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button3Cancel.Name = "button3Cancel";
            this.button3Cancel.Size = new System.Drawing.Size(85, 27);
            this.button3Cancel.TabIndex = 3;
            this.button3Cancel.Text = "Cancel";
            this.button3Cancel.UseVisualStyleBackColor = true;
            this.button3Cancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // button3Login
            // 
            this.button3Login.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3Login.Location = new System.Drawing.Point(131, 221);
            this.button3Login.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button3Login.Name = "button3Login";
            this.button3Login.Size = new System.Drawing.Size(85, 27);
            this.button3Login.TabIndex = 2;
            this.button3Login.Text = "Login >";
            this.button3Login.UseVisualStyleBackColor = true;
            this.button3Login.Click += new System.EventHandler(this.button3Login_Click);
            // 
            // button3Back
            // 
            this.button3Back.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3Back.Location = new System.Drawing.Point(40, 221);
            this.button3Back.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button3Back.Name = "button3Back";
            this.button3Back.Size = new System.Drawing.Size(85, 27);
            this.button3Back.TabIndex = 4;
            this.button3Back.Text = "< Back";
            this.button3Back.UseVisualStyleBackColor = true;
            this.button3Back.Click += new System.EventHandler(this.button3Back_Click);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.linkLabelReadme);
            this.tabPage4.Controls.Add(this.labelDescText);
            this.tabPage4.Controls.Add(this.labelWelcome);
            this.tabPage4.Controls.Add(this.labelLoginMessage);
            this.tabPage4.Controls.Add(this.button4End);
            this.tabPage4.Controls.Add(this.button4Sync);
            this.tabPage4.Controls.Add(this.button4Back);
            this.tabPage4.Location = new System.Drawing.Point(4, 25);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(372, 251);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "4";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // linkLabelReadme
            // 
            this.linkLabelReadme.AutoSize = true;
            this.linkLabelReadme.Location = new System.Drawing.Point(10, 95);
            this.linkLabelReadme.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.linkLabelReadme.Name = "linkLabelReadme";
            this.linkLabelReadme.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.linkLabelReadme.Size = new System.Drawing.Size(56, 21);
            this.linkLabelReadme.TabIndex = 6;
            this.linkLabelReadme.TabStop = true;
            this.linkLabelReadme.Text = "Readme";
            this.linkLabelReadme.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelReadme_LinkClicked);
            // 
            // labelDescText
            // 
            this.labelDescText.AutoSize = true;
            this.labelDescText.Location = new System.Drawing.Point(10, 71);
            this.labelDescText.MaximumSize = new System.Drawing.Size(300, 0);
            this.labelDescText.Name = "labelDescText";
            this.labelDescText.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.labelDescText.Size = new System.Drawing.Size(81, 21);
            this.labelDescText.TabIndex = 5;
            this.labelDescText.Text = "Description...";
            // 
            // labelWelcome
            // 
            this.labelWelcome.AutoSize = true;
            this.labelWelcome.Location = new System.Drawing.Point(10, 38);
            this.labelWelcome.MaximumSize = new System.Drawing.Size(300, 0);
            this.labelWelcome.Name = "labelWelcome";
            this.labelWelcome.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.labelWelcome.Size = new System.Drawing.Size(142, 21);
            this.labelWelcome.TabIndex = 4;
            this.labelWelcome.Text = "Welcome to ObbeTor.";
            // 
            // labelLoginMessage
            // 
            this.labelLoginMessage.AutoSize = true;
            this.labelLoginMessage.Font = new System.Drawing.Font("Microsoft JhengHei", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labelLoginMessage.Location = new System.Drawing.Point(9, 12);
            this.labelLoginMessage.Name = "labelLoginMessage";
            this.labelLoginMessage.Size = new System.Drawing.Size(111, 19);
            this.labelLoginMessage.TabIndex = 3;
            this.labelLoginMessage.Text = "Login Success";
            // 
            // button4End
            // 
            this.button4End.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button4End.Location = new System.Drawing.Point(222, 221);
            this.button4End.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button4End.Name = "button4End";
            this.button4End.Size = new System.Drawing.Size(85, 27);
            this.button4End.TabIndex = 1;
            this.button4End.Text = "End";
            this.button4End.UseVisualStyleBackColor = true;
            this.button4End.Click += new System.EventHandler(this.button4End_Click);
            // 
            // button4Sync
            // 
            this.button4Sync.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button4Sync.Location = new System.Drawing.Point(131, 221);
            this.button4Sync.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button4Sync.Name = "button4Sync";
            this.button4Sync.Size = new System.Drawing.Size(85, 27);
            this.button4Sync.TabIndex = 0;
            this.button4Sync.Text = "Sync Now";
            this.button4Sync.UseVisualStyleBackColor = true;
            this.button4Sync.Click += new System.EventHandler(this.button4Sync_Click);
            // 
            // button4Back
            // 
            this.button4Back.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button4Back.Location = new System.Drawing.Point(40, 221);
            this.button4Back.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.button4Back.Name = "button4Back";
            this.button4Back.Size = new System.Drawing.Size(85, 27);
            this.button4Back.TabIndex = 2;
            this.button4Back.Text = "< Back";
            this.button4Back.UseVisualStyleBackColor = true;
            this.button4Back.Click += new System.EventHandler(this.button4Back_Click);
            // 
            // tab5
            // 
            this.tab5.Controls.Add(this.buttonProxySave);
            this.tab5.Controls.Add(this.buttonProxyCancel);
            this.tab5.Controls.Add(this.groupBoxProxy);
            this.tab5.Location = new System.Drawing.Point(4, 25);
            this.tab5.Name = "tab5";
            this.tab5.Padding = new System.Windows.Forms.Padding(3);
            this.tab5.Size = new System.Drawing.Size(372, 251);
            this.tab5.TabIndex = 4;
            this.tab5.Text = "5";
            this.tab5.UseVisualStyleBackColor = true;
            // 
            // buttonProxySave
            // 
            this.buttonProxySave.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonProxySave.Location = new System.Drawing.Point(131, 221);
            this.buttonProxySave.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonProxySave.Name = "buttonProxySave";
            this.buttonProxySave.Size = new System.Drawing.Size(85, 27);
            this.buttonProxySave.TabIndex = 0;
            this.buttonProxySave.Text = "Save";
            this.buttonProxySave.UseVisualStyleBackColor = true;
            this.buttonProxySave.Click += new System.EventHandler(this.buttonProxySave_Click);
            // 
            // buttonProxyCancel
            // 
            this.buttonProxyCancel.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonProxyCancel.Location = new System.Drawing.Point(222, 221);
            this.buttonProxyCancel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonProxyCancel.Name = "buttonProxyCancel";
            this.buttonProxyCancel.Size = new System.Drawing.Size(85, 27);
            this.buttonProxyCancel.TabIndex = 1;
            this.buttonProxyCancel.Text = "Cancel";
            this.buttonProxyCancel.UseVisualStyleBackColor = true;
            this.buttonProxyCancel.Click += new System.EventHandler(this.buttonProxyBack_Click);
            // 
            // groupBoxProxy
            // 
            this.groupBoxProxy.Controls.Add(this.comboBoxProxySetup);
            this.groupBoxProxy.Controls.Add(this.comboBoxProxyType);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyPort);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyPassword);
            this.groupBoxProxy.Controls.Add(this.checkBoxProxyAuth);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyUsername);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyAddress);
            this.groupBoxProxy.Location = new System.Drawing.Point(6, 1);
            this.groupBoxProxy.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxProxy.Name = "groupBoxProxy";
            this.groupBoxProxy.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxProxy.Size = new System.Drawing.Size(303, 182);
            this.groupBoxProxy.TabIndex = 4;
            this.groupBoxProxy.TabStop = false;
            this.groupBoxProxy.Text = "Proxy";
            // 
            // comboBoxProxySetup
            // 
            this.comboBoxProxySetup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProxySetup.FormattingEnabled = true;
            this.comboBoxProxySetup.Items.AddRange(new object[] {
            "No Proxy",
            "Auto-detect Proxy",
            "Manual Proxy Settings"});
            this.comboBoxProxySetup.Location = new System.Drawing.Point(8, 24);
            this.comboBoxProxySetup.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxProxySetup.Name = "comboBoxProxySetup";
            this.comboBoxProxySetup.Size = new System.Drawing.Size(151, 24);
            this.comboBoxProxySetup.TabIndex = 2;
            this.comboBoxProxySetup.SelectedIndexChanged += new System.EventHandler(this.comboBoxProxySetup_SelectedIndexChanged);
            // 
            // comboBoxProxyType
            // 
            this.comboBoxProxyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProxyType.Enabled = false;
            this.comboBoxProxyType.FormattingEnabled = true;
            this.comboBoxProxyType.Items.AddRange(new object[] {
            "HTTP",
            "SOCKS4",
            "SOCKS5"});
            this.comboBoxProxyType.Location = new System.Drawing.Point(167, 24);
            this.comboBoxProxyType.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxProxyType.Name = "comboBoxProxyType";
            this.comboBoxProxyType.Size = new System.Drawing.Size(83, 24);
            this.comboBoxProxyType.TabIndex = 3;
            // 
            // textBoxProxyPort
            // 
            this.textBoxProxyPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxProxyPort.Enabled = false;
            this.textBoxProxyPort.ForeColor = System.Drawing.SystemColors.GrayText;
            this.textBoxProxyPort.Location = new System.Drawing.Point(203, 56);
            this.textBoxProxyPort.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxProxyPort.Name = "textBoxProxyPort";
            this.textBoxProxyPort.Size = new System.Drawing.Size(63, 23);
            this.textBoxProxyPort.TabIndex = 5;
            this.textBoxProxyPort.Text = "Port";
            this.textBoxProxyPort.Enter += new System.EventHandler(this.textBox_Enter);
            this.textBoxProxyPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxProxyPort.Leave += new System.EventHandler(this.textBox_Leave);
            this.textBoxProxyPort.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseDown);
            this.textBoxProxyPort.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseUp);
            // 
            // textBoxProxyPassword
            // 
            this.textBoxProxyPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxProxyPassword.Enabled = false;
            this.textBoxProxyPassword.ForeColor = System.Drawing.SystemColors.GrayText;
            this.textBoxProxyPassword.Location = new System.Drawing.Point(24, 146);
            this.textBoxProxyPassword.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxProxyPassword.Name = "textBoxProxyPassword";
            this.textBoxProxyPassword.Size = new System.Drawing.Size(125, 23);
            this.textBoxProxyPassword.TabIndex = 8;
            this.textBoxProxyPassword.Text = "Password";
            this.textBoxProxyPassword.Enter += new System.EventHandler(this.textBoxPassword_Enter);
            this.textBoxProxyPassword.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // checkBoxProxyAuth
            // 
            this.checkBoxProxyAuth.AutoSize = true;
            this.checkBoxProxyAuth.Enabled = false;
            this.checkBoxProxyAuth.Location = new System.Drawing.Point(8, 87);
            this.checkBoxProxyAuth.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxProxyAuth.Name = "checkBoxProxyAuth";
            this.checkBoxProxyAuth.Size = new System.Drawing.Size(78, 16);
            this.checkBoxProxyAuth.TabIndex = 6;
            this.checkBoxProxyAuth.Text = "Proxy Auth";
            this.checkBoxProxyAuth.UseVisualStyleBackColor = true;
            this.checkBoxProxyAuth.CheckedChanged += new System.EventHandler(this.checkBoxProxyAuth_CheckedChanged);
            // 
            // textBoxProxyUsername
            // 
            this.textBoxProxyUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxProxyUsername.Enabled = false;
            this.textBoxProxyUsername.ForeColor = System.Drawing.SystemColors.GrayText;
            this.textBoxProxyUsername.Location = new System.Drawing.Point(24, 115);
            this.textBoxProxyUsername.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxProxyUsername.Name = "textBoxProxyUsername";
            this.textBoxProxyUsername.Size = new System.Drawing.Size(125, 23);
            this.textBoxProxyUsername.TabIndex = 7;
            this.textBoxProxyUsername.Text = "Username";
            this.textBoxProxyUsername.Enter += new System.EventHandler(this.textBox_Enter);
            this.textBoxProxyUsername.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxProxyUsername.Leave += new System.EventHandler(this.textBox_Leave);
            this.textBoxProxyUsername.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseDown);
            this.textBoxProxyUsername.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseUp);
            // 
            // textBoxProxyAddress
            // 
            this.textBoxProxyAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxProxyAddress.Enabled = false;
            this.textBoxProxyAddress.ForeColor = System.Drawing.SystemColors.GrayText;
            this.textBoxProxyAddress.Location = new System.Drawing.Point(8, 56);
            this.textBoxProxyAddress.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxProxyAddress.Name = "textBoxProxyAddress";
            this.textBoxProxyAddress.Size = new System.Drawing.Size(187, 23);
            this.textBoxProxyAddress.TabIndex = 4;
            this.textBoxProxyAddress.Text = "Proxy Address";
            this.textBoxProxyAddress.Enter += new System.EventHandler(this.textBox_Enter);
            this.textBoxProxyAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            this.textBoxProxyAddress.Leave += new System.EventHandler(this.textBox_Leave);
            this.textBoxProxyAddress.MouseDown += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseDown);
            this.textBoxProxyAddress.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_MouseUp);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.advSyncPrevButton);
            this.tabPage1.Controls.Add(this.advSyncCancelButton);
            this.tabPage1.Controls.Add(this.advSyncNextButton);
            this.tabPage1.Controls.Add(this.advSyncGroup);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(372, 251);
            this.tabPage1.TabIndex = 5;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.tabPage1.Click += new System.EventHandler(this.tabPage1_Click);
            // 
            // advSyncPrevButton
            // 
            this.advSyncPrevButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advSyncPrevButton.Location = new System.Drawing.Point(40, 221);
            this.advSyncPrevButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.advSyncPrevButton.Name = "advSyncPrevButton";
            this.advSyncPrevButton.Size = new System.Drawing.Size(85, 27);
            this.advSyncPrevButton.TabIndex = 30;
            this.advSyncPrevButton.Text = "< Back";
            this.advSyncPrevButton.UseVisualStyleBackColor = true;
            this.advSyncPrevButton.Click += new System.EventHandler(this.advSyncPrevButton_Click);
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
            // advSyncGroup
            // 
            this.advSyncGroup.Controls.Add(this.defaultPathButton);
            this.advSyncGroup.Controls.Add(this.textBoxAdvSyncPath);
            this.advSyncGroup.Controls.Add(this.advSyncSlcButton);
            this.advSyncGroup.Location = new System.Drawing.Point(6, 6);
            this.advSyncGroup.Name = "advSyncGroup";
            this.advSyncGroup.Size = new System.Drawing.Size(298, 97);
            this.advSyncGroup.TabIndex = 21;
            this.advSyncGroup.TabStop = false;
            this.advSyncGroup.Text = "Sync Folder";
            // 
            // defaultPathButton
            // 
            this.defaultPathButton.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.defaultPathButton.Location = new System.Drawing.Point(168, 57);
            this.defaultPathButton.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.defaultPathButton.Name = "defaultPathButton";
            this.defaultPathButton.Size = new System.Drawing.Size(119, 27);
            this.defaultPathButton.TabIndex = 25;
            this.defaultPathButton.Text = "Default Path";
            this.defaultPathButton.UseVisualStyleBackColor = true;
            this.defaultPathButton.Click += new System.EventHandler(this.defaultPathButton_Click);
            // 
            // textBoxAdvSyncPath
            // 
            this.textBoxAdvSyncPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxAdvSyncPath.Enabled = false;
            this.textBoxAdvSyncPath.Location = new System.Drawing.Point(13, 23);
            this.textBoxAdvSyncPath.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdvSyncPath.Name = "textBoxAdvSyncPath";
            this.textBoxAdvSyncPath.Size = new System.Drawing.Size(274, 23);
            this.textBoxAdvSyncPath.TabIndex = 20;
            // 
            // advSyncSlcButton
            // 
            this.advSyncSlcButton.Location = new System.Drawing.Point(13, 54);
            this.advSyncSlcButton.Margin = new System.Windows.Forms.Padding(4);
            this.advSyncSlcButton.Name = "advSyncSlcButton";
            this.advSyncSlcButton.Size = new System.Drawing.Size(83, 30);
            this.advSyncSlcButton.TabIndex = 21;
            this.advSyncSlcButton.Text = "Select...";
            this.advSyncSlcButton.UseVisualStyleBackColor = true;
            this.advSyncSlcButton.Click += new System.EventHandler(this.advSyncSlcButton_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.warningLabel);
            this.tabPage2.Controls.Add(this.advShareCancelButton);
            this.tabPage2.Controls.Add(this.advShareNextButton);
            this.tabPage2.Controls.Add(this.advShareBackButton);
            this.tabPage2.Controls.Add(this.advSharedGroup);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(372, 251);
            this.tabPage2.TabIndex = 6;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // warningLabel
            // 
            this.warningLabel.AutoSize = true;
            this.warningLabel.Font = new System.Drawing.Font("Microsoft JhengHei", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.warningLabel.Location = new System.Drawing.Point(19, 110);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(101, 17);
            this.warningLabel.TabIndex = 30;
            this.warningLabel.Text = "Warning: folder";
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
            // advSharedGroup
            // 
            this.advSharedGroup.Controls.Add(this.textBoxAdvSharePath);
            this.advSharedGroup.Controls.Add(this.advShareSlcButton);
            this.advSharedGroup.Location = new System.Drawing.Point(6, 6);
            this.advSharedGroup.Name = "advSharedGroup";
            this.advSharedGroup.Size = new System.Drawing.Size(298, 97);
            this.advSharedGroup.TabIndex = 26;
            this.advSharedGroup.TabStop = false;
            this.advSharedGroup.Text = "Sync Folder";
            // 
            // textBoxAdvSharePath
            // 
            this.textBoxAdvSharePath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxAdvSharePath.Enabled = false;
            this.textBoxAdvSharePath.Location = new System.Drawing.Point(13, 23);
            this.textBoxAdvSharePath.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdvSharePath.Name = "textBoxAdvSharePath";
            this.textBoxAdvSharePath.Size = new System.Drawing.Size(274, 23);
            this.textBoxAdvSharePath.TabIndex = 20;
            // 
            // advShareSlcButton
            // 
            this.advShareSlcButton.Location = new System.Drawing.Point(13, 54);
            this.advShareSlcButton.Margin = new System.Windows.Forms.Padding(4);
            this.advShareSlcButton.Name = "advShareSlcButton";
            this.advShareSlcButton.Size = new System.Drawing.Size(83, 30);
            this.advShareSlcButton.TabIndex = 21;
            this.advShareSlcButton.Text = "Select...";
            this.advShareSlcButton.UseVisualStyleBackColor = true;
            this.advShareSlcButton.Click += new System.EventHandler(this.advShareSlcButton_Click);
            // 
            // SCSFormLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(466, 284);
            this.Controls.Add(this.wizardPageCtrl);
            this.Controls.Add(this.pictureBoxLogin);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.Name = "SCSFormLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ObbeTor Login";
            this.Shown += new System.EventHandler(this.SCSLogin_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogin)).EndInit();
            this.wizardPageCtrl.ResumeLayout(false);
            this.tab1.ResumeLayout(false);
            this.groupBoxFolder.ResumeLayout(false);
            this.groupBoxFolder.PerformLayout();
            this.tab2.ResumeLayout(false);
            this.groupBoxServer.ResumeLayout(false);
            this.groupBoxServer.PerformLayout();
            this.panelProxy.ResumeLayout(false);
            this.panelProxy.PerformLayout();
            this.tab3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            this.groupBoxAuth.ResumeLayout(false);
            this.groupBoxAuth.PerformLayout();
            this.panelServer.ResumeLayout(false);
            this.panelServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheck)).EndInit();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.tab5.ResumeLayout(false);
            this.groupBoxProxy.ResumeLayout(false);
            this.groupBoxProxy.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.advSyncGroup.ResumeLayout(false);
            this.advSyncGroup.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.advSharedGroup.ResumeLayout(false);
            this.advSharedGroup.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion "Designer"

        /// <summary>
        /// Creates and wires both workers before any page-change event can start them. The try
        /// block then localizes the text, loads the folder paths, the proxy settings and the saved
        /// URL and account lists.
        /// </summary>
        public SCSFormLogin()
        {
            InitializeComponent();
            // checkServerWorker is started from SetDefaultPageItems, so it must exist before the
            // form is shown or its tabs change.
            this.checkServerWorker = new BackgroundWorker();
            this.checkServerWorker.DoWork += new DoWorkEventHandler(checkServerWorker_DoWork);
            this.checkServerWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(checkServerWorker_RunWorkerCompleted);
            // Created once per form and disposed in CloseLogin.
            this.loginWorker = new BackgroundWorker();
            this.loginWorker.DoWork += new DoWorkEventHandler(loginWorker_DoWork);
            this.loginWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loginWorker_RunWorkerCompleted);
            // Any missing MsgTable key or settings failure is only logged, leaving the rest of the
            // form with its designer text.
            try
            {
                // Page 1
                this.wizardPageCtrl.Location = new System.Drawing.Point(this.wizardPageCtrl.Location.X, this.pictureBoxLogin.Location.Y);
                this.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_TITLE"].ToString();
                this.groupBoxFolder.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SYNC_FOLDER"].ToString();
                this.advSyncGroup.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SYNC_SELF_FOLDER"].ToString();
                this.advSharedGroup.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SHARED_FOLDER"].ToString();
                this.buttonSlctFolder.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SLCT_SYNC_FOLDER"].ToString();
                this.advSyncSlcButton.Text= MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SLCT_SYNC_FOLDER"].ToString();
                this.advShareSlcButton.Text= MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SLCT_SYNC_FOLDER"].ToString();

                // Page 2
                this.groupBoxServer.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_SERVER"].ToString();
                this.labelURL.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_SERVURL"].ToString();
                this.linkLabelProxy.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LABEL_PROXY_SETUP"].ToString();

                // Page 3
                this.groupBoxAuth.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_GROUP_LOGIN"].ToString();
                this.labelAccount.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LABEL_ACCOUNT"].ToString();
                this.labelPassword.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LABEL_PASSWD"].ToString();
                this.labelServer.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LABEL_SERVER"].ToString();
                // The label starts with the saved server URL, not the text box value, until
                // button2Next_Click copies the entered URL into it.
                this.linkLabelURL.Text = MiteNia.Properties.Settings.Default.SCSC_SERVURL;

                this.pictureBoxCheck.Tag = CheckResultType.LOADING;

                // Buttons
                this.button1Next.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_NEXT"].ToString();
                this.button2Next.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_NEXT"].ToString();
                this.advSyncNextButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_NEXT"].ToString();
                this.advShareNextButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_NEXT"].ToString();
                this.button2Back.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_BACK"].ToString();
                this.button3Back.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_BACK"].ToString();
                this.button4Back.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_BACK"].ToString();
                this.advShareBackButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_BACK"].ToString();
                this.button1Cancel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
                this.button2Cancel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
                this.button3Cancel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
                this.advSyncCancelButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
                this.advShareCancelButton.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
                this.defaultPathButton.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_DEFAULT_PATH_BTN"].ToString();
                this.advanceSettingButton.Text = MsgTable.MsgHash["MSG_SCSC_SETTINGS_BTN_ADVANCE"].ToString();
                this.button3Login.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_LOGIN"].ToString();
                this.button4Sync.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SYNC"].ToString();
                this.button4End.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_END"].ToString();
                this.buttonProxySave.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_SAVE"].ToString();
                this.buttonProxyCancel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_BTN_CANCEL"].ToString();
                this.warningLabel.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_WARN_PATH"].ToString();
                // Finish
                this.labelLoginMessage.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_SUCCESS"].ToString();
                this.labelWelcome.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LABEL_WELCOME"].ToString();
                this.labelDescText.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LABEL_DESC_TEXT"].ToString();
                // Each finish-page label is placed under the previous one's height after its
                // localised text is set, since the text length varies by language.
                this.labelDescText.Location = new Point(this.labelDescText.Location.X,this.labelWelcome.Location.Y+this.labelWelcome.Height);
                this.linkLabelReadme.Text = MsgTable.MsgHash["MSG_SCSC_LOGIN_LINK_README"].ToString();
                this.linkLabelReadme.Location = new Point(this.linkLabelReadme.Location.X, this.labelDescText.Location.Y + this.labelDescText.Height);
                // Proxy
                this.groupBoxProxy.Text = MsgTable.MsgHash[ "MSG_SCSC_SETTINGS_PROXY"].ToString();
                this.checkBoxProxyAuth.Text = MsgTable.MsgHash[ "MSG_SCSC_SETTINGS_PROXY_AUTH"].ToString();

                // The simple box shows the default folder while the advanced boxes show the
                // application's current paths. The two can differ until Next or Select re-derives
                // the advanced ones.
                this.textBoxFolderPath.Text = SCSSettingControl.GetDefaultSyncFolderPath();
                this.textBoxAdvSyncPath.Text = SCSApplicationContext.fPathSync;
                this.textBoxAdvSharePath.Text = SCSApplicationContext.fPathShared;

                // Set after every Text assignment; SetAllControlsFont then applies the system
                // message-box font to the child controls.
                this.Font = SystemFonts.MessageBoxFont;
                SCSUtilities.SetAllControlsFont(this);

                // Fills the proxy page controls from stored settings before the auth checkbox
                // takes its own saved flag.
                SCSSettingControl.SetProxySettings(this.comboBoxProxySetup, this.comboBoxProxyType, this.textBoxProxyAddress, this.textBoxProxyPort, this.textBoxProxyUsername, this.textBoxProxyPassword);
                // Assigning Checked raises checkBoxProxyAuth_CheckedChanged when the value differs
                // from the current false. The credential boxes are then updated through the same
                // handler as a user click.
                this.checkBoxProxyAuth.Checked = MiteNia.Properties.Settings.Default.SCSC_PROXY_AUTH;
                SCSSettingControl.SetTextBox(this.textBoxURL, MiteNia.Properties.Settings.Default.SCSC_SERVURL, MsgTable.MsgHash["MSG_SCSC_LOGIN_SERVURL_TEXT"].ToString(),false);
                // Saved server URLs become the autocomplete list of the URL box.
                List<string> servurls = SCSUserAuthSetting.LoadSettings<string>(SCSUserAuthSetting.DataType.SERVURL_LIST);
                // LoadSettings may return null when no list is saved; autocomplete is then left
                // off.
                if (servurls != null)
                {
                    SCSSettingControl.SetAutoCompleteTextBox(this.textBoxURL, servurls.ToArray());
                }

                SCSSettingControl.SetTextBox(this.textBoxAccount, MiteNia.Properties.Settings.Default.SCSC_LOGIN_ACCOUNT, MsgTable.MsgHash["MSG_SCSC_LOGIN_PRESET_ACCOUNT"].ToString(), false);
                List<string> accounts = SCSUserAuthSetting.LoadSettings<string>(SCSUserAuthSetting.DataType.ACCOUNT_LIST);
                // Same rule as for the URL list: a null account list leaves autocomplete off.
                if (accounts != null)
                {
                    SCSSettingControl.SetAutoCompleteTextBox(this.textBoxAccount, accounts.ToArray());
                }

            }
            catch (Exception ex)
            {
                Logger.Error("FORM LOGIN INIT ERROR - " + ex.Message);
            }
        }

        /// <summary>
        /// Fills both advanced paths from the default sync folder without touching the simple
        /// folder box.
        /// </summary>
        private void UseDefaultPath()
        {
            // Applies to the default folder the same GetSyncPath and GetSharedPath derivation that
            // button1Next_Click applies to the simple box.
            string path = SCSSettingControl.GetDefaultSyncFolderPath();
            this.textBoxAdvSyncPath.Text = SCSSettingControl.GetSyncPath(path);
            this.textBoxAdvSharePath.Text = SCSSettingControl.GetSharedPath(path);
        }

        /// <summary>
        /// Shared by the Cancel buttons on the first page and the login page.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            CloseLogin();
        }

        private void CloseLogin()
        {
            // Every exit path, whether cancel, end or sync, resets the settings form and disposes
            // the login worker before closing.
            SCSApplicationContext.sSCSFormSettings.ResetSettings();

            // loginWorker is not in the components container, so it is disposed here rather than
            // in Dispose.
            this.loginWorker.Dispose();
            this.Close();
        }

        /// <summary>
        /// Called from both the Login button and the Enter key in the password box. When the worker
        /// starts, it returns with Back and Login still disabled and the spinner on;
        /// loginWorker_RunWorkerCompleted restores them.
        /// </summary>
        void LoginClick()
        {
            try
            {
                // The trimmed account is written back so the log, the worker and saved settings
                // all see the same value.
                this.textBoxAccount.Text = this.textBoxAccount.Text.Trim();
                Logger.Info(String.Format("User {0} is attempting to login", this.textBoxAccount.Text));
                this.button3Back.Enabled = false;
                this.button3Login.Enabled = false;
                this.pictureBoxLoading.Visible = true;
                // Validation failures throw so that the catch block re-enables Back and Login and
                // hides the spinner; the tooltip set just before is what the user sees.
                if (!SCSSettingControl.IsTextBoxEdited(this.textBoxAccount))
                {
                    SCSSettingControl.ShowToolTip(this.textBoxAccount, MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_ACCOUNT_ERROR"].ToString());
                    throw new Exception("invalid account");
                }
                else if (String.IsNullOrEmpty(this.textBoxPwd.Text) || !SCSUtilities.IsValidPassword(this.textBoxPwd.Text))
                {
                    SCSSettingControl.ShowToolTip(this.textBoxPwd, MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_PASSWD_ERROR"].ToString());
                    throw new Exception("invalid pwd");
                }
                else
                {
                    // If a login is already running, nothing is thrown, so Back and Login stay
                    // disabled until the running worker's completion restores them.
                    if (!this.loginWorker.IsBusy)
                    {
                        // Sync is paused before the folder paths are saved and the login starts.
                        // If PauseSync or the save fails, the exception takes it to the catch,
                        // which gives back Back and Login and hides the spinner.
                        if (SCSApplicationContext.PauseSync())
                        {
                            // Paths come from the advanced-page boxes, which button1Next_Click and
                            // buttonSlctFolder_Click fill from the simple folder, so both paths
                            // always reflect the latest choice.
                            if (SCSSettingControl.SaveSyncFolderPath(this.textBoxAdvSyncPath.Text, this.textBoxAdvSharePath.Text, SCSApplicationContext.fPath))
                            {
                                // Refreshes the simple folder box from what was just saved, before
                                // the worker starts.
                                SCSSettingControl.SetTextBoxFolderPath(this.textBoxFolderPath);
                                // The values are packed into an array on the UI thread so DoWork
                                // gets them without touching the controls. Index 0 is the URL, 1
                                // the account and 2 the password.
                                this.loginWorker.RunWorkerAsync(new string[] { this.textBoxURL.Text, this.textBoxAccount.Text, this.textBoxPwd.Text });
                            }
                            else
                            {
                                string dialogText = String.Format("CANNOT SAVE SYNC PATH, path:{0}", this.textBoxFolderPath.Text);
                                Logger.Error(dialogText);
                                System.Windows.Forms.MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_SAVE"].ToString()+ dialogText);
                                throw new Exception(dialogText);
                            }
                        }
                        else
                        {
                            throw new Exception("CANNOT PAUSE SYNC");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Restores what the start of the method disabled. This is the only cleanup for
                // failures before RunWorkerAsync, which is why each of them throws instead of
                // returning.
                this.button3Back.Enabled = true;
                this.button3Login.Enabled = true;
                this.pictureBoxLoading.Visible = false;
                Logger.Error(String.Format("LOGIN CLICK ERROR - {0}", ex.Message));
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread with the array from LoginClick. Any AuthLogin return code
        /// other than OK is mapped to a message and counts as a failed login.
        /// </summary>
        void loginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The URL, account and password as LoginClick read them on the UI thread.
                string[] login = (string[])e.Argument;
                SCSUserAPI.UserAPIRetCode ret =
                SCSUserAPI.AuthLogin(login[0], login[1], login[2]);
                if (ret == SCSUserAPI.UserAPIRetCode.OK)
                {
                    // This static flag is the only channel from DoWork to the completed handler,
                    // which decides between the finish page and refocusing on it.
                    SCSFormSettings.isLogined = true;
                }
                else
                {
                    // The default message for failure codes not matched below. For example, a code
                    // other than ERR_ACCOUNT, ERR_PASSWD or ERR_NETWORK keeps this text.
                    string errmsg = MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_CANNOT"].ToString();
                    if (ret == SCSUserAPI.UserAPIRetCode.ERR_ACCOUNT)
                        errmsg = MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_ACCOUNT_ERROR"].ToString();
                    else if (ret == SCSUserAPI.UserAPIRetCode.ERR_PASSWD)
                        errmsg = MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_PASSWD_ERROR"].ToString();
                    else if (ret == SCSUserAPI.UserAPIRetCode.ERR_NETWORK)
                        errmsg = MsgTable.MsgHash["MSG_SCSC_ERR_NORESDATA"].ToString();
                    // Set before the blocking dialog, so the completed handler, which runs only
                    // after DoWork returns, sees false.
                    SCSFormSettings.isLogined = false;
                    // The error dialog is shown from the worker thread, so DoWork, and with it the
                    // re-enabling of the buttons, waits until the user dismisses it.
                    TopMostMessageBox.Show(MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_ERROR"].ToString() + ": " + errmsg, MsgTable.MsgHash["MSG_SCSC_LOGIN_TITLE"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // An exception counts as a failed login with no dialog; only the log records it.
                SCSFormSettings.isLogined = false;
                Logger.Error(String.Format("LOGIN DOWORK XCPT - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns. It undoes LoginClick's disabling whether or
        /// not the login succeeded, then picks the next page or field.
        /// </summary>
        void loginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.button3Back.Enabled = true;
                this.button3Login.Enabled = true;
                this.pictureBoxLoading.Visible = false;
                if (SCSFormSettings.isLogined)
                {
                    SetWizardPage(WizardPage.FINISH);
                }
                else
                {
                    // Focusing the button first makes the following Focus calls real focus
                    // changes, so the text boxes' Enter handlers run again.
                    this.button3Login.Focus();
                    // After a failed login focus goes to the field most likely at fault: an empty
                    // or untouched account first, then a malformed account, otherwise the
                    // password.
                    if (String.IsNullOrEmpty(this.textBoxAccount.Text) || !SCSSettingControl.IsTextBoxEdited(this.textBoxAccount))
                    {
                        this.textBoxAccount.Focus();
                    }
                    else if (!SCSUtilities.IsValidAccount(this.textBoxAccount.Text))
                    {
                        // Selecting all lets the next keystroke replace the whole malformed
                        // account.
                        this.textBoxAccount.SelectAll();
                        this.textBoxAccount.Focus();
                    }
                    else
                    {
                        // The password text is selected so retyping replaces it instead of
                        // appending.
                        this.textBoxPwd.SelectAll();
                        this.textBoxPwd.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("LOGIN COMPLETE XCPT - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Asks the server at the URL shown in linkLabelURL for its version string, which becomes
        /// e.Result.
        /// </summary>
        void checkServerWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on a worker thread but reads linkLabelURL.Text; the label is only written
                // before the worker starts. On exception e.Result stays null, which the completed
                // handler treats the same as an empty reply.
                e.Result = SCSWebAPI.GetWebAPIServerVersion(this.linkLabelURL.Text);
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("CHECK SERVER DOWORK XCPT - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Runs on the UI thread, so it can set the picture box image and Tag directly.
        /// </summary>
        void checkServerWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null or empty result, including one left by an exception in DoWork, shows the
                // error icon; only a non-empty string counts as a reachable server and is kept for
                // the hover tooltip.
                string result = (string)e.Result;
                if (String.IsNullOrEmpty(result))
                {
                    this.pictureBoxCheck.Image = global::MiteNia.Properties.Resources.ICON_ERR;
                    this.pictureBoxCheck.Tag = CheckResultType.ERROR;
                }
                else
                {
                    this.pictureBoxCheck.Image = global::MiteNia.Properties.Resources.ICON_OK;
                    this.pictureBoxCheck.Tag = CheckResultType.OK;
                    // Only a successful check writes the static version string. After an error the
                    // old value remains, but the hover handler shows it only while Tag is OK.
                    SCSFormLogin.sServerVersionString = result;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("CHECK SERVER COMPLETE XCPT - {0}", ex.Message));
            }
        }

        #region "TEXTBOX"

        /// <summary>
        /// Mouse down and mouse up both call EnterTextBox, as Enter does, so clicking into a box
        /// gets the same treatment as tabbing into it.
        /// </summary>
        private void textBox_MouseDown(object sender, MouseEventArgs e)
        {
            SCSSettingControl.EnterTextBox(sender);
        }

        private void textBox_MouseUp(object sender, MouseEventArgs e)
        {
            SCSSettingControl.EnterTextBox(sender);
        }

        /// <summary>
        /// Each keystroke hides any validation tooltip on the box and calls ResetTextBox on it.
        /// </summary>
        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            SCSSettingControl.HideToolTip(sender);
            SCSSettingControl.ResetTextBox(sender);
        }

        private void textBox_Enter(object sender, EventArgs e)
        {
            SCSSettingControl.EnterTextBox(sender);
        }

        /// <summary>
        /// Wired only to the proxy password box, which has no KeyPress or mouse handlers of its
        /// own.
        /// </summary>
        private void textBoxPassword_Enter(object sender, EventArgs e)
        {
            SCSSettingControl.EnterPasswordTextBox(sender);
        }

        /// <summary>
        /// Shared by the URL, account and proxy boxes, including the proxy password box.
        /// </summary>
        private void textBox_Leave(object sender, EventArgs e)
        {
            SCSSettingControl.HideToolTip(sender);
            SCSSettingControl.LeaveTextBox(sender);
        }

        private void textBoxPwd_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The tooltip is hidden on every key, including the Enter that submits.
            SCSSettingControl.HideToolTip(sender);
            // Enter (character 13) in the password box submits the login, the same as the Login
            // button.
            if (e.KeyChar == 13)
            {
                LoginClick();
            }
        }
        #endregion "TEXTBOX"

        #region "Wizard Button"
        private void button1Next_Click(object sender, EventArgs e)
        {
            string path = this.textBoxFolderPath.Text;
            // The advanced paths are re-derived from the simple folder on every Next, overwriting
            // any edits made on the advanced pages.
            this.textBoxAdvSyncPath.Text = SCSSettingControl.GetSyncPath(path);
            this.textBoxAdvSharePath.Text = SCSSettingControl.GetSharedPath(path);
            // The folder is not validated here; SaveSyncFolderPath in LoginClick is the step that
            // can reject it.
            SetWizardPage(WizardPage.SERVER_URL);
        }

        /// <summary>
        /// If CheckServerURL rejects the entry, the page stays put and linkLabelURL keeps its
        /// previous text.
        /// </summary>
        private void button2Next_Click(object sender, EventArgs e)
        {
            if (SCSSettingControl.CheckServerURL(this.textBoxURL))
            {
                // linkLabelURL is what the server check and the login page show, so it is copied
                // only after CheckServerURL accepts the entry.
                this.linkLabelURL.Text = this.textBoxURL.Text;
                SetWizardPage(WizardPage.LOGIN);
            }
        }

        private void button3Login_Click(object sender, EventArgs e)
        {
            LoginClick();
        }

        private void button2Back_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.SYNC_FOLDER);
        }

        private void button3Back_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.SERVER_URL);
        }

        private void button4Back_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.LOGIN);
        }

        /// <summary>
        /// Separate from buttonCancel_Click but with the same effect.
        /// </summary>
        private void button2Cancel_Click(object sender, EventArgs e)
        {
            CloseLogin();
        }

        private void button4End_Click(object sender, EventArgs e)
        {
            CloseLogin();
        }

        private void button4Sync_Click(object sender, EventArgs e)
        {
            // Sync is started before the form closes; CloseLogin then runs the same reset as a
            // cancel.
            SCSApplicationContext.InitSync();
            CloseLogin();
        }
        #endregion "Wizard Button"

        /// <summary>
        /// An empty or null return from SelectFolder, as when no folder is chosen, leaves all three
        /// boxes unchanged.
        /// </summary>
        private void buttonSlctFolder_Click(object sender, EventArgs e)
        {
            try
            {
                SCSSettingControl.HideToolTip(sender);
                string selectedFolder = SCSSettingControl.SelectFolder(this.textBoxFolderPath, this.folderBrowserDialogSync);
                if (!String.IsNullOrEmpty(selectedFolder))
                {
                    // The normalised path is both shown and used to derive the sync and shared
                    // subpaths, so all three boxes agree.
                    selectedFolder = this.textBoxFolderPath.Text = SCSSettingControl.GetFolderPath(selectedFolder);
                    this.textBoxAdvSyncPath.Text = SCSSettingControl.GetSyncPath(selectedFolder);
                    this.textBoxAdvSharePath.Text = SCSSettingControl.GetSharedPath(selectedFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("FORM LOGIN SELECT FOLDER ERROR - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Runs on Shown and on every tab change. The Focus calls run in order, so the last one
        /// wins: the password box if the account was edited, otherwise the account box, even when
        /// the URL box was focused just before.
        /// </summary>
        void SetDefaultPageItems()
        {
            try
            {
                #region "TextBox"
                // Focus calls for controls on hidden tabs have no visible effect; this runs on
                // every page change so whichever page is shown gets its field focused.
                if (!SCSSettingControl.IsTextBoxEdited(this.textBoxURL))
                    this.textBoxURL.Focus();
                if (!SCSSettingControl.IsTextBoxEdited(this.textBoxAccount))
                {
                    this.textBoxAccount.Focus();
                }
                else
                {
                    this.textBoxPwd.Focus();
                }
                // Clears validation tooltips left from an earlier page each time the page changes.
                SCSSettingControl.HideToolTip(this.textBoxFolderPath);
                SCSSettingControl.HideToolTip(this.textBoxURL);
                SCSSettingControl.HideToolTip(this.textBoxAccount);
                SCSSettingControl.HideToolTip(this.textBoxPwd);
                #endregion "TextBox"
                // The server check runs only when the login page (tab3) becomes current, so it
                // always tests the URL copied into linkLabelURL by button2Next_Click. The IsBusy
                // guard skips a restart if the user bounces off and back while a check is still
                // running.
                if (this.wizardPageCtrl.SelectedTab == this.wizardPageCtrl.TabPages["tab3"])
                {
                    if (!this.checkServerWorker.IsBusy)
                    {
                        // The loader image and the LOADING tag are reset together, so the icon and
                        // the hover text agree while the check runs.
                        this.pictureBoxCheck.Image = global::MiteNia.Properties.Resources.AJAX_LOADER;
                        this.pictureBoxCheck.Tag = CheckResultType.LOADING;
                        this.checkServerWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FORM LOGIN SET DEFAULT ERROR - " + ex.Message);
            }
        }

        private void SCSLogin_Shown(object sender, EventArgs e)
        {
            SetDefaultPageItems();
        }

        /// <summary>
        /// Also fires when SetWizardPage changes the index, so every navigation passes through
        /// SetDefaultPageItems.
        /// </summary>
        private void wizardPageCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetDefaultPageItems();
        }

        /// <summary>
        /// Selecting the tab that is already current raises no SelectedIndexChanged, so
        /// SetDefaultPageItems does not run again in that case.
        /// </summary>
        public void SetWizardPage(WizardPage page)
        {
            // The enum value is used directly as the tab index, so enum order must match the order
            // pages are added to wizardPageCtrl: tab1=0, tab2=1, tab3=2, tabPage4=3, tab5=4,
            // tabPage1=5, tabPage2=6. Reordering either side sends every button to the wrong page.
            this.wizardPageCtrl.SelectedIndex = (int)page;
        }

        /// <summary>
        /// Restores the folder boxes from the current application paths and clears the account for
        /// a fresh sign-in.
        /// </summary>
        public void ResetAccount()
        {
            // Path.GetDirectoryName takes the parent of the sync folder path. For a root path it
            // returns null, which the TextBox shows as empty.
            this.textBoxFolderPath.Text = Path.GetDirectoryName(SCSSettingControl.GetSyncFolderPath());
            this.textBoxAdvSyncPath.Text = SCSApplicationContext.fPathSync;
            this.textBoxAdvSharePath.Text = SCSApplicationContext.fPathShared;
            this.textBoxAccount.Text = "";
        }

        /// <summary>
        /// Within this form, the proxy page is reached only through this link.
        /// </summary>
        private void linkLabelProxy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SetWizardPage(WizardPage.PROXY);
        }

        /// <summary>
        /// All enabling and disabling of the proxy fields happens in
        /// SetComboBoxProxySetupIndexChanged, which receives every dependent control.
        /// </summary>
        private void comboBoxProxySetup_SelectedIndexChanged(object sender, EventArgs e)
        {
            SCSSettingControl.SetComboBoxProxySetupIndexChanged(sender, this.comboBoxProxyType, this.textBoxProxyAddress, this.textBoxProxyPort, this.checkBoxProxyAuth, this.textBoxProxyUsername, this.textBoxProxyPassword);
        }

        /// <summary>
        /// The setup combo is passed along, so the credential boxes can depend on both the checkbox
        /// and the proxy mode.
        /// </summary>
        private void checkBoxProxyAuth_CheckedChanged(object sender, EventArgs e)
        {
            SCSSettingControl.SetCheckBoxProxyAuthCheckedChanged(sender, this.comboBoxProxySetup, this.textBoxProxyUsername, this.textBoxProxyPassword);
        }

        /// <summary>
        /// Returns without saving; the proxy controls keep whatever was typed.
        /// </summary>
        private void buttonProxyBack_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.SERVER_URL);
        }

        private void buttonProxySave_Click(object sender, EventArgs e)
        {
            // Returns to the server page only after the proxy settings save; on failure the proxy
            // page stays open.
            if (SCSSettingControl.SaveProxySettings(this.comboBoxProxySetup, this.comboBoxProxyType, this.checkBoxProxyAuth, this.textBoxProxyAddress, this.textBoxProxyPort, this.textBoxProxyUsername, this.textBoxProxyPassword))
                SetWizardPage(WizardPage.SERVER_URL);
        }

        private void linkLabelReadme_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SCSUtilities.OpenWebHelp();
        }

        private void linkLabelURL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the text box URL, which is the same as linkLabelURL while on the login page,
            // since it is copied on Next.
            SCSUtilities.OpenWebSite(this.textBoxURL.Text,false);
        }

        private void pictureBoxCheck_MouseHover(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not a PictureBox is ignored.
                if (sender is PictureBox)
                {
                    PictureBox pb = sender as PictureBox;
                    string serverVersion;
                    // Tag is compared by name string, so it must always hold a CheckResultType.
                    // The constructor sets LOADING up front; without it Tag would be null and
                    // ToString would throw here.
                    if (pb.Tag.ToString() == CheckResultType.OK.ToString())
                        serverVersion = SCSFormLogin.sServerVersionString;
                    else if (pb.Tag.ToString() == CheckResultType.ERROR.ToString())
                        serverVersion = MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_NOSERV"].ToString();
                    else
                        serverVersion = MsgTable.MsgHash["MSG_SCSC_LOGIN_RES_SERVCHECK"].ToString();
                    // The text is set again on each hover, so it reflects the Tag at that moment.
                    this.toolTip.SetToolTip(pb, serverVersion);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FORM LOGIN CHECK PICTURE HOVER ERROR - " + ex.Message);
            }
        }

        /// <summary>
        /// The tooltip carries the full URL because the label is capped at 200 pixels wide with an
        /// ellipsis.
        /// </summary>
        private void linkLabelURL_MouseHover(object sender, EventArgs e)
        {
            try
            {
                if (sender is LinkLabel)
                {
                    LinkLabel ll = sender as LinkLabel;
                    this.toolTip.SetToolTip(ll, ll.Text);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FORM LOGIN LINK URL HOVER ERROR - " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the first advanced page; the simple folder box is left as it is.
        /// </summary>
        private void advanceSettingButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.ADV_PATH);
        }

        private void tabPage1_Click(object sender, EventArgs e)
        {
        }

        private void button6_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.SYNC_FOLDER);
        }

        /// <summary>
        /// The sync path is not checked here; CheckSharedPath on the next page tests both boxes
        /// together.
        /// </summary>
        private void advSyncNextButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.ADV_SHARE_PATH);
        }

        private void advShareBackButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.ADV_PATH);
        }

        private void advShareNextButton_Click(object sender, EventArgs e)
        {
            // Moving on to the server page needs the shared path to pass CheckSharedPath against
            // the sync path; otherwise the page stays put.
            if(SCSSettingControl.CheckSharedPath(this.textBoxAdvSharePath, this.textBoxAdvSyncPath))
                SetWizardPage(WizardPage.SERVER_URL);
            
        }

        /// <summary>
        /// Unlike buttonSlctFolder_Click, the chosen folder is stored exactly as returned, without
        /// GetFolderPath and without deriving subpaths.
        /// </summary>
        private void advSyncSlcButton_Click(object sender, EventArgs e)
        {
            try
            {
                SCSSettingControl.HideToolTip(sender);
                string selectedFolder = SCSSettingControl.SelectFolder(this.textBoxAdvSyncPath, this.folderBrowserDialogSync);
                if (!String.IsNullOrEmpty(selectedFolder))
                {
                    this.textBoxAdvSyncPath.Text = selectedFolder;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("FORM LOGIN SELECT FOLDER ERROR - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Same as the sync selector but for the shared box; both use the same folder dialog.
        /// </summary>
        private void advShareSlcButton_Click(object sender, EventArgs e)
        {
            try
            {
                SCSSettingControl.HideToolTip(sender);
                string selectedFolder = SCSSettingControl.SelectFolder(this.textBoxAdvSharePath, this.folderBrowserDialogSync);
                if (!String.IsNullOrEmpty(selectedFolder))
                {
                    this.textBoxAdvSharePath.Text = selectedFolder;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("FORM LOGIN SELECT FOLDER ERROR - {0}", ex.Message));
            }
        }

        private void advSyncCancelButton_Click(object sender, EventArgs e)
        {
            CloseLogin();
        }

        private void advShareCancelButton_Click(object sender, EventArgs e)
        {
            CloseLogin();
        }

        private void defaultPathButton_Click(object sender, EventArgs e)
        {
            UseDefaultPath();
        }

        /// <summary>
        /// The advanced edits stay in their boxes until button1Next_Click overwrites them from the
        /// simple folder.
        /// </summary>
        private void advSyncPrevButton_Click(object sender, EventArgs e)
        {
            SetWizardPage(WizardPage.SYNC_FOLDER);
        }
    }
}
