// Stands in for the storage server of the sync client (MiteNia) and for its update server,
// which can't be had. It serves on 127.0.0.1 the calls the client makes (see README.md beside
// this file): accounts and sessions, the sync space of each account and the shared folders it is
// a member of, metadata and listings, single and chunked upload, ranged download, folder create,
// rename/move, delete to a recycle bin, usage and quota, the change log with its long poll,
// public links, and the update check and package. Everything is kept in the data folder
// (state.json, blobs/, uploads/, update/), so sessions and half-done chunked uploads survive a
// restart.
//
//   dotnet run --project stubs/Server -- <port> <datadir> [account:password[:quotaMB]]... [+Folder=account,account...]...
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

class Node
{
    public string Id, Name, Parent, Top, Owner, CheckSum = "";
    public int Type, Status = 1;                 // type 1 file / 2 folder; status 1 done / 2 uploading
    public long Size, Mtime, Ctime, Revision;
    public bool Deleted;                         // in the recycle bin (with everything below it)
    public List<string> Members;                 // set on a shared folder only
}

class Account { public string Password, SyncRoot, SharedRoot; public long Quota; }

class Change { public string id, space, fileId, name, oldDirId, newDirId, sessionId; public int type, action; public long mtime; }

class Upload { public string Dir, Name, FileId, CheckSum; public long Size; }

class State
{
    public Dictionary<string, Account> Accounts = new();
    public Dictionary<string, Node> Nodes = new();
    public Dictionary<string, string> Sessions = new();      // session token -> account
    public Dictionary<string, Upload> Uploads = new();       // chunked upload id -> upload
    public List<Change> Changes = new();
    public long ChangeSeq;
}

record View(string Account, bool Shared, string Session);

static class Server
{
    const int OK = 0, UPDATED = 3, QUOTA = 11, ERR_SESSION = -1, ERR_ACCOUNT = -2, ERR_PASSWD = -3, ERR_PARAM = -4,
              ERR_NOT_EXIST = -5, ERR_EXISTS = -6, ERR_CHECKSUM = -7, ERR_TOKEN = -8, ERR_TYPE = -9, ERR_PERM = -22;
    const long CHUNK = 1048576;
    const int POLL_SECONDS = 30;
    const string VERSION = "1.0.0", SESSION_NAME = "SCSSID";

    static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
    static readonly Regex SpaceUrl = new("^/(api|ntf)/(sync|shared)(/.*)$");
    static readonly object L = new();
    static State S = new();
    static string Data;

    static void Main(string[] args)
    {
        Data = Path.GetFullPath(args[1]);
        foreach (string d in new[] { "blobs", "uploads", "update" }) Directory.CreateDirectory(Path.Combine(Data, d));
        string statePath = Path.Combine(Data, "state.json");
        if (File.Exists(statePath)) S = JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), Json);
        string listPath = Path.Combine(Data, "accounts.txt");
        var entries = args.Skip(2).Concat(File.Exists(listPath) ? File.ReadAllLines(listPath) : new string[0]).Select(e => e.Trim()).Where(e => e != "");
        foreach (string e in entries.Where(e => !e.StartsWith("+"))) AddAccount(e.Split(':'));
        foreach (string e in entries.Where(e => e.StartsWith("+"))) AddShare(e[1..].Split('=')[0], e.Split('=')[1].Split(','));
        Save();

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
        listener.Start();
        Console.WriteLine($"listening on http://127.0.0.1:{args[0]}, data in {Data}");
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            _ = Task.Run(() => Handle(ctx));
        }
    }

    static void AddAccount(string[] a)
    {
        if (!S.Accounts.TryGetValue(a[0], out Account acc))
            S.Accounts[a[0]] = acc = new Account { SyncRoot = NewTop("/", a[0]).Id, SharedRoot = NewTop("Shared", a[0]).Id };
        acc.Password = a[1];
        acc.Quota = (a.Length > 2 ? long.Parse(a[2]) : 1024) * 1048576;
    }

    // A folder shared among accounts; the first one owns it (its quota pays). Each member that is
    // new to it gets an entry in its shared change log, as a new folder under /Shared.
    static void AddShare(string name, string[] members)
    {
        Node share = S.Nodes.Values.FirstOrDefault(n => n.Members != null && n.Name == name && n.Owner == members[0]);
        if (share == null) { share = NewTop(name, members[0]); share.Members = new(); }
        foreach (string m in members.Where(m => !share.Members.Contains(m)))
        {
            share.Members.Add(m);
            string root = S.Accounts[m].SharedRoot;
            S.Changes.Add(new Change { id = (++S.ChangeSeq).ToString(), space = root, fileId = share.Id, name = name, type = 2, oldDirId = root, newDirId = root, action = 1, sessionId = "", mtime = Now() });
        }
    }

    static Node NewTop(string name, string owner)
    {
        Node n = new() { Id = NewId(), Name = name, Type = 2, Owner = owner, Mtime = Now(), Ctime = Now() };
        n.Top = n.Id;
        return S.Nodes[n.Id] = n;
    }

    static Node NewNode(Node dir, string name, int type)
    {
        Node n = new() { Id = NewId(), Name = name, Type = type, Parent = dir.Id, Top = dir.Top, Ctime = Now() };   // Log sets its mtime
        return S.Nodes[n.Id] = n;
    }

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
    static string Md5(byte[] b) => Convert.ToHexString(MD5.HashData(b)).ToLowerInvariant();
    static string Md5File(string p) { using var f = File.OpenRead(p); return Convert.ToHexString(MD5.HashData(f)).ToLowerInvariant(); }
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    static string Blob(string md5) => Path.Combine(Data, "blobs", md5);
    static object Err(int code) => new { retCode = code };

    static void Save()
    {
        string path = Path.Combine(Data, "state.json");
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(S, Json));
        File.Move(path + ".tmp", path, true);
    }

    // ---- the tree as one account sees it ----

    static Account Acc(View v) => S.Accounts[v.Account];

    static bool IsShare(Node n) => n.Members != null;

    // The top nodes of the space: the account's sync root, or its /Shared and the folders shared with it.
    static HashSet<string> Tops(View v) => v.Shared
        ? S.Nodes.Values.Where(n => IsShare(n) && n.Members.Contains(v.Account)).Select(n => n.Id).Append(Acc(v).SharedRoot).ToHashSet()
        : new HashSet<string> { Acc(v).SyncRoot };

    static bool InBin(Node n)
    {
        for (Node p = n; p != null; p = p.Parent == null ? null : S.Nodes[p.Parent])
            if (p.Deleted) return true;
        return false;
    }

    // The node with this id if the account sees it in this space and it is not in the recycle bin.
    static Node Live(string id, View v) =>
        id != null && S.Nodes.TryGetValue(id, out Node n) && !InBin(n) && Tops(v).Contains(n.Top) ? n : null;

    static IEnumerable<Node> Children(Node dir, View v) => (dir.Id == Acc(v).SharedRoot
        ? S.Nodes.Values.Where(n => IsShare(n) && n.Members.Contains(v.Account))
        : S.Nodes.Values.Where(n => n.Parent == dir.Id && !n.Deleted)).OrderBy(n => n.Name, StringComparer.Ordinal);

    static Node Resolve(View v, string path)
    {
        string[] seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        int i = 0;
        Node n = S.Nodes[Acc(v).SyncRoot];
        if (v.Shared)
        {
            if (seg.Length == 0 || !Eq(seg[0], "Shared")) return null;
            n = S.Nodes[Acc(v).SharedRoot];
            i = 1;
        }
        for (; n != null && i < seg.Length; i++)
            n = Children(n, v).FirstOrDefault(c => Eq(c.Name, seg[i]));
        return n;
    }

    static string FullPath(Node n)
    {
        if (n.Parent == null) return n.Name == "/" ? "/" : IsShare(n) ? "/Shared/" + n.Name : "/Shared";
        string parent = FullPath(S.Nodes[n.Parent]);
        return (parent == "/" ? "" : parent) + "/" + n.Name;
    }

    static object Tpl(Node n, View v)
    {
        string full = FullPath(n);
        return new
        {
            id = n.Id, name = n.Name, path = n.Name == "/" ? "/" : full[..(full.LastIndexOf('/') + 1)],
            checkSum = n.CheckSum, size = n.Size, mtime = n.Mtime, ctime = n.Ctime, revision = n.Revision,
            dirId = n.Parent ?? (IsShare(n) ? Acc(v).SharedRoot : ""), status = n.Status, flag = 0, type = n.Type,
            checkName = n.Name.ToLowerInvariant(), author = n.Owner ?? S.Nodes[n.Top].Owner, perm = 1,
        };
    }

    static object List(View v, IEnumerable<Node> nodes)
    {
        var list = nodes.Select(n => Tpl(n, v)).ToList();
        return v.Shared ? new { retCode = OK, subscribedFileCount = list.Count, subscribedFileList = list }
                        : (object)new { retCode = OK, fileCount = list.Count, fileList = list };
    }

    static IEnumerable<Node> Tree(Node n, View v) => Children(n, v).SelectMany(c => Tree(c, v)).Prepend(n);

    static object Meta(Node n, View v) => new { retCode = OK, file = Tpl(n, v) };

    // A change moves the item's mtime on by at least one second, so that a delete always comes
    // after the item's last mtime, and is logged in its space with the session that made it.
    static void Log(Node n, int action, string oldDirId, View v)
    {
        n.Mtime = Math.Max(Now(), n.Mtime + 1);
        S.Changes.Add(new Change { id = (++S.ChangeSeq).ToString(), space = n.Top, fileId = n.Id, name = n.Name, type = n.Type,
                                   oldDirId = oldDirId ?? n.Parent, newDirId = n.Parent, action = action, sessionId = v.Session, mtime = n.Mtime });
    }

    // Changes are handed out only once their second is over, so a revision of max(mtime) + 1 misses none.
    static IEnumerable<Change> Changes(View v, long revision)
    {
        var tops = Tops(v);
        long now = Now();
        return S.Changes.Where(c => tops.Contains(c.space) && c.mtime >= revision && c.mtime < now);
    }

    static (long used, long bin) Usage(string account)
    {
        long used = 0, bin = 0;
        foreach (Node n in S.Nodes.Values.Where(n => n.Type == 1 && n.Status == 1 && S.Nodes[n.Top].Owner == account))
        {
            used += n.Size;
            if (InBin(n)) bin += n.Size;
        }
        return (used, bin);
    }

    // ---- HTTP ----

    static async Task Handle(HttpListenerContext ctx)
    {
        HttpListenerRequest req = ctx.Request;
        try
        {
            string raw = req.RawUrl;
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw[..q];
            var query = Form(q < 0 ? "" : raw[(q + 1)..]);
            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = req.ContentType ?? "";
            byte[] part = null;
            var form = type.StartsWith("multipart/form-data") ? Multipart(body, type[(type.IndexOf("boundary=") + 9)..], out part)
                                                               : Form(Encoding.UTF8.GetString(body));
            string file = null;
            object reply = null;
            Match m = SpaceUrl.Match(path);
            string account = null, session = null;
            foreach (string c in (req.Headers["Cookie"] ?? "").Split(';'))
            {
                string[] kv = c.Trim().Split('=', 2);
                if (kv[0] == SESSION_NAME && kv.Length > 1) lock (L) if (S.Sessions.TryGetValue(kv[1], out account)) { session = kv[1]; break; }
            }

            if (path == "/api/version") reply = new { retCode = OK, version = VERSION };
            else if (path == "/api/time") reply = new { retCode = OK, timestamp = Now() };
            else if (path == "/api/user/login") lock (L) reply = Login(form);
            else if (path.StartsWith("/pub/")) lock (L) file = Public(path[5..]);
            else if (path == "/update/check") reply = UpdateCheck(req);
            else if (path == "/update/package") file = Path.Combine(Data, "update", "package.zip");
            else if (path.StartsWith("/web/") || path == "/scs/") lock (L) reply = WebPage(query);
            else if (account == null) reply = Err(ERR_SESSION);
            else if (path == "/api/user/session") reply = new { retCode = OK, account };
            else if (path == "/api/user/usage") lock (L)
            {
                var (used, bin) = Usage(account);
                reply = new { retCode = OK, quota = S.Accounts[account].Quota, fileUsage = used, recycleBinUsage = bin };
            }
            else if (path == "/api/user/recyclebin" && req.HttpMethod == "DELETE") lock (L) reply = CleanRecycleBin(account);
            else if (m.Success)
            {
                View v = new(account, m.Groups[2].Value == "shared", session);
                string rest = m.Groups[3].Value;
                if (rest.StartsWith("/update/")) reply = await Poll(v, long.Parse(query["revision"]));
                else if (rest.StartsWith("/updlist/")) lock (L) reply = new { retCode = OK, updList = Changes(v, long.Parse(query["revision"])).ToList() };
                else if (rest.StartsWith("/full/")) lock (L)
                {
                    var all = v.Shared ? Tree(S.Nodes[Acc(v).SharedRoot], v).Skip(1) : Tree(S.Nodes[Acc(v).SyncRoot], v);
                    reply = List(v, all.Where(n => Get(query, "type") != "dir" || n.Type == 2));
                }
                else if (rest == "/pool/" && req.HttpMethod == "POST") reply = Pool(v, form, part);
                else if (rest.StartsWith("/metadata") || rest.StartsWith("/pool"))
                {
                    bool isMeta = rest.StartsWith("/metadata");
                    string p = rest[(isMeta ? 9 : 5)..];
                    bool isList = p.EndsWith("/");
                    p = Uri.UnescapeDataString(isList ? p[..^1] : p);
                    lock (L)
                    {
                        Node n = Resolve(v, p == "" ? "/" : p);
                        if (isMeta && req.HttpMethod == "PUT") reply = Rename(v, n, form);
                        else if (!isMeta && req.HttpMethod == "DELETE") reply = Delete(v, n);
                        else if (n == null) reply = Err(ERR_NOT_EXIST);
                        else if (!isMeta) file = n.Type == 1 && n.Status == 1 ? Blob(n.CheckSum) : "";
                        else if (isList) reply = n.Type == 2 ? List(v, Children(n, v)) : Err(ERR_PARAM);
                        else reply = Meta(n, v);
                    }
                }
            }

            if (file != null || reply == null) Send(ctx, file);
            else
            {
                byte[] json = reply is string html ? Encoding.UTF8.GetBytes(html) : JsonSerializer.SerializeToUtf8Bytes(reply, reply.GetType(), Json);
                ctx.Response.ContentType = reply is string ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = json.Length;
                ctx.Response.OutputStream.Write(json);
                ctx.Response.Close();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"{req.HttpMethod} {req.RawUrl}: {e}");
            try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { }
        }
    }

    static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out string s) ? s : null;

    static Dictionary<string, string> Form(string s)
    {
        var d = new Dictionary<string, string>();
        foreach (string[] kv in s.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)))
            d[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
        return d;
    }

    // Fields of a multipart body as text; the file part's bytes go to part. The client's body
    // starts with a CRLF before the first boundary, a standard one does not: both are read.
    static Dictionary<string, string> Multipart(byte[] body, string boundary, out byte[] part)
    {
        var d = new Dictionary<string, string>();
        part = null;
        byte[] all = Encoding.ASCII.GetBytes("\r\n").Concat(body).ToArray(), delim = Encoding.ASCII.GetBytes("\r\n--" + boundary.Trim('"'));
        int pos = all.AsSpan().IndexOf(delim);
        while (pos >= 0)
        {
            int start = pos + delim.Length;
            int next = all.AsSpan(start).IndexOf(delim);
            if (next < 0) break;
            var seg = all.AsSpan(start + 2, next - 2);      // past the CRLF after the boundary
            int head = seg.IndexOf("\r\n\r\n"u8);
            string headers = Encoding.UTF8.GetString(seg[..head]);
            string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
            byte[] value = seg[(head + 4)..].ToArray();
            if (headers.Contains("filename=")) part = value; else d[name] = Encoding.UTF8.GetString(value);
            pos = start + next;
        }
        return d;
    }

    static void Send(HttpListenerContext ctx, string file)
    {
        HttpListenerResponse res = ctx.Response;
        if (file == null || !File.Exists(file)) { res.StatusCode = 404; res.Close(); return; }
        using FileStream fs = File.OpenRead(file);
        long start = 0;
        string range = ctx.Request.Headers["Range"];
        if (range != null && range.StartsWith("bytes="))
        {
            start = long.Parse(range[6..].Split('-')[0]);
            if (start >= fs.Length) { res.StatusCode = 416; res.Close(); return; }
            res.StatusCode = 206;
            res.AddHeader("Content-Range", $"bytes {start}-{fs.Length - 1}/{fs.Length}");
        }
        res.ContentType = "application/octet-stream";
        res.ContentLength64 = fs.Length - start;
        fs.Seek(start, SeekOrigin.Begin);
        fs.CopyTo(res.OutputStream);
        res.Close();
    }

    // ---- accounts ----

    static object Login(Dictionary<string, string> f)
    {
        if (!S.Accounts.TryGetValue(Get(f, "account") ?? "", out Account a)) return Err(ERR_ACCOUNT);
        if (a.Password != Get(f, "password")) return Err(ERR_PASSWD);
        string session = NewId() + NewId(), device = Get(f, "did");
        S.Sessions[session] = f["account"];
        Save();
        return new { retCode = OK, sessionName = SESSION_NAME, session, deviceId = string.IsNullOrEmpty(device) ? NewId() : device, account = f["account"] };
    }

    // Removes for good what the account's own spaces hold in the recycle bin, and the stored
    // contents no file refers to any more.
    static object CleanRecycleBin(string account)
    {
        var gone = S.Nodes.Values.Where(n => S.Nodes[n.Top].Owner == account && InBin(n)).ToList();
        foreach (Node n in gone) S.Nodes.Remove(n.Id);
        var used = S.Nodes.Values.Select(n => n.CheckSum).ToHashSet();
        foreach (Node n in gone.Where(n => n.Type == 1 && !used.Contains(n.CheckSum))) File.Delete(Blob(n.CheckSum));
        Save();
        return Err(OK);
    }

    // The web site the client opens (SCSC_WEB_PATH with ?u=account&s=session, its help page, and
    // /scs/?p=folder): a page that tells whether the account is signed in with that session.
    static string WebPage(Dictionary<string, string> q)
    {
        bool signedIn = S.Sessions.TryGetValue(Get(q, "s") ?? "", out string account) && account == Get(q, "u");
        return "<html><body><p>" + (signedIn ? "Signed in as " + WebUtility.HtmlEncode(account) : "Not signed in") + "</p></body></html>";
    }

    // A public link is the server URL + /pub/<file id>; it serves the file while the file lies
    // under /Public of its owner's sync space.
    static string Public(string id)
    {
        return S.Nodes.TryGetValue(id, out Node n) && n.Type == 1 && n.Status == 1 && !InBin(n) && S.Nodes[n.Top].Name == "/"
            && FullPath(n).StartsWith("/Public/", StringComparison.OrdinalIgnoreCase) ? Blob(n.CheckSum) : null;
    }

    // The updater's check: the version in update/version.txt and the package update/package.zip
    // of the data folder, served at /update/package.
    static object UpdateCheck(HttpListenerRequest req)
    {
        string version = Path.Combine(Data, "update", "version.txt"), package = Path.Combine(Data, "update", "package.zip");
        if (!File.Exists(version) || !File.Exists(package)) return Err(ERR_NOT_EXIST);
        return new { retCode = OK, version = File.ReadAllText(version).Trim(), url = $"http://{req.Url.Authority}/update/package",
                     size = new FileInfo(package).Length, checkSum = Md5File(package) };
    }

    // ---- the change poll ----

    static async Task<object> Poll(View v, long revision)
    {
        if (revision <= 0) revision = Now();
        for (int i = 0; i < POLL_SECONDS * 2; i++)
        {
            lock (L) if (Changes(v, revision).Any()) return new { retCode = UPDATED };
            await Task.Delay(500);
        }
        return Err(OK);
    }

    // ---- writes ----

    static object Pool(View v, Dictionary<string, string> f, byte[] data)
    {
        if (Get(f, "type") == "dir") lock (L) return MakeDir(v, f);
        switch (Get(f, "cmd"))
        {
            case "upload":
                if (data.Length != long.Parse(f["size"]) || Md5(data) != f["checkSum"]) return Err(ERR_CHECKSUM);
                string temp = Path.Combine(Data, "uploads", NewId());
                File.WriteAllBytes(temp, data);
                lock (L) return Commit(v, new Upload { Dir = f["dir"], Name = f["fileName"], FileId = Get(f, "fileId"), Size = data.Length, CheckSum = f["checkSum"] }, temp);
            case "bgn":
                lock (L) return Begin(v, f);
            case "exec":
                return Exec(f, data);
            case "end":
                return End(v, f);
        }
        return Err(ERR_PARAM);
    }

    // The folder an upload or a new folder goes into; null with code when it can't be written to.
    static Node WritableDir(View v, string id, out object err)
    {
        Node dir = Live(id, v);
        err = dir == null || dir.Type != 2 ? Err(ERR_NOT_EXIST) : dir.Id == Acc(v).SharedRoot ? Err(ERR_PERM) : null;
        return err == null ? dir : null;
    }

    static object MakeDir(View v, Dictionary<string, string> f)
    {
        Node dir = WritableDir(v, Get(f, "dir"), out object err);
        if (dir == null) return err;
        Node n = Children(dir, v).FirstOrDefault(c => Eq(c.Name, f["name"]));
        if (n != null) return n.Type == 2 ? Meta(n, v) : Err(ERR_TYPE);
        n = NewNode(dir, f["name"], 2);
        Log(n, 1, null, v);
        Save();
        return Meta(n, v);
    }

    // The file an upload writes to: the given id, else the same name in the folder. A new file
    // is made at once with status 2 (uploading), so a client that starts again finds its id, and
    // with it the resume token it keeps under that id.
    static object Begin(View v, Dictionary<string, string> f)
    {
        Node dir = WritableDir(v, Get(f, "dir"), out object err);
        if (dir == null) return err;
        Node n = Live(Get(f, "fileId"), v) ?? Children(dir, v).FirstOrDefault(c => Eq(c.Name, f["fileName"]));
        if (n != null && n.Type == 2) return Err(ERR_TYPE);
        long size = long.Parse(f["size"]);
        if (OverQuota(dir, n, size)) return Err(QUOTA);
        if (n == null) { n = NewNode(dir, f["fileName"], 1); n.Status = 2; }
        string id = NewId();
        S.Uploads[id] = new Upload { Dir = dir.Id, Name = f["fileName"], FileId = n.Id, Size = size, CheckSum = f["checkSum"] };
        Directory.CreateDirectory(Path.Combine(Data, "uploads", id));
        Save();
        return new { retCode = OK, token = Convert.ToBase64String(Encoding.ASCII.GetBytes(id + "\t" + n.Id)), chunkPrefix = "" };
    }

    static string UploadId(Dictionary<string, string> f)
    {
        try
        {
            string id = Encoding.ASCII.GetString(Convert.FromBase64String(Get(f, "token") ?? "")).Split('\t')[0];
            lock (L) return S.Uploads.ContainsKey(id) ? id : null;
        }
        catch (FormatException) { return null; }
    }

    // One part: gunzipped, it must have the MD5 given and the length of its place in the file.
    static object Exec(Dictionary<string, string> f, byte[] data)
    {
        string id = UploadId(f);
        if (id == null) return Err(ERR_TOKEN);
        if (Get(f, "compression") == "gzip")
        {
            using var unzipped = new MemoryStream();
            using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress)) gz.CopyTo(unzipped);
            data = unzipped.ToArray();
        }
        long chunkId = long.Parse(f["chunkId"]);
        long size;
        lock (L) size = S.Uploads[id].Size;
        if (chunkId < 0 || data.Length != Math.Min(CHUNK, size - chunkId * CHUNK) || Md5(data) != f["checkSum"]) return Err(ERR_CHECKSUM);
        File.WriteAllBytes(Path.Combine(Data, "uploads", id, chunkId.ToString()), data);
        return Err(OK);
    }

    static object End(View v, Dictionary<string, string> f)
    {
        string id = UploadId(f);
        if (id == null) return Err(ERR_TOKEN);
        Upload u;
        lock (L) u = S.Uploads[id];
        string temp = Path.Combine(Data, "uploads", id + ".tmp");
        using (FileStream o = File.Create(temp))
            foreach (string c in f["chunkList"].Split('\t'))
            {
                string p = Path.Combine(Data, "uploads", id, c);
                if (!File.Exists(p)) return Err(ERR_CHECKSUM);
                using FileStream i = File.OpenRead(p);
                i.CopyTo(o);
            }
        if (new FileInfo(temp).Length != u.Size || Md5File(temp) != u.CheckSum) { File.Delete(temp); return Err(ERR_CHECKSUM); }
        lock (L)
        {
            object reply = Commit(v, u, temp);
            S.Uploads.Remove(id);
            Directory.Delete(Path.Combine(Data, "uploads", id), true);
            Save();
            return reply;
        }
    }

    static bool OverQuota(Node dir, Node old, long size)
    {
        string owner = S.Nodes[dir.Top].Owner;
        return Usage(owner).used - (old != null && old.Status == 1 ? old.Size : 0) + size > S.Accounts[owner].Quota;
    }

    // Stores checked contents (in the file temp) as the file's new content: a new file, or a new
    // revision of the one with the id given or of the same name in the folder.
    static object Commit(View v, Upload u, string temp)
    {
        Node dir = WritableDir(v, u.Dir, out object err);
        if (dir == null) { File.Delete(temp); return err; }
        Node n = Live(u.FileId, v) ?? Children(dir, v).FirstOrDefault(c => Eq(c.Name, u.Name));
        if (n != null && n.Type == 2 || OverQuota(dir, n, u.Size)) { File.Delete(temp); return Err(n != null && n.Type == 2 ? ERR_TYPE : QUOTA); }
        File.Move(temp, Blob(u.CheckSum), true);
        bool isNew = n == null || n.Status != 1;
        n ??= NewNode(dir, u.Name, 1);
        n.Size = u.Size;
        n.CheckSum = u.CheckSum;
        n.Status = 1;
        n.Revision++;
        Log(n, isNew ? 1 : 2, null, v);
        Save();
        return Meta(n, v);
    }

    static object Rename(View v, Node n, Dictionary<string, string> f)
    {
        if (n == null) return Err(ERR_NOT_EXIST);
        Node dir = WritableDir(v, Get(f, "dir"), out object err);
        if (dir == null) return err;
        if (n.Parent == null || dir.Top != n.Top) return Err(ERR_PERM);
        for (Node p = dir; p != null; p = p.Parent == null ? null : S.Nodes[p.Parent])
            if (p == n) return Err(ERR_PARAM);           // into itself
        if (Children(dir, v).Any(c => c != n && Eq(c.Name, f["name"]))) return Err(ERR_EXISTS);
        string oldDirId = n.Parent;
        n.Name = f["name"];
        n.Parent = dir.Id;
        Log(n, 4, oldDirId, v);
        Save();
        return Meta(n, v);
    }

    static object Delete(View v, Node n)
    {
        if (n == null) return Err(ERR_NOT_EXIST);
        if (n.Parent == null) return Err(ERR_PERM);
        n.Deleted = true;
        Log(n, 3, null, v);
        Save();
        return Meta(n, v);
    }
}
