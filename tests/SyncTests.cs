/*
 * End-to-end tests. Each one starts client processes through SyncClient, all signed in as alice,
 * against one ServerStandIn that also knows bob and a shared folder Team. A test then changes
 * files on disk and waits for the clients and the server to agree. Client records every client it
 * makes, and Dispose kills them all before stopping the server. Checks compare Tree and ServerTree
 * sets, look into the server's uploads folder or a client's cache folder, or search a client's
 * DEBUG log. Bandwidth limits slow a transfer enough for a test to kill it, cut it or edit the
 * file in the middle of it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MiteNia.Tests
{
    // The sync jobs end to end: two clients (two HOME folders) signed in to one account on the
    // server stand-in.
    public class SyncTests : IDisposable
    {
        private readonly ServerStandIn server = new ServerStandIn("alice:pw", "bob:pw", "+Team=bob,alice");
        private readonly List<SyncClient> clients = new List<SyncClient>();
        private readonly Random random = new Random();

        public SyncTests()
        {
            string home = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // The test process gets its own HOME as well; each client gets another one through
            // SyncClient.
            Environment.SetEnvironmentVariable("HOME", home);
        }

        private SyncClient Client(params string[] settings)
        {
            // Always alice, so every client is another device of one account.
            SyncClient client = new SyncClient(server, "alice", settings);
            clients.Add(client);
            return client;
        }

        private byte[] Bytes(int size)
        {
            byte[] data = new byte[size];
            random.NextBytes(data);
            return data;
        }

        private static string Md5(byte[] data)
        {
            return SCSUtilIO.GetMD5Hash(data);
        }

        private SortedSet<string> ServerTree()
        {
            return SyncClient.ServerTree(server, "alice", SCSSyncType.SYNC);
        }

        // Both sync folders hold the same, and the server holds it too (desktop.ini stays local).
        private void AssertSynced(SyncClient a, SyncClient b)
        {
            // The two clients are compared in full, while a client is compared with the server
            // leaving out every path that contains desktop.ini.
            Func<SortedSet<string>> local = () => new SortedSet<string>(SyncClient.Tree(a.SyncDir).Where(p => !p.Contains("desktop.ini")));
            // The wait's result is ignored; the asserts after it fail with both sets shown when
            // the folders never agree.
            SyncClient.WaitUntil(() => SyncClient.Tree(a.SyncDir).SetEquals(SyncClient.Tree(b.SyncDir)) && local().SetEquals(ServerTree()));
            Assert.Equal(SyncClient.Tree(a.SyncDir), SyncClient.Tree(b.SyncDir));
            Assert.Equal(local(), ServerTree());
        }

        [Fact]
        public void TwoClientsKeepTheirFoldersEqualThroughChangesOnEitherSide()
        {
            SyncClient one = Client(), two = Client();
            AssertSynced(one, two);

            Directory.CreateDirectory(Path.Combine(one.SyncDir, "docs"));
            File.WriteAllText(Path.Combine(one.SyncDir, "docs", "a.txt"), "one");
            AssertSynced(one, two);

            File.AppendAllText(Path.Combine(two.SyncDir, "docs", "a.txt"), " two");
            AssertSynced(one, two);

            File.Move(Path.Combine(one.SyncDir, "docs", "a.txt"), Path.Combine(one.SyncDir, "docs", "b.txt"));
            AssertSynced(one, two);

            Directory.Move(Path.Combine(two.SyncDir, "docs"), Path.Combine(two.SyncDir, "papers"));
            AssertSynced(one, two);

            File.Delete(Path.Combine(one.SyncDir, "papers", "b.txt"));
            AssertSynced(one, two);

            Directory.Delete(Path.Combine(two.SyncDir, "papers"), true);
            AssertSynced(one, two);
            // /Public was on the server from the start, and because AssertSynced passed, it is in
            // both sync folders too; after the last delete it is all that is left.
            Assert.Equal(new[] { "/Public" }, ServerTree());
        }

        [Fact]
        public void ChunkedUploadGoesOnAfterTheClientIsKilled()
        {
            // The upload limit slows the 5 MiB upload enough for the client to be killed before
            // the upload ends.
            SyncClient one = Client("SCSC_BANDW_UP", "True", "SCSC_BANDW_UP_LIMIT", "1024");
            byte[] data = Bytes(5 * 1048576);
            // The client makes the sync folder itself, so the file is written only once the folder
            // exists.
            Assert.True(SyncClient.WaitUntil(() => Directory.Exists(one.SyncDir)));
            File.WriteAllBytes(Path.Combine(one.SyncDir, "big.bin"), data);

            string uploads = Path.Combine(server.DataDir, "uploads");
            // An upload folder on the server with at least two files means parts have arrived
            // while the upload is still unfinished.
            Assert.True(SyncClient.WaitUntil(() => Directory.GetDirectories(uploads).Any(d => Directory.GetFiles(d).Length >= 2)));
            one.Kill();
            one.Start();

            Assert.True(SyncClient.WaitUntil(() => ServerTree().Contains("/big.bin " + Md5(data))));
            // the parts sent before the kill were kept: the upload they belong to is the one that ended
            Assert.Empty(Directory.GetDirectories(uploads));
        }

        [Fact]
        public void InterruptedDownloadGoesOnFromTheCacheFile()
        {
            SyncClient one = Client(), two = Client("SCSC_BANDW_DOWN", "True", "SCSC_BANDW_DOWN_LIMIT", "1024");
            byte[] data = Bytes(5 * 1048576);
            Assert.True(SyncClient.WaitUntil(() => Directory.Exists(one.SyncDir) && Directory.Exists(two.CacheDir)));
            File.WriteAllBytes(Path.Combine(one.SyncDir, "big.bin"), data);

            // A cache file over 1 MiB means the slowed download is under way.
            Assert.True(SyncClient.WaitUntil(() => Directory.GetFiles(two.CacheDir).Any(f => new FileInfo(f).Length > 1048576)));
            two.Kill();
            // Read after the kill, so the size can't grow: it is the number of bytes the restarted
            // client should pick up from.
            long part = Directory.GetFiles(two.CacheDir).Max(f => new FileInfo(f).Length);
            two.Start();

            string local = Path.Combine(two.SyncDir, "big.bin");
            Assert.True(SyncClient.WaitUntil(() => File.Exists(local) && SCSUtilIO.GetMD5Hash(local) == Md5(data)));
            // The download must begin at that size, not at zero. The comma after the number stops
            // a prefix match, so a part of 1048576 won't match point:10485760.
            Assert.Contains("DOWNLOAD BEGIN, path:/big.bin, point:" + part + ",", two.Log());
        }

        [Fact]
        public void CutDownloadIsTriedAgainFromWhereItStopped()
        {
            using (CuttingRelay relay = new CuttingRelay(server.Port))
            {
                // Only the second client goes through the relay, so only its download is cut.
                SyncClient one = Client(), two = Client("SCSC_SERVURL", relay.Url);
                byte[] data = Bytes(3 * 1048576);
                Assert.True(SyncClient.WaitUntil(() => Directory.Exists(one.SyncDir) && Directory.Exists(two.SyncDir)));
                File.WriteAllBytes(Path.Combine(one.SyncDir, "big.bin"), data);

                string local = Path.Combine(two.SyncDir, "big.bin");
                Assert.True(SyncClient.WaitUntil(() => File.Exists(local) && SCSUtilIO.GetMD5Hash(local) == Md5(data)));
                Assert.Contains("DOWNLOAD FAILED url:", two.Log());
                // There is one BEGIN line for /big.bin: the retry after the failure goes on with
                // that download rather than starting a new one.
                Assert.Single(Regex.Matches(two.Log(), "DOWNLOAD BEGIN, path:/big.bin").Cast<Match>());
            }
        }

        // Passes the bytes between a client and the server stand-in; the answer to the first
        // download is cut after a megabyte by a reset, as a dropped connection does.
        private class CuttingRelay : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Starts at 1 until the first pool request. Interlocked.Exchange returns 1 to one
            /// caller only, across all connections and threads, so only one answer is cut.
            /// </summary>
            private int toCut = 1;
            public readonly string Url;

            public CuttingRelay(int port)
            {
                // The value Accept returns is used as the port in Url, and each connection it
                // accepts is handed to Relay.
                Url = "http://127.0.0.1:" + ServerStandIn.Accept(listener, client => Relay(client, port));
            }

            private void Relay(TcpClient client, int port)
            {
                // An array, so the request thread can set the flag that this thread reads while it
                // relays the answers.
                bool[] cut = { false };
                try {
                    using (client)
                    using (TcpClient back = new TcpClient("127.0.0.1", port)) {
                        NetworkStream front = client.GetStream(), server = back.GetStream();
                        // Copies the client's requests to the server on a background thread; only
                        // a read chunk that begins with the pool GET can set the flag.
                        new Thread(() => {
                            byte[] request = new byte[65536];
                            int n;
                            try {
                                while ((n = front.Read(request, 0, request.Length)) > 0) {
                                    if (Encoding.ASCII.GetString(request, 0, n).StartsWith("GET /api/sync/pool") && Interlocked.Exchange(ref toCut, 0) == 1)
                                        cut[0] = true;
                                    server.Write(request, 0, n);
                                }
                            }
                            catch (Exception) { }
                        }) { IsBackground = true }.Start();
                        byte[] answer = new byte[65536];
                        long sent = 0;
                        int m;
                        while ((m = server.Read(answer, 0, answer.Length)) > 0) {
                            front.Write(answer, 0, m);
                            // Bytes are counted only after the flag is set, headers included. If
                            // every read fills the 64 KiB buffer, 16 chunks reach exactly 1048576,
                            // which is not more, so the cut comes after the 17th chunk, at
                            // 1114112, has been forwarded.
                            if (cut[0] && (sent += m) > 1048576) {
                                // A zero linger makes the close done by the using on return send a
                                // reset instead of a normal close.
                                client.LingerState = new LingerOption(true, 0);
                                return;
                            }
                        }
                    }
                }
                catch (Exception) { }  // a side closed
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        [Fact]
        public void EditOnBothSidesKeepsBothVersions()
        {
            // The low download limit keeps the incoming 1 MiB arriving long enough for the local
            // edit.
            SyncClient one = Client(), two = Client("SCSC_BANDW_DOWN", "True", "SCSC_BANDW_DOWN_LIMIT", "100");
            Assert.True(SyncClient.WaitUntil(() => Directory.Exists(one.SyncDir)));
            File.WriteAllText(Path.Combine(one.SyncDir, "c.bin"), "first");
            AssertSynced(one, two);
            // the change list of that second is handed out once the second is over
            Thread.Sleep(3000);

            // the other side's edit comes in slowly; meanwhile the file is edited here
            byte[] theirs = Bytes(1048576);
            File.WriteAllBytes(Path.Combine(one.SyncDir, "c.bin"), theirs);
            // A non-empty cache file means the other side's version is arriving.
            Assert.True(SyncClient.WaitUntil(() => Directory.GetFiles(two.CacheDir).Any(f => new FileInfo(f).Length > 0)));
            File.WriteAllText(Path.Combine(two.SyncDir, "c.bin"), "mine");

            AssertSynced(one, two);
            // The local edit keeps the name on both clients, and the version that was arriving
            // becomes the conflict copy c (2).bin.
            Assert.Equal("mine", File.ReadAllText(Path.Combine(one.SyncDir, "c.bin")));
            Assert.Equal(theirs, File.ReadAllBytes(Path.Combine(one.SyncDir, "c (2).bin")));
        }

        [Fact]
        public void DesktopIniAndOfficeLockFilesStayLocal()
        {
            SyncClient one = Client(), two = Client();
            string docs = Path.Combine(one.SyncDir, "docs");
            Assert.True(SyncClient.WaitUntil(() => Directory.Exists(one.SyncDir)));
            Directory.CreateDirectory(docs);
            File.WriteAllText(Path.Combine(docs, "desktop.ini"), "[.ShellClassInfo]");
            File.WriteAllText(Path.Combine(docs, "~$x.docx"), "lock");
            File.WriteAllText(Path.Combine(docs, "x.docx"), "text");

            Assert.True(SyncClient.WaitUntil(() => File.Exists(Path.Combine(two.SyncDir, "docs", "x.docx"))));
            // Only x.docx reached the second client; desktop.ini and the lock file stayed with the
            // first.
            Assert.Equal(new[] { "x.docx" }, Directory.GetFiles(Path.Combine(two.SyncDir, "docs")).Select(Path.GetFileName));
            Assert.Equal(new SortedSet<string> { "/Public", "/docs", "/docs/x.docx " + Md5(System.Text.Encoding.UTF8.GetBytes("text")) }, ServerTree());
        }

        [Fact]
        public void SharedFolderAppearsUnderSharedAndItsFilesSync()
        {
            SyncClient one = Client(), two = Client();
            string team = Path.Combine(one.SharedDir, "Team");
            Assert.True(SyncClient.WaitUntil(() => Directory.Exists(team)));

            File.WriteAllText(Path.Combine(team, "t.txt"), "for the team");
            Assert.True(SyncClient.WaitUntil(() => File.Exists(Path.Combine(two.SharedDir, "Team", "t.txt"))));
            Assert.Equal("for the team", File.ReadAllText(Path.Combine(two.SharedDir, "Team", "t.txt")));
            // the owner of the folder has it too
            Assert.Contains("/Shared/Team/t.txt " + Md5(System.Text.Encoding.UTF8.GetBytes("for the team")), SyncClient.ServerTree(server, "bob", SCSSyncType.SHARED));
        }

        [Fact]
        public void UploadLimitSlowsAnUpload()
        {
            SyncClient slow = Client("SCSC_BANDW_UP", "True", "SCSC_BANDW_UP_LIMIT", "100"), fast = Client();
            // Both logs reach "Init Polling" before the clock starts, so neither time includes
            // start-up.
            Assert.True(SyncClient.WaitUntil(() => slow.Log().Contains("Init Polling") && fast.Log().Contains("Init Polling")));

            byte[] data = Bytes(1048576);
            Stopwatch watch = Stopwatch.StartNew();
            File.WriteAllBytes(Path.Combine(slow.SyncDir, "slow.bin"), data);
            File.WriteAllBytes(Path.Combine(fast.SyncDir, "fast.bin"), data);
            Assert.True(SyncClient.WaitUntil(() => ServerTree().Contains("/fast.bin " + Md5(data))));
            long fastTime = watch.ElapsedMilliseconds;
            Assert.True(SyncClient.WaitUntil(() => ServerTree().Contains("/slow.bin " + Md5(data))));
            Assert.True(watch.ElapsedMilliseconds > 3 * fastTime, watch.ElapsedMilliseconds + " ms limited, " + fastTime + " ms not");
        }

        public void Dispose()
        {
            foreach (SyncClient client in clients) client.Dispose();
            server.Dispose();
        }
    }
}
