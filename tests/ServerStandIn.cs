using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace MiteNia.Tests
{
    // Starts the server stand-in (stubs/Server) on a free 127.0.0.1 port with a temporary data
    // folder and the accounts given, and stops it on Dispose.
    public class ServerStandIn : IDisposable
    {
        /// <summary>
        /// Null until the first build; afterwards every instance reuses the same build.
        /// </summary>
        private static string sServerDll;
        private readonly Process process;

        public readonly int Port = FreePort();
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        public ServerStandIn(params string[] accounts)
        {
            // Arguments in order: the DLL, the port, the data folder, then each account string as
            // its own space-separated argument.
            process = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\" {3}", ServerDll(), Port, DataDir, string.Join(" ", accounts)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening"))
                throw new Exception("server stand-in did not start");
        }

        // Built once per test run into a temporary folder.
        private static string ServerDll()
        {
            if (sServerDll != null) return sServerDll;
            DirectoryInfo root = new FileInfo(typeof(ServerStandIn).Assembly.Location).Directory;
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "Server"))) root = root.Parent;
            string output = Path.Combine(Path.GetTempPath(), "standin-build-" + Guid.NewGuid().ToString("N"));
            // A quiet build into a new temporary folder; the test run blocks until it finishes.
            Process build = Process.Start(new ProcessStartInfo("dotnet", string.Format("build \"{0}\" -v q -nologo -o \"{1}\"", Path.Combine(root.FullName, "stubs", "Server"), output)) { UseShellExecute = false });
            build.WaitForExit();
            if (build.ExitCode != 0) throw new Exception("server stand-in does not build");
            return sServerDll = Path.Combine(output, "Server.dll");
        }

        public static int FreePort()
        {
            // Port 0 asks the system for a free loopback port. The listener is stopped at once so
            // the caller can bind the port, though nothing holds it in between.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Starts listener and serves each connection on a thread of its own until it is stopped;
        // returns its port. The fronts the tests put before the stand-in use it.
        public static int Accept(TcpListener listener, Action<TcpClient> serve)
        {
            // Started before LocalEndpoint is read, so the returned port is the one the system
            // assigned.
            listener.Start();
            new Thread(() => {
                try {
                    while (true) {
                        TcpClient client = listener.AcceptTcpClient();
                        // Each connection gets its own background thread, so a long-lived
                        // connection does not stop the next accept and no thread keeps the process
                        // alive.
                        new Thread(() => serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }  // stopped
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        // Puts a text file into the folder dirId the way another device would (one-shot upload)
        // and returns the server's reply.
        public string Upload(string session, SCSSyncType synctype, string dirId, string name, string text)
        {
            // Lowercase hex MD5 of the UTF-8 bytes with the dashes removed; for example, "AB-CD"
            // becomes "abcd".
            string md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            string b = "b0undary";
            string body = "";
            foreach (string[] f in new[] { new[] { "cmd", "upload" }, new[] { "action", "add" }, new[] { "fileName", name }, new[] { "dir", dirId },
                                          new[] { "size", System.Text.Encoding.UTF8.GetByteCount(text).ToString() }, new[] { "checkSum", md5 } })
                body += string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", b, f[0], f[1]);
            // The file part carries the text as its content, followed by the closing
            // "--b0undary--".
            body += string.Format("--{0}\r\nContent-Disposition: form-data; name=\"chunkFile\"; filename=\"{1}\"\r\n\r\n{2}\r\n--{0}--\r\n", b, name, text);
            using (WebClient wc = new WebClient())
            {
                wc.Headers["Content-Type"] = "multipart/form-data; boundary=" + b;
                wc.Headers["Cookie"] = "SCSSID=" + session;
                // SYNC goes to the sync pool; any other type goes to the shared pool.
                return wc.UploadString(Url + (synctype == SCSSyncType.SYNC ? "/api/sync/pool/" : "/api/shared/pool/"), body);
            }
        }

        public static string IdOf(string reply)
        {
            // The first "id":"..." value in the reply. A reply without one gives an empty string,
            // because a failed match's group value is empty.
            return Regex.Match(reply, "\"id\":\"([^\"]*)\"").Groups[1].Value;
        }

        public void Dispose()
        {
            // Waits for the exit so the data folder is no longer in use. An IOException on
            // deleting it is ignored.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
