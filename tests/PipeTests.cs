using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MiteNia.Tests
{
    // The client's pipe server as InitContext starts it. Its threads live as long as the test process; the pipes
    // are sockets under the TMPDIR the test command sets.
    public class PipeServerFixture
    {
        public PipeServerFixture()
        {
            MsgTable.Load("en");
            // The sync-status test inserts its queue items into this database and expects the
            // server's answers to reflect them, so it must exist before the server starts.
            SCSApplicationContext.sQueueDB = new SCSQueueDB();
            new SCSPipeServer();
        }
    }

    /// <summary>
    /// Shares the "MsgTable" collection with MsgTableTests because the fixture and the
    /// message-table test load the same static table.
    /// </summary>
    [Collection("MsgTable")]
    public class PipeTests : IClassFixture<PipeServerFixture>
    {
        // Sync, shared and Public folders of their own for each test.
        public PipeTests()
        {
            string root = Path.Combine(Path.GetTempPath(), "pipes-" + Guid.NewGuid().ToString("N"));
            SCSApplicationContext.fPathSync = Path.Combine(root, "Sync");
            SCSApplicationContext.fPathShared = Path.Combine(root, "Shared");
            // Public lies inside Sync, so a file there is also under the sync folder; PathType
            // still has to answer PUBLIC for it.
            SCSApplicationContext.fPathPublic = Path.Combine(root, "Sync", "Public");
            Directory.CreateDirectory(SCSApplicationContext.fPathPublic);
            Directory.CreateDirectory(SCSApplicationContext.fPathShared);
        }

        // A server that stopped serving fails the test instead of hanging it.
        static string Ask(string pipeName, string message)
        {
            // Wait(10000) returns false after ten seconds, which the assert turns into a failure
            // naming the pipe. Result is read only after the wait has completed.
            Task<string> reply = Task.Run(() => new SCSPipeClient(message, pipeName).output);
            Assert.True(reply.Wait(10000), "no answer on " + pipeName);
            return reply.Result;
        }

        static string NewFile(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void PathTypeTellsSyncSharedPublicAndRoot()
        {
            Assert.Equal("SYNC", Ask(SCSPipeServer.GetPathType, NewFile(SCSApplicationContext.fPathSync, "a.txt")));
            // a file in a shared folder (the Shared folder itself is the server's /Shared)
            SCSSharedPath.sSharedPathHash["/Shared/Team"] = "";
            Assert.Equal("SHARED", Ask(SCSPipeServer.GetPathType, NewFile(Directory.CreateDirectory(Path.Combine(SCSApplicationContext.fPathShared, "Team")).FullName, "b.txt")));
            Assert.Equal("PUBLIC", Ask(SCSPipeServer.GetPathType, NewFile(SCSApplicationContext.fPathPublic, "c.txt")));
            // The sync folder itself answers ROOT rather than SYNC.
            Assert.Equal("ROOT", Ask(SCSPipeServer.GetPathType, SCSApplicationContext.fPathSync));
        }

        [Fact]
        public void SyncStatusTellsSyncedUploadingAndNoSync()
        {
            // Status is global, so it is set here to keep the answers independent of whatever an
            // earlier test left.
            SCSStatus.SetStatus(SCSStatus.StatusType.SYNC, SCSStatus.IconType.OK, "");
            string synced = NewFile(SCSApplicationContext.fPathSync, "synced.txt");
            string uploading = NewFile(SCSApplicationContext.fPathSync, "uploading.txt");
            // The queue path is relative to the sync folder with a leading slash. A WORKING upload
            // of it should answer SYNCING, and the commit puts it into the database before the
            // server is asked.
            SCSApplicationContext.sQueueDB.InsertQueue(new SCSQueueItem("/uploading.txt", SCSActionType.UPDATE_TOS, SCSQueueStatusType.WORKING, SCSPathType.FILE, SCSSyncType.SYNC));
            SCSApplicationContext.sQueueDB.CommitQueueToDB();

            Assert.Equal("SYNCED", Ask(SCSPipeServer.GetSyncStatus, synced));
            Assert.Equal("SYNCING", Ask(SCSPipeServer.GetSyncStatus, uploading));
            // A "~$" file inside the sync folder answers NONE.
            Assert.Equal("NONE", Ask(SCSPipeServer.GetSyncStatus, NewFile(SCSApplicationContext.fPathSync, "~$draft.docx")));
            // Marked done so the shared queue database does not carry a working item into later
            // tests.
            SCSApplicationContext.sQueueDB.SetAsDone("/uploading.txt", SCSActionType.UPDATE_TOS);
        }

        [Fact]
        public void PublicLinkOfAPublicFileServesIt()
        {
            using (ServerStandIn server = new ServerStandIn("pipes@local:pw"))
            {
                Assert.Equal(SCSUserAPI.UserAPIRetCode.OK, SCSUserAPI.AuthLogin(server.Url, "pipes@local", "pw"));
                // Creates a folder named Public under the server's sync root (dir is the root's
                // id), giving the local Public folder a server counterpart.
                SCSWebResponse made = SCSUtilities.SendWebRequest(SCSWebAPI.GetWebAPIUrl(SCSSyncType.SYNC) + "/pool/", "POST",
                    "type=dir&name=Public&dir=" + SCSFileMeta.GetFileMeta("/", SCSSyncType.SYNC).file.id + "&rspMode=all");
                // Uploads c.txt into that folder, using the session that AuthLogin stored
                // encrypted in the settings.
                server.Upload(Crypto.DESDecrypt(Properties.Settings.Default.SCSC_SESSION), SCSSyncType.SYNC,
                    SCSFileMeta.GetFileMeta(made.resData).file.id, "c.txt", "public text");

                string link = Ask(SCSPipeServer.GetPublicLink, NewFile(SCSApplicationContext.fPathPublic, "c.txt"));
                using (WebClient wc = new WebClient())
                    Assert.Equal("public text", wc.DownloadString(link));
            }
        }

        [Fact]
        public void ServerPathOfAFileIsItsFolderOnTheWeb()
        {
            string folder = Path.Combine(SCSApplicationContext.fPathSync, "my docs");
            Directory.CreateDirectory(folder);
            // The answer is the server URL plus /scs/?p= and the escaped folder, without the file
            // name. For example, folder "my docs" gives %2Fmy%20docs.
            Assert.Equal(Properties.Settings.Default.SCSC_SERVURL + "/scs/?p=%2Fmy%20docs", Ask(SCSPipeServer.GetServerPath, NewFile(folder, "d.txt")));
        }

        [Fact]
        public void MsgTableIsInTheChosenLanguage()
        {
            MsgTable.Load("jp");
            // RefreshMsgString rebuilds the served text after Load. The reply is the six texts
            // joined by tabs, in the order of keys.
            SCSPipeServer.RefreshMsgString();
            string[] keys = { "MENUTEXT", "ONWEB", "ONWEB_TEXT", "LINK", "LINK_TEXT", "LINK_MSG" };
            Assert.Equal(Array.ConvertAll(keys, k => MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_" + k].ToString()),
                Ask(SCSPipeServer.GetMsgTable, "").Split('\t'));
            // Back to English so later tests see the fixture's language.
            MsgTable.Load("en");
            SCSPipeServer.RefreshMsgString();
        }

        [Fact]
        public void UpdaterGetInfoGivesLanguageServerAndVersion()
        {
            // GETINFO answers three tab-separated fields: language setting, update server and
            // assembly version.
            Assert.Equal(new[] { Properties.Settings.Default.SCSC_LANG, Properties.Settings.Default.SCSC_UPDATE_SERVER,
                typeof(SCSPipeServer).Assembly.GetName().Version.ToString() }, Ask(SCSPipeServer.Updater, PipeUpdater.DEF_ACT_GETINFO).Split('\t'));
        }

        // Under Mono a tray icon can be hidden only on its own thread: with the icon in a tray, "close" hung the client.
        [Fact]
        public void CloseEndsAClientWhoseIconSitsInATray()
        {
            string dir = Path.GetDirectoryName(typeof(PipeTests).Assembly.Location);
            // The child client gets a HOME and TMPDIR of its own, so its settings and pipe sockets
            // stay apart from the in-process server.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pipes-" + Guid.NewGuid().ToString("N"))).FullName;
            string tmp = Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName;
            Func<string, string, ProcessStartInfo> run = (file, args) => {
                ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false };
                psi.EnvironmentVariables["HOME"] = home;
                psi.EnvironmentVariables["TMPDIR"] = tmp;
                return psi;
            };
            // A tray program runs first so the client's icon has a tray to sit in.
            using (Process tray = Process.Start(run("trayer", "")))
            using (Process client = Process.Start(run("mono", "\"" + Path.Combine(dir, "MiteNia.exe") + "\"")))
            {
                try
                {
                    // Waits up to 60 s (600 × 100 ms) for the client's Updater pipe socket to
                    // appear in its TMPDIR, then one more second.
                    for (int i = 0; i < 600 && !File.Exists(Path.Combine(tmp, "CoreFxPipe_Updater")); i++) Thread.Sleep(100);
                    Thread.Sleep(1000);
                    // ShellExt.exe sends "close" on the Updater pipe; the client must then exit
                    // within 20 s.
                    Process.Start(run("mono", "\"" + Path.Combine(dir, "ShellExt.exe") + "\" Updater close")).WaitForExit(20000);
                    Assert.True(client.WaitForExit(20000));
                }
                finally
                {
                    // Runs even after a failed assert, so a hung client or the tray program does
                    // not outlive the test.
                    if (!client.HasExited) client.Kill();
                    tray.Kill();
                }
            }
        }

        [Fact]
        public void UnknownUpdaterRequestGetsAnEmptyReply()
        {
            // An Updater request other than the known actions gets an empty string, not a closed
            // pipe.
            Assert.Equal("", Ask(SCSPipeServer.Updater, "restart"));
        }

        [Fact]
        public void PathOutsideTheFoldersIsNone()
        {
            // A file in the temporary folder is outside both Sync and Shared.
            string outside = NewFile(Path.GetTempPath(), "outside.txt");
            Assert.Equal("NONE", Ask(SCSPipeServer.GetPathType, outside));
            Assert.Equal("NONE", Ask(SCSPipeServer.GetSyncStatus, outside));
        }

        // Under Mono WaitForPipeDrain throws, and a client that leaves before its answer breaks the pipe.
        [Fact]
        public void ServerKeepsServingAfterAHundredRequestsAndAClientThatLeaves()
        {
            for (int i = 0; i < 100; i++)
            {
                // The Shared folder itself also answers ROOT; a hundred calls check that the
                // server keeps accepting connections.
                Assert.Equal("ROOT", Ask(SCSPipeServer.GetPathType, SCSApplicationContext.fPathShared));
            }
            // This client connects and is disposed without sending or reading. The following Ask
            // checks that the server still answers with all six fields.
            using (var gone = new System.IO.Pipes.NamedPipeClientStream(".", SCSPipeServer.GetMsgTable, System.IO.Pipes.PipeDirection.InOut))
            {
                gone.Connect(3000);
            }
            Assert.Equal(6, Ask(SCSPipeServer.GetMsgTable, "").Split('\t').Length);
        }
    }
}
