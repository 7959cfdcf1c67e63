/*
 * Tests SCSUpdater's CHECK, ASK and FULL runs against one ServerStandIn that the whole class
 * shares as a fixture; Publish writes the version and package that the server offers into its data
 * folder. CHECK and ASK run in this process and are read through SCSFormAbout's controls and
 * callbacks, while Pump runs the WinForms message loop during the wait. FULL runs in a separate
 * AppDomain based in a copy of the build and passes its options in and its results out as
 * AppDomain data. It uses FakeClient to answer on the updater pipe, except in the test that starts
 * a real client process. Tests in the "MsgTable" collection don't run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MiteNia.Properties;
using Xunit;

namespace MiteNia.Tests
{
    // The About box's update check, the check at start and the updater's full run, against the server stand-in's
    // update check and package. A full run installs into the folder the updater runs from, so it runs in an
    // AppDomain based in a copy of the build.
    [Collection("MsgTable")]
    public class UpdaterTests : IClassFixture<UpdaterTests.StandIn>
    {
        /// <summary>
        /// A parameterless type that xUnit can build once and hand to every test in the class.
        /// </summary>
        public class StandIn : ServerStandIn
        {
            public StandIn() : base() { }
        }

        private readonly StandIn server;
        private readonly string home = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        private static readonly Version ClientVersion = typeof(SCSUpdater).Assembly.GetName().Version;
        private static readonly string Newer = new Version(ClientVersion.Major, ClientVersion.Minor, ClientVersion.Build, ClientVersion.Revision + 1).ToString();

        public UpdaterTests(StandIn server)
        {
            this.server = server;
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            MsgTable.Load("en");
        }

        private static string Msg(string key)
        {
            return MsgTable.MsgHash[key].ToString();
        }

        // The stand-in offers this version with a package holding these files (name -> text).
        private void Publish(string version, params string[] files)
        {
            // Overwrites the previous offer. Files come as name, text pairs, and a name with '/',
            // such as "lang/readme.txt", puts the file in a folder when unpacked. With no pairs
            // the package is an empty zip.
            string dir = Path.Combine(server.DataDir, "update");
            File.WriteAllText(Path.Combine(dir, "version.txt"), version);
            using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(dir, "package.zip")), ZipArchiveMode.Create))
                for (int i = 0; i < files.Length; i += 2)
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                        w.Write(files[i + 1]);
        }

        private static bool Pump(Func<bool> done)
        {
            // Up to 300 rounds of 50 ms, about 15 s, each running pending window messages so the
            // forms can update while the test waits.
            for (int i = 0; i < 300 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return done();
        }

        // The message box runs on the updater's thread, which adds it to OpenForms while this one looks.
        private static Form OpenForm(string title)
        {
            try
            {
                return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
            }
            catch (InvalidOperationException)
            {
                // OpenForms was changed by the other thread during the search; null lets Pump try
                // again.
                return null;
            }
        }

        [Theory]
        [InlineData("newer", "MSG_SCSC_UPDATER_NEW", true)]
        [InlineData("same", "MSG_SCSC_UPDATER_NONE", false)]
        [InlineData("stopped", "MSG_SCSC_UPDATER_ERR_CHECK", false)]
        public void AboutTellsWhatTheUpdateServerOffers(string offer, string msg, bool updateShown)
        {
            Publish(offer == "newer" ? Newer : ClientVersion.ToString(), "a.txt", "a");
            // For "stopped", the address points at a port that ServerStandIn.FreePort returns, so
            // the check can't reach an update server.
            Settings.Default["SCSC_UPDATE_SERVER"] = offer == "stopped" ? "http://127.0.0.1:" + ServerStandIn.FreePort() : server.Url;
            using (SCSFormAbout about = new SCSFormAbout(null))
            {
                about.Show();
                Control info = about.Controls.Find("labelUpdateInfo", true)[0];
                Control update = about.Controls.Find("updateButton", true)[0];
                Assert.True(Pump(() => info.Text != Msg("MSG_SCSC_UPDATER_CHECK")));
                Assert.Equal(Msg(msg), info.Text);
                Assert.Equal(updateShown, update.Visible);
            }
        }

        [Fact]
        public void StartAsksToUpdateWhenANewVersionIsOffered()
        {
            Publish(Newer, "a.txt", "a");
            SCSFormAbout about = new SCSFormAbout(null);
            new SCSUpdater().RunUpdater(new SCSUpdaterInfo(SCSUpdaterType.ASK, server.Url, about.AssemblyProduct, about.AssemblyVersion, about.UpdateAction, about.EndAction));
            Form ask = null;
            Assert.True(Pump(() => (ask = OpenForm(Msg("MSG_SCSC_UPDATER_TITLE"))) != null));
            // The dialog belongs to the updater's thread, so the answer is set there through
            // Invoke. No declines the update, yet the About box still reports a new version.
            ask.Invoke((Action)(() => ask.DialogResult = DialogResult.No));
            Control info = about.Controls.Find("labelUpdateInfo", true)[0];
            Assert.True(Pump(() => info.Text == Msg("MSG_SCSC_UPDATER_NEW")));
        }

        [Fact]
        public void CheckComparesVersionsByNumber()
        {
            Publish("1.0.0.10", "a.txt", "a");
            SCSUpdaterRetCode ret = SCSUpdaterRetCode.ERROR;
            ManualResetEvent ended = new ManualResetEvent(false);
            new SCSUpdater().RunUpdater(new SCSUpdaterInfo(SCSUpdaterType.CHECK, server.Url, "ObbeTor", "1.0.0.9", null, (s, r) => { ret = r; ended.Set(); }));
            Assert.True(ended.WaitOne(30000));
            Assert.Equal(SCSUpdaterRetCode.NEW, ret);
        }

        // ---- the full run ----

        // A copy of the build: the updater's install folder.
        private string Install()
        {
            string install = Directory.CreateDirectory(Path.Combine(home, "install")).FullName;
            // Copies top-level files only. Each test instance has its own home, so each run gets a
            // fresh copy.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location)))
                File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
            return install;
        }

        // Runs SCSUpdater's FULL run as the updater's MainWindow does, from the install folder, and returns each
        // stage it told (once) and its end. With fakeClient "closes" or "stays" a client of its own answers on the
        // pipe; with dropAt the package is removed once that stage begins.
        private static string[] RunFull(string install, string url, string ver, string fakeClient = null, string dropAt = null, string package = null)
        {
            // ApplicationBase makes the domain load assemblies from the copy, so the updater's own
            // folder, where it installs, is the copy.
            AppDomain domain = AppDomain.CreateDomain("updater", null, new AppDomainSetup { ApplicationBase = install });
            foreach (string[] kv in new[] { new[] { "url", url }, new[] { "ver", ver }, new[] { "fakeClient", fakeClient }, new[] { "dropAt", dropAt }, new[] { "package", package } })
                domain.SetData(kv[0], kv[1]);
            domain.DoCallBack(FullRunInDomain);
            string[] told = ((string)domain.GetData("told")).Split(' ');
            AppDomain.Unload(domain);
            return told;
        }

        private static void FullRunInDomain()
        {
            AppDomain d = AppDomain.CurrentDomain;
            // The fake pipe is bound before the updater starts, so the updater's first connection
            // finds it.
            if (d.GetData("fakeClient") != null)
                FakeClient((string)d.GetData("fakeClient") == "closes");
            List<string> told = new List<string>();
            double last = 0;
            ManualResetEvent ended = new ManualResetEvent(false);
            new SCSUpdater().RunUpdater(new SCSUpdaterInfo(SCSUpdaterType.FULL, (string)d.GetData("url"), "ObbeTor", (string)d.GetData("ver"),
                (status, percent) =>
                {
                    // A progress value lower than the one before adds BACKWARD, which none of the
                    // expected stage lists contain.
                    if (percent < last) told.Add("BACKWARD");
                    last = percent;
                    // Repeated reports of one stage are recorded once; for dropAt, the package is
                    // deleted the first time that stage is reported.
                    if (told.LastOrDefault() == status.ToString()) return;
                    told.Add(status.ToString());
                    if (status.ToString() == (string)d.GetData("dropAt")) File.Delete((string)d.GetData("package"));
                },
                (status, ret) => { told.Add(status + ":" + ret + ":" + last); ended.Set(); }));
            ended.WaitOne(60000);
            d.SetData("told", string.Join(" ", told));
        }

        // A client on the pipe "Updater" that answers every request with "" and, if it closes, stops on "close".
        // It runs in the updater's AppDomain so that its pipe is bound anew, in place of any other in this process.
        private static void FakeClient(bool closes)
        {
            ManualResetEvent bound = new ManualResetEvent(false);
            new Thread(() =>
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(SCSPipeServer.Updater, PipeDirection.InOut, 8))
                {
                    // Set once the pipe exists, so FakeClient returns to its caller only after
                    // that, or after 10 s.
                    bound.Set();
                    for (bool closed = false; !closed; pipe.Disconnect())
                    {
                        pipe.WaitForConnection();
                        StreamString ss = new StreamString(pipe);
                        ss.WriteString(SCSPipeServer.ConnectCheckString);
                        // Only a close request to a client that closes ends the loop; with
                        // "stays", a close request gets "" like any other request.
                        closed = ss.ReadString() == PipeUpdater.DEF_ACT_CLOSE && closes;
                        if (!closed) ss.WriteString("");
                    }
                }
            }) { IsBackground = true }.Start();
            bound.WaitOne(10000);
        }

        [Fact]
        public void FullRunClosesTheClientAndInstallsTheNewVersion()
        {
            string install = Install();
            Publish(Newer, "ObbeTorUpdater.exe", "new updater", "lang/readme.txt", "new file");
            // The pipe's socket file in the temp folder. Its earlier write time is kept so that a
            // file left from before isn't taken for this client's.
            string socket = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + SCSPipeServer.Updater);
            DateTime bound = File.Exists(socket) ? File.GetLastWriteTimeUtc(socket) : DateTime.MinValue;
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(install, "MiteNia.exe") + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["HOME"] = home;
            // Unlike in SyncClient, TMPDIR is the real temp folder, so the socket lands where the
            // test looks for it.
            psi.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
            using (Process client = Process.Start(psi))
            {
                try
                {
                    // the client's own pipe is up once the socket is bound anew
                    Func<bool> up = () => File.Exists(socket) && File.GetLastWriteTimeUtc(socket) != bound;
                    for (int i = 0; i < 300 && !up(); i++) Thread.Sleep(100);
                    Assert.True(up());
                    string[] info = new SCSPipeClient(PipeUpdater.DEF_ACT_GETINFO, SCSPipeServer.Updater).output.Split('\t');
                    Assert.Equal(ClientVersion.ToString(), info[2]);

                    string[] told = RunFull(install, server.Url, info[2]);

                    // There is no fakeClient, so the real client gets the close request and must
                    // exit.
                    Assert.Equal(new[] { "INIT", "CHECK", "CLOSE", "DOWNLOAD", "DECOMPRESS", "INSTALL", "INSTALL:DONE:99" }, told);
                    Assert.True(client.WaitForExit(10000));
                    Assert.Equal("new updater", File.ReadAllText(Path.Combine(install, "ObbeTorUpdater.exe")));
                    Assert.True(File.Exists(Path.Combine(install, "ObbeTorUpdater.exe.old")));
                    Assert.Equal("new file", File.ReadAllText(Path.Combine(install, "lang", "readme.txt")));
                }
                finally
                {
                    if (!client.HasExited) client.Kill();
                }
            }
        }

        [Fact]
        public void FullRunFailsAtCloseWhenTheClientStaysUp()
        {
            Publish(Newer, "a.txt", "a");
            // The fake client won't close, so the run ends at CLOSE with ERROR after progress 5.
            Assert.Equal("CLOSE:ERROR:5", RunFull(Install(), server.Url, ClientVersion.ToString(), "stays").Last());
        }

        [Fact]
        public void FullRunFailsAtDownloadWhenThePackageIsGone()
        {
            Publish(Newer, "a.txt", "a");
            string package = Path.Combine(server.DataDir, "update", "package.zip");
            // The package disappears once DOWNLOAD is reported, so that stage fails.
            Assert.Equal("DOWNLOAD:ERROR:11", RunFull(Install(), server.Url, ClientVersion.ToString(), "closes", "DOWNLOAD", package).Last());
        }

        [Fact]
        public void FullRunFailsAtDecompressWhenThePackageIsNoZip()
        {
            Publish(Newer);
            // The empty zip is replaced by plain text, which can't be unpacked.
            File.WriteAllText(Path.Combine(server.DataDir, "update", "package.zip"), "no zip");
            Assert.Equal("DECOMPRESS:ERROR:81", RunFull(Install(), server.Url, ClientVersion.ToString(), "closes").Last());
        }

        [Fact]
        public void FullRunFailsAtInstallWhenAFileCannotBePlaced()
        {
            string install = Install();
            // A file named data sits where the package needs a folder named data.
            File.WriteAllText(Path.Combine(install, "data"), "a file where the package has a folder");
            Publish(Newer, "data/readme.txt", "new file");
            Assert.Equal("INSTALL:ERROR:91", RunFull(install, server.Url, ClientVersion.ToString(), "closes").Last());
        }
    }
}
