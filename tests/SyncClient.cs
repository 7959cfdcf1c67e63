/*
 * Runs the client program as a separate mono process that starts already signed in, and lets
 * end-to-end tests look into it. The constructor turns on DEBUG logging in the program's shared
 * .config, logs in for a session, writes the per-user settings where Mono will look for them, and
 * only then starts the process. Tree and ServerTree put a local folder and the server's listing
 * into one shape, "/path" for folders and "/path checksum" for files, so tests can compare them as
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MiteNia.Tests
{
    // One device: MiteNia.exe run with its own HOME (and TMPDIR for its pipes), signed in to the
    // server stand-in through its user.config, as the login wizard leaves it.
    public class SyncClient : IDisposable
    {
        /// <summary>
        /// Both what mono runs and what the settings folder hash is computed from, so the two must
        /// name the same file.
        /// </summary>
        private static readonly string sExe = Path.Combine(Path.GetDirectoryName(typeof(SyncClient).Assembly.Location), "MiteNia.exe");
        private readonly ServerStandIn server;
        private Process process;

        /// <summary>
        /// A new GUID per client keeps each client's settings, logs, cache and sync folders apart.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "mitenia-sync-" + Guid.NewGuid().ToString("N"));
        public string SyncDir { get { return Path.Combine(Home, "ObbeTor Folder", "Sync"); } }
        public string SharedDir { get { return Path.Combine(Home, "ObbeTor Folder", "Shared"); } }
        public string CacheDir { get { return Path.Combine(Home, ".config", "Lanverio", "ObbeTor", ".cache"); } }

        // settings: name, value pairs written to user.config besides the sign-in
        public SyncClient(ServerStandIn server, string account, params string[] settings)
        {
            this.server = server;
            DebugLog();
            // Even indexes hold setting names and the next odd index holds the value. The session
            // is fetched now and stored encrypted, so the client skips signing in.
            var values = new List<string> { "SCSC_SERVURL", server.Url, "SCSC_ACCOUNT", account, "SCSC_SESSION_NAME", "SCSSID",
                "SCSC_SESSION", Crypto.DESEncrypt(Session(server, account)), "SCSC_SYNC_PATH", SyncDir, "SCSC_SHARED_PATH", SharedDir,
                "SCSC_AUTO_CHECK_UPDATE", "False", "SCSC_RUN_STARTUP", "False", "SCSC_LANG", "en" };
            // Each pair overwrites a default of the same name or is appended: ("SCSC_SERVURL",
            // relay URL) finds the name at index 0 and replaces index 1. An odd count throws on
            // the last name.
            for (int i = 0; i < settings.Length; i += 2)
            {
                int at = values.IndexOf(settings[i]);
                if (at >= 0) values[at + 1] = settings[i + 1]; else values.AddRange(new[] { settings[i], settings[i + 1] });
            }
            // Mono keeps user.config under a hash of the program's URL
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("file://" + sExe))).Replace("-", "").ToLowerInvariant();
            string dir = Path.Combine(Home, ".local", "share", "Lanverio", "MiteNia.exe_Url_" + hash);
            Directory.CreateDirectory(dir);
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
                "<sectionGroup name=\"userSettings\" type=\"System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\">" +
                "<section name=\"MiteNia.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" />" +
                "</sectionGroup></configSections><userSettings><MiteNia.Properties.Settings>");
            // Values are XML-escaped so URLs and paths with &, < or quotes keep the file well
            // formed.
            for (int i = 0; i < values.Count; i += 2)
                sb.AppendFormat("<setting name=\"{0}\" serializeAs=\"String\"><value>{1}</value></setting>", values[i], System.Security.SecurityElement.Escape(values[i + 1]));
            File.WriteAllText(Path.Combine(dir, "user.config"), sb.Append("</MiteNia.Properties.Settings></userSettings></configuration>").ToString());
            Start();
        }

        // The client logs at DEBUG level, so the tests can read what it did.
        private static void DebugLog()
        {
            // Edits the .config beside the exe, which every client shares; once SCSC_LOG_LEVEL is
            // present it returns, so repeated calls change nothing.
            string config = sExe + ".config", text = File.ReadAllText(config);
            if (text.Contains("SCSC_LOG_LEVEL")) return;
            File.WriteAllText(config, text.Replace("<configuration>", "<configuration><configSections>" +
                "<sectionGroup name=\"applicationSettings\" type=\"System.Configuration.ApplicationSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\">" +
                "<section name=\"MiteNia.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" />" +
                "</sectionGroup></configSections><applicationSettings><MiteNia.Properties.Settings>" +
                "<setting name=\"SCSC_LOG_LEVEL\" serializeAs=\"String\"><value>DEBUG</value></setting></MiteNia.Properties.Settings></applicationSettings>"));
        }

        /// <summary>
        /// Logs in with the fixed password "pw" and cuts the session out of the JSON answer with a
        /// regex. Each call is a new login, so each caller gets its own session.
        /// </summary>
        public static string Session(ServerStandIn server, string account)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                return Regex.Match(wc.UploadString(server.Url + "/api/user/login", "account=" + account + "&password=pw"), "\"session\":\"([^\"]*)\"").Groups[1].Value;
            }
        }

        public void Start()
        {
            // UseShellExecute must be false for EnvironmentVariables to apply. Start may run again
            // after Kill with the same Home, so the restarted client finds what it left there.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + sExe + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["TMPDIR"] = Home;
            process = Process.Start(psi);
        }

        public void Kill()
        {
            if (!process.HasExited) process.Kill();
            // Waiting for the exit lets the test read the cache or restart only once the process
            // is gone.
            process.WaitForExit();
        }

        public string Log()
        {
            // Returns "" until the client has made its log folder. The share flags allow reading
            // while the client still writes or removes its logs.
            string dir = Path.Combine(Home, ".config", "ObbeTor", "log");
            if (!Directory.Exists(dir)) return "";
            StringBuilder sb = new StringBuilder();
            foreach (string f in Directory.GetFiles(dir))
                using (StreamReader r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    sb.Append(r.ReadToEnd());
            return sb.ToString();
        }

        // Relative paths of the folders and files under dir, with an MD5 of each file's content.
        public static SortedSet<string> Tree(string dir)
        {
            // Relative paths keep the leading separator, as '/': with dir /h/Sync,
            // /h/Sync/docs/a.txt becomes "/docs/a.txt <md5>" and the folder becomes "/docs". The
            // root itself isn't listed.
            SortedSet<string> tree = new SortedSet<string>();
            foreach (string p in Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories))
            {
                string rel = p.Substring(dir.Length).Replace(Path.DirectorySeparatorChar, '/');
                tree.Add(File.Exists(p) ? rel + " " + SCSUtilIO.GetMD5Hash(p) : rel);
            }
            return tree;
        }

        // The same for the server's side of the account's space.
        public static SortedSet<string> ServerTree(ServerStandIn server, string account, SCSSyncType synctype)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers["Cookie"] = "SCSSID=" + Session(server, account);
                string space = synctype == SCSSyncType.SYNC ? "/api/sync" : "/api/shared";
                FileTpl[] list = synctype == SCSSyncType.SYNC
                    ? SCSUtilities.DeserializeData<FileList>(wc.DownloadString(server.Url + space + "/full/?rspMode=all&limit=-1"), false).fileList
                    : SCSUtilities.DeserializeData<SubscribedFileList>(wc.DownloadString(server.Url + space + "/full/?rspMode=all&limit=-1"), false).subscribedFileList;
                // The "/" entry is dropped to match Tree, which leaves the root out; files get the
                // server's checksum, which the tests compare with GetMD5Hash strings.
                return new SortedSet<string>(list.Where(f => f.name != "/").Select(f => f.path + f.name + (f.type == (int)SCSPathType.FILE ? " " + f.checkSum : "")));
            }
        }

        /// <summary>
        /// Checks about every 200 ms until the condition is true or time runs out; an IOException,
        /// such as one from a file still being written, counts as not yet. After the deadline, done
        /// runs once more without the guard, so callers can assert on its result.
        /// </summary>
        public static bool WaitUntil(Func<bool> done, int seconds = 40)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
            {
                try { if (done()) return true; } catch (IOException) { }
            }
            return done();
        }

        public void Dispose()
        {
            Kill();
        }
    }
}
