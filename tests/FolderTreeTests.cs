/*
 * Replays what saving the custom-sync tree does, without the WPF window: unticked local paths
 * become server paths, are written to SCSNoSync in one transaction, and are then checked through
 * SCSNoSync.IsNoSync. Each test gets a fresh HOME with the sync and shared folders under it,
 * custom sync mode, and two registered shared folders. Dispose restores the mode and empties the
 * static tables, because those statics outlive each test instance.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MiteNia.Tests
{
    // Custom sync. The tree window is WPF and can't load under Mono, so these follow
    // SCSFolderTreeWPF.buttonSave_Click through the code it calls: a node's local path (the
    // roots, or SCSUtilIO.ConvertToLocalPath of a server folder as SCSFolderViewModel.AddNode
    // builds it) -> SCSUtilIO.ConvertToServerPath -> SCSNoSync -> SCSNoSync.IsNoSync.
    public class FolderTreeTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put back the static setting that the constructor overwrites for
        /// every test.
        /// </summary>
        private readonly int syncMode = Properties.Settings.Default.SCSC_SYNC_MODE;

        public FolderTreeTests()
        {
            // A GUID-named folder per test, so no test sees another's files.
            string home = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            SCSApplicationContext.fPathSync = Path.Combine(home, "ObbeTor Folder", "Sync");
            SCSApplicationContext.fPathShared = Path.Combine(home, "ObbeTor Folder", "Shared");
            Properties.Settings.Default.SCSC_SYNC_MODE = (int)SCSFormSettings.SyncMode.CUSTOM;
            SCSSharedPath.sSharedPathHash.Clear();
            SCSSharedPath.sSharedPathHash.Add("/Shared/A", "");
            SCSSharedPath.sSharedPathHash.Add("/Shared/B", "");
        }

        public void Dispose()
        {
            Properties.Settings.Default.SCSC_SYNC_MODE = syncMode;
            SCSNoSync.noSyncDirTable.Clear();
            SCSSharedPath.sSharedPathHash.Clear();
        }

        // What Save does with the unticked nodes' paths; returns the server paths it wrote.
        private static string[] Save(params string[] untickedLocalPaths)
        {
            string[] serverPaths = untickedLocalPaths.Select(SCSUtilIO.ConvertToServerPath).ToArray();
            SCSNoSync noSync = new SCSNoSync();
            noSync.BeginTransaction();
            // A save replaces the whole list, so anything not unticked this time syncs again.
            noSync.Clean();
            foreach (string path in serverPaths)
                noSync.Add(path, SCSNoSync.NoSyncType.USER_DEFINED_FOLDER);
            noSync.CommitTransaction();
            noSync.RefreshHash();
            noSync.Close();
            return serverPaths;
        }

        [Fact]
        public void UntickedSyncAndSharedFoldersAreLeftOutAndTickedOnesSyncAgain()
        {
            string[] written = Save(SCSUtilIO.ConvertToLocalPath(Path.Combine("/a/", "b")), SCSUtilIO.ConvertToLocalPath(Path.Combine("/Shared/", "A")));

            Assert.Equal(new[] { "/a/b", "/Shared/A" }, written);
            // The folder /a/b is left out, so /a/b/c.txt beneath it is left out too, while its
            // sibling /a/c.txt is not.
            Assert.True(SCSNoSync.IsNoSync("/a/b/c.txt", SCSPathType.FILE));
            Assert.True(SCSNoSync.IsNoSync("/Shared/A/d", SCSPathType.FOLDER));
            Assert.False(SCSNoSync.IsNoSync("/a/c.txt", SCSPathType.FILE));
            Assert.False(SCSNoSync.IsNoSync("/Shared/B/d", SCSPathType.FOLDER));

            // This list has only /Shared/A, so /a/b from the first save is gone and its files sync
            // again.
            Save(SCSUtilIO.ConvertToLocalPath(Path.Combine("/Shared/", "A")));
            Assert.False(SCSNoSync.IsNoSync("/a/b/c.txt", SCSPathType.FILE));
        }

        [Fact]
        public void UntickingTheSharedRootLeavesOutSharedNotTheSyncRoot()
        {
            // The shared root maps to /Shared, which covers both registered shared folders but
            // nothing under the sync root.
            Assert.Equal(new[] { "/Shared" }, Save(SCSApplicationContext.fPathShared));
            Assert.True(SCSNoSync.IsNoSync("/Shared/B/d", SCSPathType.FOLDER));
            Assert.False(SCSNoSync.IsNoSync("/a/c.txt", SCSPathType.FILE));
        }
    }
}
