using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("MiteNia.Tests.ClientLast", "MiteNia.Tests")]

namespace MiteNia.Tests
{
    // The client started through its own Main on a UI thread and signed in to the server stand-in
    // through the first-start wizard, so that sync runs. The client is static throughout, so there
    // is one per test run: every test that drives it is in this collection, which runs last (the
    // client keeps its pipes, with their fixed names, and its statics until the process ends).
    public class ClientApp : IDisposable
    {
        public const string Account = "alice@local", Password = "secret";
        // HOME and TMPDIR come from the test command: Mono reads them once, when it starts.
        public readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public readonly ServerStandIn Server;
        private Control ui;

        public ClientApp()
        {
            Server = new ServerStandIn(Account + ":" + Password + ":100");

            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() => {
                // The client's UI thread. Mono posts every BackgroundWorker completion through one
                // control, made on the thread of the first WinForms use (maybe an earlier test's).
                ui = new Control();
                ui.CreateControl();
                FieldInfo post = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
                if (post != null) post.SetValue(null, ui);
                Properties.Settings.Default.Reset();
                Properties.Settings.Default.SCSC_AUTO_CHECK_UPDATE = false;
                Properties.Settings.Default.SCSC_RUN_STARTUP = false;
                Properties.Settings.Default.Save();
                created.Set();
                typeof(SCSApplicationContext).Assembly.EntryPoint.Invoke(null, null);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            created.WaitOne();

            // First start: no sync folder and no login, so the settings open with the login
            // message, then the wizard.
            string message = AnswerMessageBox("OK");
            Assert.Equal(MsgTable.MsgHash["MSG_SCSC_SETTINGS_ERR_AUTH"], message);
            SCSFormLogin wizard = Form<SCSFormLogin>();
            Assert.Equal(SCSSettingControl.GetDefaultSyncFolderPath(), Ui(() => Field<TextBox>(wizard, "textBoxFolderPath").Text));
            Ui(() => Field<Button>(wizard, "button1Next").PerformClick());
            SignIn(wizard, Server.Url, Account, Password);
            Ui(() => Field<Button>(wizard, "button4Sync").PerformClick());
            WaitFor(() => SCSPolling.isInited);
        }

        public SCSFormLogin.WizardPage Page(SCSFormLogin wizard)
        {
            return Ui(() => (SCSFormLogin.WizardPage)Field<TabControl>(wizard, "wizardPageCtrl").SelectedIndex);
        }

        // Types into a text box the way a user does (the key press takes away the hint).
        public void Type(TextBox textBox, string text)
        {
            Ui(() => {
                textBox.Focus();
                SCSSettingControl.ResetTextBox(textBox);
                textBox.Text = text;
            });
        }

        // The wizard from its server page to its finish page.
        public void SignIn(SCSFormLogin wizard, string url, string account, string password)
        {
            Assert.Equal(SCSFormLogin.WizardPage.SERVER_URL, Page(wizard));
            Type(Field<TextBox>(wizard, "textBoxURL"), url);
            Ui(() => Field<Button>(wizard, "button2Next").PerformClick());
            Assert.Equal(SCSFormLogin.WizardPage.LOGIN, Page(wizard));
            WaitFor(() => Ui(() => Field<PictureBox>(wizard, "pictureBoxCheck").Tag.ToString()) == "OK");
            Type(Field<TextBox>(wizard, "textBoxAccount"), account);
            Type(Field<TextBox>(wizard, "textBoxPwd"), password);
            Ui(() => Field<Button>(wizard, "button3Login").PerformClick());
            WaitFor(() => Page(wizard) == SCSFormLogin.WizardPage.FINISH);
        }

        public void Ui(Action action)
        {
            ui.Invoke(action);
        }

        public T Ui<T>(Func<T> func)
        {
            return (T)ui.Invoke(func);
        }

        // For a click that opens a modal dialog: the click runs on the UI thread while the test
        // goes on.
        public void Click(Button button)
        {
            Click(button.PerformClick);
        }

        public void Click(Action click)
        {
            ui.BeginInvoke(click);
        }

        public static void WaitFor(Func<bool> condition, int timeout = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition()) {
                if (DateTime.Now > end) throw new TimeoutException();
                Thread.Sleep(100);
            }
        }

        // The open form of type T (a dialog may be shown from any thread).
        public T Form<T>(Func<T, bool> match = null) where T : Form
        {
            T form = null;
            WaitFor(() => (form = Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f))))) != null);
            return form;
        }

        // The settings dialog, opened from the tray menu.
        public SCSFormSettings OpenSettings()
        {
            Ui(() => SCSStatus.sNotifyIcon.ContextMenu.MenuItems.Cast<MenuItem>()
                         .First(m => m.Text == MsgTable.MsgHash["MSG_SCSC_MENU_SETTINGS"].ToString()).PerformClick());
            return SCSApplicationContext.sSCSFormSettings;
        }

        public static T Field<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
        }

        // A MessageBox (a form of its own under Mono): its text, after pressing the button named.
        public string AnswerMessageBox(string buttonText)
        {
            Form box = Form<Form>(f => f.GetType().Name == "MessageBoxForm");
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            box.Invoke(new Action(() => box.Controls.OfType<Button>().First(b => b.Text == buttonText).PerformClick()));
            return text;
        }

        // user.config as saved: what the client finds after a restart.
        public string SavedSetting(string name)
        {
            string file = Directory.GetFiles(Path.Combine(Home, ".local", "share"), "user.config", SearchOption.AllDirectories).Single();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // the client may be writing it just now
            WaitFor(() => { try { doc.Load(file); return true; } catch (System.Xml.XmlException) { return false; } catch (IOException) { return false; } });
            System.Xml.XmlNode value = doc.SelectSingleNode("//setting[@name='" + name + "']/value");
            return value == null ? null : value.InnerText;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Client")]
    public class ClientCollection : ICollectionFixture<ClientApp>
    {
    }

    public class ClientLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "Client" ? 1 : 0);
        }
    }
}
