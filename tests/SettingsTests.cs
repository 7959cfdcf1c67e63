using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MiteNia.Properties;
using Xunit;

namespace MiteNia.Tests
{
    // The settings dialog, the login wizard and the path dialog, driven through their controls in
    // the running client (the first-start wizard is walked by ClientApp).
    [Collection("Client")]
    public class SettingsTests
    {
        private readonly ClientApp app;

        public SettingsTests(ClientApp app)
        {
            this.app = app;
        }

        private static T F<T>(object form, string name)
        {
            // Reads a private field of a form by name; for example, F<Button>(settings,
            // "buttonGeneralOK").
            return ClientApp.Field<T>(form, name);
        }

        // A button of a tab of the settings dialog, pressed with its tab in front.
        private void Press(SCSFormSettings settings, SCSFormSettings.TabPageIndex tab, string button)
        {
            // The tab is brought to the front first, because PerformClick fires only on a button
            // that can be selected, and a button on a hidden tab cannot.
            app.Ui(() => {
                settings.SetTabIndex(tab);
                F<Button>(settings, button).PerformClick();
            });
        }

        private static string Msg(string key)
        {
            // Text in the currently loaded language, so expected strings follow whatever table the
            // client has.
            return MsgTable.MsgHash[key].ToString();
        }

        private string ToolTipOf(Control control)
        {
            // The tooltip is a private static field of SCSSettingControl, read by reflection. Its
            // text is read on the UI thread.
            ToolTip toolTip = (ToolTip)typeof(SCSSettingControl).GetField("sToolTip", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return app.Ui(() => toolTip.GetToolTip(control));
        }

        [Fact]
        public void AccountTabShowsTheSignedInAccountAndItsUsage()
        {
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT));

            // Polled rather than asserted once, since the label and usage box may still change
            // after the dialog opens.
            ClientApp.WaitFor(() => app.Ui(() => F<Label>(settings, "labelAuth2").Text == "Logged in as " + ClientApp.Account + "."
                                                 && F<GroupBox>(settings, "groupBoxUsage").Visible));
            Assert.Equal(app.Server.Url, app.Ui(() => F<LinkLabel>(settings, "linkLabelURL").Text));
            // Closing with Cancel lets the next test open the dialog fresh.
            Press(settings, SCSFormSettings.TabPageIndex.ACCOUNT, "buttonServerCancel");
        }

        [Fact]
        public void TabsLoadTheSettingsOkAndApplySaveThemAndCancelKeepsTheOldOnes()
        {
            // Known values are saved first so the dialog's loaded controls can be checked against
            // them.
            app.Ui(() => {
                Settings.Default.SCSC_SHOW_NOTIFY = false;
                Settings.Default.SCSC_BANDW_DOWN = true;
                Settings.Default.SCSC_BANDW_DOWN_LIMIT = 300;
                Settings.Default.SCSC_PROXY = (int)SCSProxySetupType.NONE;
                Settings.Default.SCSC_PROXY_ADDR = "127.0.0.1";
                Settings.Default.SCSC_PROXY_PORT = 8888;
                Settings.Default.SCSC_SYNC_MODE = (int)SCSFormSettings.SyncMode.ALL;
                Settings.Default.Save();
            });
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => {
                Assert.False(F<CheckBox>(settings, "checkBoxShowNotify").Checked);
                Assert.True(F<CheckBox>(settings, "checkBoxDownloadLimit").Checked);
                Assert.Equal("300", F<TextBox>(settings, "textBoxDownloadLimit").Text);
                Assert.Equal((int)SCSProxySetupType.NONE, F<ComboBox>(settings, "comboBoxProxySetup").SelectedIndex);
                Assert.Equal("127.0.0.1", F<TextBox>(settings, "textBoxProxyAddress").Text);
                Assert.Equal("8888", F<TextBox>(settings, "textBoxProxyPort").Text);
                Assert.True(F<RadioButton>(settings, "radioButtonAll").Checked);
            });
            // The same set of changes is made twice: once discarded with Cancel and once kept with
            // OK.
            Action change = () => {
                F<CheckBox>(settings, "checkBoxShowNotify").Checked = true;
                F<TextBox>(settings, "textBoxDownloadLimit").Text = "500";
                F<ComboBox>(settings, "comboBoxProxySetup").SelectedIndex = (int)SCSProxySetupType.DEFAULT;
                F<RadioButton>(settings, "radioButtonOnly").Checked = true;
            };

            app.Ui(change);
            // One Cancel discards changes made on several tabs. The saved limit stays 300, and
            // reopening shows 300 again, so the dialog reloads from the settings.
            Press(settings, SCSFormSettings.TabPageIndex.NETWORK, "buttonNetworkCancel");
            Assert.False(app.Ui(() => settings.Visible));
            Assert.Equal("300", app.SavedSetting("SCSC_BANDW_DOWN_LIMIT"));
            app.OpenSettings();
            Assert.Equal("300", app.Ui(() => F<TextBox>(settings, "textBoxDownloadLimit").Text));

            app.Ui(change);
            // OK on the General tab also saves changes from the other tabs. The asserts give their
            // stored forms: "1" for the DEFAULT proxy and "0" for radioButtonOnly.
            Press(settings, SCSFormSettings.TabPageIndex.GENERAL, "buttonGeneralOK");
            Assert.False(app.Ui(() => settings.Visible));
            Assert.Equal("True", app.SavedSetting("SCSC_SHOW_NOTIFY"));
            Assert.Equal("500", app.SavedSetting("SCSC_BANDW_DOWN_LIMIT"));
            Assert.Equal("1", app.SavedSetting("SCSC_PROXY"));
            Assert.Equal("0", app.SavedSetting("SCSC_SYNC_MODE"));

            app.OpenSettings();
            try {
                app.Ui(() => F<CheckBox>(settings, "checkBoxTrustSSL").Checked = true);
                Press(settings, SCSFormSettings.TabPageIndex.GENERAL, "buttonGeneralApply");
                // Apply saves but keeps the dialog open, and disables itself until the next
                // change.
                Assert.True(app.Ui(() => settings.Visible && !F<Button>(settings, "buttonGeneralApply").Enabled));
                Assert.Equal("True", app.SavedSetting("SCSC_SSL_ALL_TRUST"));
                Assert.True(SCSStatus.isTrustedSSL);
                // the trust is for the server's host, not for a certificate of any other
                using (TlsFront front = new TlsFront(app.Server.Port))
                    Assert.Equal(SCSWebResponse.RetCode.ERR_SSL, SCSUtilities.SendWebRequest(front.Url.Replace("127.0.0.1", "localhost") + "/api/version").retCode);
            }
            finally {
                // Trust is turned off again so later tests start untrusted.
                app.Ui(() => F<CheckBox>(settings, "checkBoxTrustSSL").Checked = false);
                Press(settings, SCSFormSettings.TabPageIndex.GENERAL, "buttonGeneralOK");
            }
        }

        [Fact]
        public void SwitchingTheLanguageRetextsTheDialogTheTrayMenuAndThePipeTexts()
        {
            SCSFormSettings settings = app.OpenSettings();
            try {
                // GetOrder gives JP's index in the language combo.
                app.Ui(() => F<ComboBox>(settings, "comboBoxLang").SelectedIndex = MsgTable.LangType.JP.GetOrder());
                Press(settings, SCSFormSettings.TabPageIndex.GENERAL, "buttonGeneralApply");
                Assert.Equal("ObbeTor 設定", app.Ui(() => settings.Text));
                // The tray menu is retexted as well as the dialog.
                Assert.Contains("設定...", app.Ui(() => SCSStatus.sNotifyIcon.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray()));
                // what the pipe GetMsgTable serves (not asked through the pipe: other tests run clients
                // of their own on the same pipe names)
                Assert.Contains("公開リンクを取得", (string)typeof(SCSPipeServer).GetField("msgString", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
                Assert.Equal("jp", app.SavedSetting("SCSC_LANG"));
            }
            finally {
                // English is restored and saved; the title check below confirms it.
                app.Ui(() => F<ComboBox>(settings, "comboBoxLang").SelectedIndex = MsgTable.LangType.EN.GetOrder());
                Press(settings, SCSFormSettings.TabPageIndex.GENERAL, "buttonGeneralOK");
            }
            Assert.Equal("ObbeTor Settings", app.Ui(() => settings.Text));
        }

        [Fact]
        public void WizardGoesBackRefusesAnEmptyUrlMarksADeadServerAndCancels()
        {
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT));
            // Switch opens the wizard on its SYNC_FOLDER page.
            app.Click(app.Ui(() => F<Button>(settings, "buttonSwitch")));
            SCSFormLogin wizard = app.Form<SCSFormLogin>();
            Assert.Equal(SCSFormLogin.WizardPage.SYNC_FOLDER, app.Page(wizard));

            // The folder page holds the folder of the sync folder, so Next keeps the paths.
            app.Ui(() => F<Button>(wizard, "button1Next").PerformClick());
            Assert.Equal(SCSApplicationContext.fPathSync, app.Ui(() => F<TextBox>(wizard, "textBoxAdvSyncPath").Text));
            app.Ui(() => F<Button>(wizard, "button2Back").PerformClick());
            Assert.Equal(SCSFormLogin.WizardPage.SYNC_FOLDER, app.Page(wizard));
            app.Ui(() => F<Button>(wizard, "button1Next").PerformClick());

            TextBox url = F<TextBox>(wizard, "textBoxURL");
            app.Ui(() => {
                // An empty URL with the box left runs the leave handling. Next must then stay on
                // SERVER_URL and set the URL error tooltip.
                url.Text = "";
                SCSSettingControl.LeaveTextBox(url);
                F<Button>(wizard, "button2Next").PerformClick();
            });
            Assert.Equal(SCSFormLogin.WizardPage.SERVER_URL, app.Page(wizard));
            Assert.Equal(Msg("MSG_SCSC_LOGIN_RES_URL_ERROR"), ToolTipOf(url));

            // Nothing listens on this port. Next still moves to LOGIN, where the server check ends
            // with the picture tagged ERROR.
            app.Type(url, "http://127.0.0.1:" + ServerStandIn.FreePort());
            app.Ui(() => F<Button>(wizard, "button2Next").PerformClick());
            Assert.Equal(SCSFormLogin.WizardPage.LOGIN, app.Page(wizard));
            ClientApp.WaitFor(() => app.Ui(() => F<PictureBox>(wizard, "pictureBoxCheck").Tag.ToString()) == "ERROR");

            // Going back and cancelling leaves the saved server and account untouched.
            app.Ui(() => F<Button>(wizard, "button3Back").PerformClick());
            app.Ui(() => F<Button>(wizard, "button2Cancel").PerformClick());
            ClientApp.WaitFor(() => app.Ui(() => wizard.IsDisposed || !wizard.Visible));
            Assert.Equal(app.Server.Url, Settings.Default.SCSC_SERVURL);
            Assert.Equal(ClientApp.Account, Settings.Default.SCSC_ACCOUNT);
            Press(settings, SCSFormSettings.TabPageIndex.ACCOUNT, "buttonServerCancel");
        }

        [Fact]
        public void WizardTellsAWrongPasswordAboveAllWindowsAndLetsTryAgain()
        {
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT));
            app.Click(app.Ui(() => F<Button>(settings, "buttonLogin")));
            SCSFormLogin wizard = app.Form<SCSFormLogin>();
            Assert.Equal(SCSFormLogin.WizardPage.LOGIN, app.Page(wizard));
            // A wrong password makes Login show a box joining the general and the password error
            // texts. After OK the button is enabled again on the same page.
            app.Type(F<TextBox>(wizard, "textBoxPwd"), "wrong");
            app.Ui(() => F<Button>(wizard, "button3Login").PerformClick());

            Assert.Equal(Msg("MSG_SCSC_LOGIN_RES_ERROR") + ": " + Msg("MSG_SCSC_LOGIN_RES_PASSWD_ERROR"), app.AnswerMessageBox("OK"));
            ClientApp.WaitFor(() => app.Ui(() => F<Button>(wizard, "button3Login").Enabled));
            Assert.Equal(SCSFormLogin.WizardPage.LOGIN, app.Page(wizard));

            // a sync folder that can't be made is told, and the login can be tried again
            string file = Path.Combine(app.Home, "a-file");
            File.WriteAllText(file, "");
            // A sync folder under a regular file cannot be created, so login shows the settings
            // save error.
            app.Ui(() => F<TextBox>(wizard, "textBoxAdvSyncPath").Text = Path.Combine(file, "Sync"));
            app.Click(F<Button>(wizard, "button3Login"));
            Assert.StartsWith(Msg("MSG_SCSC_SETTINGS_ERR_SAVE"), app.AnswerMessageBox("OK"));
            ClientApp.WaitFor(() => app.Ui(() => F<Button>(wizard, "button3Login").Enabled && !F<PictureBox>(wizard, "pictureBoxLoading").Visible));
            app.Ui(() => F<Button>(wizard, "button3Cancel").PerformClick());
            ClientApp.WaitFor(() => app.Ui(() => wizard.IsDisposed || !wizard.Visible));
            Press(settings, SCSFormSettings.TabPageIndex.ACCOUNT, "buttonServerCancel");
            // the login attempt paused sync
            app.Ui(() => SCSApplicationContext.InitSync());
            // InitSync restarts sync; the test waits until it is no longer paused.
            ClientApp.WaitFor(() => !SCSStatus.IsPaused());
        }

        [Fact]
        public void WizardProxyPageSavesTheProxyKeepingItsAuthenticationAndReturnsToTheServerPage()
        {
            app.Ui(() => {
                // Proxy authentication is saved on first, to check that the proxy page keeps it.
                Settings.Default.SCSC_PROXY_AUTH = true;
                Settings.Default.Save();
            });
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT));
            app.Click(app.Ui(() => F<Button>(settings, "buttonLogin")));
            SCSFormLogin wizard = app.Form<SCSFormLogin>();
            app.Ui(() => wizard.SetWizardPage(SCSFormLogin.WizardPage.SERVER_URL));
            // The proxy link handler is invoked by reflection with a null sender and null event
            // arguments.
            app.Ui(() => typeof(SCSFormLogin).GetMethod("linkLabelProxy_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                                               .Invoke(wizard, new object[] { null, null }));
            Assert.Equal(SCSFormLogin.WizardPage.PROXY, app.Page(wizard));

            app.Ui(() => {
                // Saving NONE stores "0", keeps the authentication setting "True" and returns to
                // SERVER_URL.
                F<ComboBox>(wizard, "comboBoxProxySetup").SelectedIndex = (int)SCSProxySetupType.NONE;
                F<Button>(wizard, "buttonProxySave").PerformClick();
            });
            Assert.Equal(SCSFormLogin.WizardPage.SERVER_URL, app.Page(wizard));
            Assert.Equal("0", app.SavedSetting("SCSC_PROXY"));
            Assert.Equal("True", app.SavedSetting("SCSC_PROXY_AUTH"));

            // Signs in again with the test account so the client stays signed in after the test.
            app.SignIn(wizard, app.Server.Url, ClientApp.Account, ClientApp.Password);
            // "End" leaves sync paused; OK then offers to start it.
            app.Ui(() => F<Button>(wizard, "button4End").PerformClick());
            ClientApp.WaitFor(() => app.Ui(() => wizard.IsDisposed || !wizard.Visible));
            Assert.True(SCSStatus.IsPaused());
            // Unchecking proxy authentication and pressing OK on the Network tab brings up the
            // start-sync question, answered Yes.
            app.Ui(() => F<CheckBox>(settings, "checkBoxProxyAuth").Checked = false);
            app.Click(() => Press(settings, SCSFormSettings.TabPageIndex.NETWORK, "buttonNetworkOK"));
            Assert.Equal(Msg("MSG_SCSC_START_SYNC_YESNO"), app.AnswerMessageBox("Yes"));
            ClientApp.WaitFor(() => !SCSStatus.IsPaused());
        }

        [Fact]
        public void EmptyingTheRecycleBinAsksAndShowsItEmpty()
        {
            string file = Path.Combine(SCSApplicationContext.fPathSync, "to-bin.txt");
            File.WriteAllText(file, "into the recycle bin");
            // Each wait allows up to 60 s. The file must reach the server before its deletion can
            // move it to the recycle bin there.
            ClientApp.WaitFor(() => SCSUtilIO.IsServPathExists("/to-bin.txt", SCSSyncType.SYNC), 60000);
            File.Delete(file);
            ClientApp.WaitFor(() => !SCSUtilIO.IsServPathExists("/to-bin.txt", SCSSyncType.SYNC), 60000);

            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT));
            // Text of an empty recycle bin: the RECBIN message formatted with a size of 0.
            string empty = string.Format(Msg("MSG_SCSC_USAGE_STATUS_RECBIN"), ExtensionMethods.ToFileSize(0, 1024));
            // Waits until the usage box shows a bin that is not empty.
            ClientApp.WaitFor(() => app.Ui(() => F<GroupBox>(settings, "groupBoxUsage").Visible && F<Label>(settings, "labelRecBin").Text != empty));

            LinkLabel link = F<LinkLabel>(settings, "linkLabelCleanRecBin");
            // The clean handler is invoked by reflection with the link as sender. It goes through
            // app.Click because it opens a confirmation box.
            app.Click(() => typeof(SCSFormSettings).GetMethod("cleanRecBin_click", BindingFlags.Instance | BindingFlags.NonPublic)
                                                   .Invoke(settings, new object[] { link, null }));
            Assert.Equal(Msg("MSG_SCSC_SETTINGS_CLEAN_RECBIN_CONFIRM"), app.AnswerMessageBox("Yes"));
            ClientApp.WaitFor(() => app.Ui(() => F<Label>(settings, "labelRecBin").Text) == empty);
            Press(settings, SCSFormSettings.TabPageIndex.ACCOUNT, "buttonServerCancel");
        }

        [Fact]
        public void HintTextShowsUntilTypedComesBackWhenLeftEmptyAndMasksNoPassword()
        {
            app.Ui(() => {
                TextBox box = new TextBox();
                // An empty value shows the hint and counts as not edited. Entering keeps the hint
                // until the first key press resets the box.
                SCSSettingControl.SetTextBox(box, "", "hint", false);
                Assert.Equal("hint", box.Text);
                Assert.False(SCSSettingControl.IsTextBoxEdited(box));
                SCSSettingControl.EnterTextBox(box);
                Assert.Equal("hint", box.Text);
                SCSSettingControl.ResetTextBox(box);       // first key press
                box.Text = "typed";
                Assert.True(SCSSettingControl.IsTextBoxEdited(box));
                SCSSettingControl.ResetTextBox(box);
                Assert.Equal("typed", box.Text);
                box.Text = "";
                // Leaving the box empty brings the hint back and clears the edited state.
                SCSSettingControl.LeaveTextBox(box);
                Assert.Equal("hint", box.Text);
                Assert.False(SCSSettingControl.IsTextBoxEdited(box));

                TextBox password = new TextBox();
                // A password box shows its hint unmasked. Entering clears it and turns masking on,
                // and leaving it empty restores the unmasked hint.
                SCSSettingControl.SetTextBox(password, "", "Password", true);
                Assert.False(password.UseSystemPasswordChar);
                SCSSettingControl.EnterPasswordTextBox(password);
                Assert.Equal("", password.Text);
                Assert.True(password.UseSystemPasswordChar);
                SCSSettingControl.LeaveTextBox(password);
                Assert.Equal("Password", password.Text);
                Assert.False(password.UseSystemPasswordChar);
            });
        }

        [Fact]
        public void ManualProxyWithoutAPortTakesTheDefaultOneAndAPortAboveTheRangeIsRefused()
        {
            SCSFormSettings settings = app.OpenSettings();
            ComboBox setup = F<ComboBox>(settings, "comboBoxProxySetup");
            TextBox port = F<TextBox>(settings, "textBoxProxyPort");
            // Calls SaveProxySettings directly with the dialog's controls; it returns whether the
            // settings were saved.
            Func<bool> save = () => SCSSettingControl.SaveProxySettings(setup, F<ComboBox>(settings, "comboBoxProxyType"), F<CheckBox>(settings, "checkBoxProxyAuth"),
                F<TextBox>(settings, "textBoxProxyAddress"), port, F<TextBox>(settings, "textBoxProxyUsername"), F<TextBox>(settings, "textBoxProxyPassword"));
            try {
                app.Ui(() => {
                    setup.SelectedIndex = (int)SCSProxySetupType.MANUAL;
                    port.Text = "";
                    // An empty port shows its hint after leaving, and saving then stores
                    // DEF_PROXY_PORT.
                    SCSSettingControl.LeaveTextBox(port);
                    Assert.True(save());
                });
                Assert.Equal(SCSUtilities.DEF_PROXY_PORT.ToString(), app.SavedSetting("SCSC_PROXY_PORT"));

                // 65536 is one above the highest TCP port, 65535.
                app.Type(port, "65536");
                bool saved = true;
                // saved is set inside the click, and the wait below reads it until save has
                // returned false; the stored port stays the default.
                app.Click(() => saved = save());
                Assert.Equal(Msg("MSG_SCSC_SETTINGS_ERR_PROXY_PORT"), app.AnswerMessageBox("OK"));
                ClientApp.WaitFor(() => !app.Ui(() => saved));
                Assert.Equal(SCSUtilities.DEF_PROXY_PORT.ToString(), app.SavedSetting("SCSC_PROXY_PORT"));
            }
            finally {
                // Restores NONE and saves it, then cancels the dialog.
                app.Ui(() => {
                    setup.SelectedIndex = (int)SCSProxySetupType.NONE;
                    save();
                });
                Press(settings, SCSFormSettings.TabPageIndex.NETWORK, "buttonNetworkCancel");
            }
        }

        [Fact]
        public void SharedPathBesideTheSyncPathIsTakenEvenWithTheSameBeginningButTheSamePathIsNot()
        {
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.SYNC));
            app.Click(app.Ui(() => F<Button>(settings, "buttonSetupPath")));
            SCSFormPathSetting dialog = app.Form<SCSFormPathSetting>();
            TextBox shared = F<TextBox>(dialog, "textBoxAdvSharePath");
            // The sync path with "Shared" appended and no separator, so ".../Sync" gives
            // ".../SyncShared": a sibling sharing the same beginning.
            string beside = SCSApplicationContext.fPathSync + "Shared";

            app.Ui(() => {
                F<Button>(dialog, "advSyncNextButton").PerformClick();
                // The sync path with a trailing separator is the same folder, so the dialog
                // refuses it and stays open.
                shared.Text = SCSApplicationContext.fPathSync + Path.DirectorySeparatorChar;
                F<Button>(dialog, "advShareNextButton").PerformClick();
            });
            Assert.True(app.Ui(() => dialog.Visible));
            app.Ui(() => {
                shared.Text = beside;
                F<Button>(dialog, "advShareNextButton").PerformClick();
            });
            // The sibling path is accepted: the dialog closes and the settings box takes the new
            // path.
            ClientApp.WaitFor(() => app.Ui(() => dialog.IsDisposed || !dialog.Visible));
            Assert.Equal(beside, app.Ui(() => F<TextBox>(settings, "textBoxSharedPath").Text));
            Press(settings, SCSFormSettings.TabPageIndex.SYNC, "buttonLocalCancel");
        }

        [Fact]
        public void ChosenFolderGetsItsOwnObbeTorFolderUnlessItIsOne()
        {
            string chosen = Path.Combine(app.Home, "Data");
            // GetFolderPath appends DEF_PATH_ROOT unless the chosen path already ends in it, so
            // the folder is never doubled.
            Assert.Equal(Path.Combine(chosen, SCSUtilIO.DEF_PATH_ROOT), SCSSettingControl.GetFolderPath(chosen));
            Assert.Equal(Path.Combine(chosen, SCSUtilIO.DEF_PATH_ROOT), SCSSettingControl.GetFolderPath(Path.Combine(chosen, SCSUtilIO.DEF_PATH_ROOT)));
        }

        [Fact]
        public void SigningInWithAnotherFolderFillsItFromTheServerAndDeletesNothingThere()
        {
            // A file is put on the server first; the new folder must then receive it.
            File.WriteAllText(Path.Combine(SCSApplicationContext.fPathSync, "kept.txt"), "on the server");
            ClientApp.WaitFor(() => SCSUtilIO.IsServPathExists("/kept.txt", SCSSyncType.SYNC), 60000);
            string root = Path.Combine(app.Home, "Fresh", SCSUtilIO.DEF_PATH_ROOT);

            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.ACCOUNT));
            app.Click(app.Ui(() => F<Button>(settings, "buttonSwitch")));
            SCSFormLogin wizard = app.Form<SCSFormLogin>();
            app.Ui(() => {
                // The folder is chosen on the wizard's first page before signing in and starting
                // sync there.
                F<TextBox>(wizard, "textBoxFolderPath").Text = root;
                F<Button>(wizard, "button1Next").PerformClick();
            });
            app.SignIn(wizard, app.Server.Url, ClientApp.Account, ClientApp.Password);
            app.Ui(() => F<Button>(wizard, "button4Sync").PerformClick());

            ClientApp.WaitFor(() => File.Exists(Path.Combine(SCSSettingControl.GetSyncPath(root), "kept.txt")), 60000);
            // The file is still on the server, so filling the new folder deleted nothing.
            Assert.True(SCSUtilIO.IsServPathExists("/kept.txt", SCSSyncType.SYNC));
        }

        [Fact]
        public void ProxyPortThatIsNotANumberIsRefusedWithItsMessage()
        {
            // The stored proxy setting is kept so it can be checked as unchanged after the
            // refusal.
            string saved = app.SavedSetting("SCSC_PROXY");
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => {
                settings.SetTabIndex(SCSFormSettings.TabPageIndex.NETWORK);
                F<ComboBox>(settings, "comboBoxProxySetup").SelectedIndex = (int)SCSProxySetupType.MANUAL;
            });
            // "80a" is not a number; OK shows the port error and puts the Network tab in front,
            // and the dialog stays open.
            app.Type(F<TextBox>(settings, "textBoxProxyPort"), "80a");
            app.Click(app.Ui(() => F<Button>(settings, "buttonNetworkOK")));

            Assert.Equal(Msg("MSG_SCSC_SETTINGS_ERR_PROXY_PORT"), app.AnswerMessageBox("OK"));
            ClientApp.WaitFor(() => app.Ui(() => F<TabControl>(settings, "tabControl").SelectedIndex) == (int)SCSFormSettings.TabPageIndex.NETWORK);
            Assert.True(app.Ui(() => settings.Visible));
            Assert.Equal(saved, app.SavedSetting("SCSC_PROXY"));
            Press(settings, SCSFormSettings.TabPageIndex.NETWORK, "buttonNetworkCancel");
        }

        [Fact]
        public void SharedPathInsideTheSyncPathIsRefused()
        {
            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.SYNC));
            app.Click(app.Ui(() => F<Button>(settings, "buttonSetupPath")));
            SCSFormPathSetting dialog = app.Form<SCSFormPathSetting>();

            TextBox shared = F<TextBox>(dialog, "textBoxAdvSharePath");
            app.Ui(() => {
                F<Button>(dialog, "advSyncNextButton").PerformClick();
                // A shared folder inside the sync folder is refused with the path warning tooltip.
                // The settings keep the old shared path.
                shared.Text = Path.Combine(SCSApplicationContext.fPathSync, "Shared");
                F<Button>(dialog, "advShareNextButton").PerformClick();
            });
            Assert.True(app.Ui(() => dialog.Visible));
            Assert.Equal(Msg("MSG_SCSC_LOGIN_WARN_PATH"), ToolTipOf(shared));
            Assert.Equal(SCSApplicationContext.fPathShared, app.Ui(() => F<TextBox>(settings, "textBoxSharedPath").Text));

            app.Ui(() => F<Button>(dialog, "advShareCancelButton").PerformClick());
            Press(settings, SCSFormSettings.TabPageIndex.SYNC, "buttonLocalCancel");
        }

        [Fact]
        public void AnotherSyncFolderGetsTheContentWithProgressAndSyncGoesOnThere()
        {
            File.WriteAllText(Path.Combine(SCSApplicationContext.fPathSync, "copied.txt"), "from the old folder");
            string root = Path.Combine(app.Home, "Elsewhere", SCSUtilIO.DEF_PATH_ROOT);
            // GetSyncPath and GetSharedPath derive both folders from the same root.
            string sync = SCSSettingControl.GetSyncPath(root);

            SCSFormSettings settings = app.OpenSettings();
            app.Ui(() => settings.SetTabIndex(SCSFormSettings.TabPageIndex.SYNC));
            app.Click(app.Ui(() => F<Button>(settings, "buttonSetupPath")));
            SCSFormPathSetting dialog = app.Form<SCSFormPathSetting>();
            app.Ui(() => {
                F<TextBox>(dialog, "textBoxAdvSyncPath").Text = sync;
                F<Button>(dialog, "advSyncNextButton").PerformClick();
                F<TextBox>(dialog, "textBoxAdvSharePath").Text = SCSSettingControl.GetSharedPath(root);
                F<Button>(dialog, "advShareNextButton").PerformClick();
            });
            Button setupPath = F<Button>(settings, "buttonSetupPath");
            List<string> progress = new List<string>();
            // Records every text of the setup button, where the copy progress is shown.
            app.Ui(() => setupPath.TextChanged += (s, e) => progress.Add(setupPath.Text));
            Press(settings, SCSFormSettings.TabPageIndex.SYNC, "buttonLocalOK");

            ClientApp.WaitFor(() => app.SavedSetting("SCSC_SYNC_PATH") == sync);
            Assert.Equal("from the old folder", File.ReadAllText(Path.Combine(sync, "copied.txt")));
            // Passes if any recorded text equals the progress message for a percentage from 0 to
            // 100.
            Assert.NotEmpty(Enumerable.Range(0, 101).Select(percent => string.Format(Msg("MSG_SCSC_SETTINGS_COPY_PROGRESS"), percent)).Intersect(app.Ui(() => progress.ToArray())));
            Assert.Equal(SCSSettingControl.GetSharedPath(root), app.SavedSetting("SCSC_SHARED_PATH"));
            // The context now syncs from the new folder; a file made there must reach the server.
            Assert.Equal(sync, SCSApplicationContext.fPathSync);

            File.WriteAllText(Path.Combine(sync, "after.txt"), "made in the new folder");
            ClientApp.WaitFor(() => SCSUtilIO.IsServPathExists("/after.txt", SCSSyncType.SYNC), 60000);
        }

        [Fact]
        public void UntrustedServerCertificateIsAskedAndTrustLetsTheLoginCheckThrough()
        {
            using (TlsFront front = new TlsFront(app.Server.Port)) {
                try {
                    app.Ui(() => {
                        // Pointed at the TLS front. The trust flags are reset and the validation
                        // callback is cleared, so the client's own check runs as if never asked.
                        Settings.Default.SCSC_SERVURL = front.Url;
                        SCSStatus.isAskedTrustSSL = false;
                        SCSStatus.isTrustedSSL = false;
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    });
                    Assert.Equal(SCSUserAPI.UserAPIRetCode.ERR_SSL, SCSUserAPI.AuthCheckSession());

                    // InitSync asks about the certificate in a CustomMessageBox. Its Yes button is
                    // found among all nested controls and clicked on the box's own thread.
                    app.Ui(() => SCSApplicationContext.InitSync());
                    CustomMessageBox prompt = app.Form<CustomMessageBox>();
                    prompt.Invoke(new Action(() => AllControls(prompt).OfType<Button>()
                                                              .First(b => b.DialogResult == DialogResult.Yes).PerformClick()));

                    ClientApp.WaitFor(() => SCSStatus.isTrustedSSL);
                    Assert.Equal(SCSUserAPI.UserAPIRetCode.OK, SCSUserAPI.AuthCheckSession());
                    // Waits until the network error is cleared and the settings dialog is not
                    // shown.
                    ClientApp.WaitFor(() => !SCSStatus.isNetworkError && app.Ui(() => !SCSApplicationContext.sSCSFormSettings.Visible));
                }
                finally {
                    app.Ui(() => Settings.Default.SCSC_SERVURL = app.Server.Url);
                }
            }
        }

        [Fact]
        public void UntrustedServerCertificateIsAskedAtLoginAndTrustLetsTheLoginThrough()
        {
            using (TlsFront front = new TlsFront(app.Server.Port)) {
                try {
                    app.Ui(() => {
                        SCSStatus.isAskedTrustSSL = true;
                        SCSStatus.isTrustedSSL = false;
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    });
                    // Login runs on a worker task so the certificate prompt can be answered while
                    // it waits.
                    Task<SCSUserAPI.UserAPIRetCode> login = Task.Run(() => SCSUserAPI.AuthLogin(front.Url, ClientApp.Account, ClientApp.Password));
                    CustomMessageBox prompt = app.Form<CustomMessageBox>();
                    prompt.Invoke(new Action(() => AllControls(prompt).OfType<Button>()
                                                              .First(b => b.DialogResult == DialogResult.Yes).PerformClick()));
                    Assert.Equal(SCSUserAPI.UserAPIRetCode.OK, login.Result);
                }
                finally {
                    SCSUserAPI.AuthLogin(app.Server.Url, ClientApp.Account, ClientApp.Password);
                }
            }
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            // Depth first: each control followed by all of its descendants.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        // A self-signed HTTPS front for the server stand-in: TLS on a port of its own, the bytes
        // passed on to the stand-in.
        private class TlsFront : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly X509Certificate2 cert;
            public readonly string Url;

            public TlsFront(int port)
            {
                string dir = Path.Combine(Path.GetTempPath(), "tlsfront-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                // Uses openssl to make a new key and a self-signed certificate for CN=localhost in
                // a temporary folder.
                Run("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=localhost", dir);
                // 3DES and SHA-1, which Mono's PKCS#12 reader knows
                Run("pkcs12 -export -out cert.pfx -inkey key.pem -in cert.pem -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", dir);
                cert = new X509Certificate2(Path.Combine(dir, "cert.pfx"), "");
                Url = "https://127.0.0.1:" + ServerStandIn.Accept(listener, client => Serve(client, port));
            }

            private static void Run(string args, string dir)
            {
                Process p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
                // Standard error is read to the end before WaitForExit, so a full error pipe
                // cannot stall the child while it is being waited on.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }

            private void Serve(TcpClient client, int port)
            {
                try {
                    using (client)
                    using (TcpClient back = new TcpClient("127.0.0.1", port))
                    using (SslStream ssl = new SslStream(client.GetStream())) {
                        ssl.AuthenticateAsServer(cert);
                        Stream stream = back.GetStream();
                        new Thread(() => { try { ssl.CopyTo(stream); } catch (Exception) { } }) { IsBackground = true }.Start();
                        stream.CopyTo(ssl);
                    }
                }
                catch (Exception) { }  // the client did not trust the certificate, or a side closed
            }

            public void Dispose()
            {
                // Stop makes the accept loop end; connections already open keep running on their
                // own threads.
                listener.Stop();
            }
        }
    }
}
