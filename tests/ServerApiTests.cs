using System;
using System.IO;
using MiteNia.Properties;
using Xunit;
using Ret = MiteNia.SCSUserAPI.UserAPIRetCode;

namespace MiteNia.Tests
{
    // The account and server calls of the client against the server stand-in.
    public class ServerApiTests : IClassFixture<ServerApiTests.StandIn>
    {
        public class StandIn : ServerStandIn
        {
            /// <summary>
            /// Separate accounts for the usage and recycle-bin tests keep one test's uploads and
            /// deletions out of the other's figures.
            /// </summary>
            public StandIn() : base("alice@local:pw", "usage@local:pw:1", "bin@local:pw", "pub@local:pw") { }
        }

        private readonly StandIn server;
        private readonly string home = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid().ToString("N"));

        public ServerApiTests(StandIn server)
        {
            this.server = server;
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
        }

        private string Login(string account)
        {
            Assert.Equal(Ret.OK, SCSUserAPI.AuthLogin(server.Url, account, "pw"));
            // The session is stored DES-encrypted in the settings; it is decrypted here for raw
            // requests that send it as a cookie.
            return Crypto.DESDecrypt(Settings.Default.SCSC_SESSION);
        }

        private static string RootId()
        {
            return SCSFileMeta.GetFileMeta("/", SCSSyncType.SYNC).file.id;
        }

        private static UsageStatTpl Usage()
        {
            UsageStatTpl usage = new UsageStatTpl();
            Assert.Equal(Ret.OK, SCSUserAPI.GetUsageStatus(ref usage));
            return usage;
        }

        private static string ClosedPortUrl()
        {
            // A port just found free with nothing listening, so requests to it fail to connect.
            return "http://127.0.0.1:" + ServerStandIn.FreePort();
        }

        [Fact]
        public void ServerCheckGivesTheVersionOfARunningServerOnly()
        {
            Assert.False(string.IsNullOrEmpty(SCSWebAPI.GetWebAPIServerVersion(server.Url)));
            Assert.True(string.IsNullOrEmpty(SCSWebAPI.GetWebAPIServerVersion(ClosedPortUrl())));
        }

        [Fact]
        public void LoginKeepsTheServerTheAccountAndTheSessionEncrypted()
        {
            // The URL is given with a trailing slash, but the saved SCSC_SERVURL must equal the
            // URL without it.
            Assert.Equal(Ret.OK, SCSUserAPI.AuthLogin(server.Url + "/", "alice@local", "pw"));

            Assert.Equal(server.Url, Settings.Default.SCSC_SERVURL);
            Assert.Equal("alice@local", Settings.Default.SCSC_ACCOUNT);
            // The stored session differs from its decryption, so it is not kept in plain text.
            Assert.NotEqual(Settings.Default.SCSC_SESSION, Crypto.DESDecrypt(Settings.Default.SCSC_SESSION));
            Assert.Equal(Ret.OK, SCSUserAPI.AuthCheckSession());
            Assert.Contains(server.Url, SCSUserAuthSetting.LoadSettings<string>(SCSUserAuthSetting.DataType.SERVURL_LIST));
            Assert.Contains("alice@local", SCSUserAuthSetting.LoadSettings<string>(SCSUserAuthSetting.DataType.ACCOUNT_LIST));
        }

        [Fact]
        public void LoginAsAnotherAccountStartsPollingAfresh()
        {
            Login("alice@local");
            // The polling times set after the first login survive a second login as the same
            // account and are reset to 0 by a different account.
            Settings.Default.SCSC_SYNC_MTIME = 1234;
            Settings.Default.SCSC_SHARED_MTIME = 1234;
            Login("alice@local");
            Assert.Equal(1234, Settings.Default.SCSC_SYNC_MTIME);
            Login("bin@local");
            Assert.Equal(0, Settings.Default.SCSC_SYNC_MTIME);
            Assert.Equal(0, Settings.Default.SCSC_SHARED_MTIME);
        }

        [Theory]
        [InlineData("alice@local", "wrong", Ret.ERR_PASSWD)]
        [InlineData("nobody@local", "pw", Ret.ERR_ACCOUNT)]
        public void LoginRefusesAWrongPasswordAndAnUnknownAccount(string account, string password, Ret expected)
        {
            Assert.Equal(expected, SCSUserAPI.AuthLogin(server.Url, account, password));
        }

        [Fact]
        public void LoginToAServerThatIsDownIsANetworkError()
        {
            Assert.Equal(Ret.ERR_NETWORK, SCSUserAPI.AuthLogin(ClosedPortUrl(), "alice@local", "pw"));
        }

        [Fact]
        public void SessionCheckTellsAValidSessionAnInvalidOneAndAServerThatIsDown()
        {
            Login("alice@local");
            Assert.Equal(Ret.OK, SCSUserAPI.AuthCheckSession(false, false));

            // Anything but OK, ERR_NETWORK and ERR_SSL sends the user to the login wizard.
            Settings.Default.SCSC_SESSION = Crypto.DESEncrypt("expired");
            Assert.Equal(Ret.ERR_SESSION, SCSUserAPI.AuthCheckSession());

            // With the server unreachable, the same check gives ERR_NETWORK instead.
            Settings.Default.SCSC_SERVURL = ClosedPortUrl();
            Assert.Equal(Ret.ERR_NETWORK, SCSUserAPI.AuthCheckSession());
        }

        [Fact]
        public void UsageGivesTheFilesAndTheQuota()
        {
            string session = Login("usage@local");
            server.Upload(session, SCSSyncType.SYNC, RootId(), "u.txt", "hello");

            UsageStatTpl usage = Usage();
            Assert.Equal(1048576, usage.quota);
            // 5 is the UTF-8 byte count of "hello"; nothing has been deleted, so the bin is empty.
            Assert.Equal(5, usage.fileUsage);
            Assert.Equal(0, usage.recycleBinUsage);
        }

        [Fact]
        public void EmptyingTheRecycleBinLowersTheUsage()
        {
            string session = Login("bin@local");
            server.Upload(session, SCSSyncType.SYNC, RootId(), "x.txt", "data");
            // DELETE on /x.txt moves it to the recycle bin, where the 4 bytes of "data" then
            // count.
            SCSWebResponse deleted = SCSUtilities.SendWebRequest(SCSWebAPI.GetWebAPIUrl(SCSSyncType.SYNC) + "/pool" + Uri.EscapeDataString("/x.txt"), "DELETE", null);
            Assert.Equal(0, SCSFileMeta.GetFileMeta(deleted.resData).retCode);
            Assert.Equal(4, Usage().recycleBinUsage);

            // CleanRecycleBin returns 0 on success; afterwards both the file and the bin figures
            // are 0.
            Assert.Equal(0, SCSWebAPI.CleanRecycleBin());
            Assert.Equal(0, Usage().fileUsage);
            Assert.Equal(0, Usage().recycleBinUsage);
        }

        [Fact]
        public void RetCodesOfAnExpiredSessionAndAServerWaitTurnIntoTheStatusFlags()
        {
            // Reset first, so the assert shows that CheckRetCode set the flag.
            SCSStatus.isNeedRescan = false;
            SCSWebAPI.CheckRetCode((int)SCSWebAPI.RetCode.ERR_SESSION);
            Assert.True(SCSStatus.isNeedRescan);

            SCSStatus.isNeedRescan = false;
            // ERR_SERVER_WAITING sets mkType to WAITING. A later OK clears it to NONE and also
            // sets isNeedRescan.
            SCSWebAPI.CheckRetCode((int)SCSWebAPI.RetCode.ERR_SERVER_WAITING);
            Assert.Equal(SCSStatus.MKType.WAITING, SCSStatus.mkType);
            SCSWebAPI.CheckRetCode((int)SCSWebAPI.RetCode.OK);
            Assert.Equal(SCSStatus.MKType.NONE, SCSStatus.mkType);
            Assert.True(SCSStatus.isNeedRescan);
        }
    }
}
