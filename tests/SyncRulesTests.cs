/*
 * Unit tests that drive the client's classes inside the test process. Much of what they touch is
 * static: the sync path and queue in SCSApplicationContext, SCSStatus.isNeedRescan,
 * Settings.Default and the transfer byte counter. For that reason the constructor, which xUnit
 * runs before each test, gives every test a new HOME and sync folder, a new emptied queue and a
 * cleared rescan flag. Queue tests insert items with chosen actions and states, step the queue
 * with Traverse, and check which items are taken or whether a rescan is flagged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MiteNia.Properties;
using Xunit;

namespace MiteNia.Tests
{
    // The rules the sync jobs rest on: the queue's order and states, the no-sync rules, conflict
    // names, the bandwidth limit and the folder watcher.
    public class SyncRulesTests
    {
        /// <summary>
        /// The same object as SCSApplicationContext.sQueueDB, so code that reaches the queue
        /// through that static sees what a test inserted.
        /// </summary>
        private readonly SCSQueueDB queue;

        public SyncRulesTests()
        {
            string home = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // Set for the whole process before the queue is built, so anything the queue derives
            // from HOME lands in this test's folder.
            Environment.SetEnvironmentVariable("HOME", home);
            SCSApplicationContext.fPathSync = Path.Combine(home, "ObbeTor Folder", "Sync");
            Directory.CreateDirectory(SCSApplicationContext.fPathSync);
            queue = SCSApplicationContext.sQueueDB = new SCSQueueDB();
            queue.Clean();
            // Some tests expect the flag to turn true and others expect it to stay false, so it
            // must start false.
            SCSStatus.isNeedRescan = false;
        }

        // Items of a folder that is gone: DoActionJob takes a delete as done, an upload as a reason to rescan.
        private static SCSQueueItem Item(string path, SCSActionType action, SCSQueueStatusType status)
        {
            return new SCSQueueItem(path, "", 1, action, status, SCSPathType.FILE, SCSSyncType.SYNC);
        }

        [Fact]
        public void QueueRunsItemsInOrderAndAPathWaitsWhileItsTransferIsAtWork()
        {
            queue.InsertQueue(Item("/gone/w", SCSActionType.UPDATE_FROMS, SCSQueueStatusType.WORKING));
            queue.InsertQueue(Item("/gone/w", SCSActionType.DELETE_TOS, SCSQueueStatusType.NEW));
            queue.InsertQueue(Item("/gone/a", SCSActionType.DELETE_FROMS, SCSQueueStatusType.NEW));
            long lastJobId = 0;

            // The delete of /gone/w waits behind the WORKING transfer of the same path, so this
            // pass takes the delete of /gone/a, which is done at once because its folder is gone.
            Assert.True(queue.Traverse(ref lastJobId));
            Assert.False(queue.IsPathInQueueDB("/gone/a", SCSPathType.FILE));
            Assert.False(queue.Traverse(ref lastJobId));
            // A folder query is expected to count the items beneath it, here both /gone/w items.
            Assert.True(queue.IsPathInQueueDB("/gone", SCSPathType.FOLDER));

            // Ending the transfer frees the path, so the next pass runs the delete.
            queue.SetAsDone("/gone/w", SCSActionType.UPDATE_FROMS);
            Assert.True(queue.Traverse(ref lastJobId));
            Assert.False(queue.IsPathInQueueDB("/gone", SCSPathType.FOLDER));
        }

        [Fact]
        public void TheClientsOwnChangeIsNotSentBackButAnEditRightAfterItIs()
        {
            // a download put in place, the watcher's event for it, and an edit right after
            queue.InsertQueue(Item("/gone/x", SCSActionType.UPDATE_FROMS, SCSQueueStatusType.PEND));
            queue.InsertQueue(Item("/gone/x", SCSActionType.UPDATE_TOS, SCSQueueStatusType.NEW));
            queue.InsertQueue(Item("/gone/x", SCSActionType.UPDATE_TOS, SCSQueueStatusType.NEW));
            long lastJobId = 0;
            // The first upload event is matched with the PEND download of /gone/x and dropped as
            // the client's own change, so there is no rescan.
            Assert.True(queue.Traverse(ref lastJobId));
            Assert.False(SCSStatus.isNeedRescan);
            // The second event has no download to match, so it is handled as an upload of a
            // missing path, which sets the rescan flag.
            Assert.True(queue.Traverse(ref lastJobId));
            Assert.True(SCSStatus.isNeedRescan);
        }

        [Fact]
        public void BothEventsOfAnOverwriteAreTakenForTheClientsOwnInEitherOrder()
        {
            // The cache row makes /x a known FILE; a delete that was sent would change what
            // GetPathType returns.
            SCSCacheDB cache = SCSApplicationContext.sCacheDB = new SCSCacheDB();
            cache.Update("/x", "/", "x", 1, 1, 1, SCSPathType.FILE, "id", "dirid", 1, 1, "", SCSSyncType.SYNC);
            // a download overwrites /x: the old file is moved out, the new one in
            queue.InsertQueue(Item("/x", SCSActionType.DELETE_FROMS, SCSQueueStatusType.PEND));
            queue.InsertQueue(Item("/x", SCSActionType.UPDATE_FROMS, SCSQueueStatusType.PEND));
            // The events come in the opposite order to the PEND items, so matching can't go by
            // position.
            queue.InsertQueue(Item("/x", SCSActionType.UPDATE_TOS, SCSQueueStatusType.NEW));
            queue.InsertQueue(Item("/x", SCSActionType.DELETE_TOS, SCSQueueStatusType.NEW));
            long lastJobId = 0;
            Assert.True(queue.Traverse(ref lastJobId));
            Assert.True(queue.Traverse(ref lastJobId));
            // no delete was sent (it would first drop the cache row)
            Assert.Equal(SCSPathType.FILE, cache.GetPathType("/x"));
        }

        [Fact]
        public void NoSyncNamesStayLocalAndRenamesAcrossTheRuleBecomeDeletesOrUploads()
        {
            SCSNoSync noSync = new SCSNoSync();
            // The rules loaded here are expected to stay in use by the static checks after the
            // instance is closed.
            noSync.RefreshHash();
            noSync.Close();
            Assert.True(SCSNoSync.IsNoSync("/docs/desktop.ini", SCSPathType.FILE));
            Assert.True(SCSNoSync.IsNoSync("/docs/~$x.docx", SCSPathType.FILE));
            Assert.False(SCSNoSync.IsNoSync("/docs/x.docx", SCSPathType.FILE));

            // renamed here to an excluded name (as an editor does when it saves): gone on the server
            string path = "/docs/~$x.docx", opath = "/docs/x.docx";
            SCSActionType action = SCSActionType.RENAME_TOS;
            // The rename becomes a delete of the old name: action is rewritten and path is
            // replaced with opath, both through ref.
            Assert.False(SCSNoSync.GetNoSyncAction(SCSPathType.FILE, ref path, ref opath, ref action));
            Assert.Equal(SCSActionType.DELETE_TOS, action);
            Assert.Equal("/docs/x.docx", path);

            // renamed on the server to an excluded name: gone here
            path = "/docs/~$x.docx"; opath = "/docs/x.docx"; action = SCSActionType.RENAME_FROMS;
            Assert.False(SCSNoSync.GetNoSyncAction(SCSPathType.FILE, ref path, ref opath, ref action));
            Assert.Equal(SCSActionType.DELETE_FROMS, action);

            // renamed here from an excluded name: uploaded
            path = "/docs/x.docx"; opath = "/docs/~$x.docx"; action = SCSActionType.RENAME_TOS;
            Assert.False(SCSNoSync.GetNoSyncAction(SCSPathType.FILE, ref path, ref opath, ref action));
            // Only the new name, which is not excluded, is uploaded.
            Assert.Equal(SCSActionType.UPDATE_TOS, action);
        }

        [Fact]
        public void SharedFolderIsADirectChildOfSharedOnly()
        {
            Assert.True(SCSUtilIO.IsPathSharedFolder("/Shared/Team"));
            Assert.True(SCSUtilIO.IsPathSharedFolder("/Shared/Team/"));
            Assert.False(SCSUtilIO.IsPathSharedFolder("/Shared/Team/docs"));
            Assert.False(SCSUtilIO.IsPathSharedFolder("/Shared/"));
        }

        [Fact]
        public void FilesHashedAtOnceOnSeveralThreadsEachGetTheirOwnHash()
        {
            Random random = new Random();
            // Four random 3 MiB files, with hashes taken from their bytes. Below, n % 4 picks the
            // file, so n = 5 hashes file 1, and each file is hashed four times while the others
            // are being hashed.
            string[] files = new string[4], hashes = new string[4];
            for (int i = 0; i < files.Length; i++)
            {
                byte[] data = new byte[3 * 1048576];
                random.NextBytes(data);
                files[i] = Path.Combine(SCSApplicationContext.fPathSync, i + ".bin");
                File.WriteAllBytes(files[i], data);
                hashes[i] = SCSUtilIO.GetMD5Hash(data);
            }
            System.Threading.Tasks.Parallel.For(0, 16, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 4 },
                n => Assert.Equal(hashes[n % 4], SCSUtilIO.GetMD5Hash(files[n % 4])));
        }

        [Fact]
        public void ConflictCopyTakesTheFirstFreeNumber()
        {
            string local = Path.Combine(SCSApplicationContext.fPathSync, "c.bin");
            File.WriteAllText(local, "mine");
            File.WriteAllText(Path.Combine(SCSApplicationContext.fPathSync, "c (2).bin"), "older copy");
            // c (2).bin is taken, so the copy gets (3); in SyncTests, a conflict with no earlier
            // copy gets (2).
            Assert.Equal(Path.Combine(SCSApplicationContext.fPathSync, "c (3).bin"), SCSUtilIO.CreateDuplicatePath(local, SCSSyncType.SYNC));
        }

        [Fact]
        public void UploadLimitHoldsTheStreamBackAndCountsItsBytes()
        {
            // Settings.Default is shared by the whole process, so the old values are kept and put
            // back in finally.
            bool isLimited = Settings.Default.SCSC_BANDW_UP;
            int limit = Settings.Default.SCSC_BANDW_UP_LIMIT;
            try
            {
                Settings.Default.SCSC_BANDW_UP = true;
                Settings.Default.SCSC_BANDW_UP_LIMIT = 100;
                // Each change of the limit settings is followed by SetMaxBPS before a stream is
                // made, because the test expects streams to use a new rate only after that call.
                ThrottledStream.SetMaxBPS();
                ulong sent = SCSFileTransfer.nUploadAddBytes;
                Stopwatch watch = Stopwatch.StartNew();
                using (ThrottledStream stream = new ThrottledStream(new MemoryStream(), (int)TransType.UPLOAD))
                    for (int i = 0; i < 200; i++)
                        stream.Write(new byte[1024], 0, 1024);
                // The counter is static, so the test checks its increase of 200 × 1024 = 204800
                // bytes. Taking about 2 s, within the 1.5 to 3 s allowed, is roughly 100 KiB per
                // second at a limit of 100.
                Assert.InRange(watch.ElapsedMilliseconds, 1500, 3000);
                Assert.Equal(sent + 200 * 1024, SCSFileTransfer.nUploadAddBytes);

                Settings.Default.SCSC_BANDW_UP = false;
                ThrottledStream.SetMaxBPS();
                watch.Restart();
                using (ThrottledStream stream = new ThrottledStream(new MemoryStream(), (int)TransType.UPLOAD))
                    stream.Write(new byte[1048576], 0, 1048576);
                Assert.True(watch.ElapsedMilliseconds < 500);
            }
            finally
            {
                Settings.Default.SCSC_BANDW_UP = isLimited;
                Settings.Default.SCSC_BANDW_UP_LIMIT = limit;
                ThrottledStream.SetMaxBPS();
            }
        }

        [Fact]
        public void ReadingAFileInTheSyncFolderQueuesNothing()
        {
            string file = Path.Combine(SCSApplicationContext.fPathSync, "f.txt");
            File.WriteAllText(file, "text");
            SCSFileSystemWatcher watcher = new SCSFileSystemWatcher(SCSApplicationContext.fPathSync, SCSSyncType.SYNC);
            try
            {
                // the upload hashes the file it sends
                SCSUtilIO.GetMD5Hash(file);
                Thread.Sleep(1000);
                // Called before each check so that events the watcher has gathered are in the
                // queue when it is looked at.
                queue.CommitQueueToDB();
                Assert.False(queue.IsPathInQueueDB("/f.txt", SCSPathType.FILE));

                File.AppendAllText(file, " changed");
                Assert.True(SyncClient.WaitUntil(() => { queue.CommitQueueToDB(); return queue.IsPathInQueueDB("/f.txt", SCSPathType.FILE); }, 5));
            }
            finally
            {
                // The watcher feeds the shared static queue, so it is paused however the test
                // ends.
                watcher.PauseWatcher();
            }
        }
    }
}
