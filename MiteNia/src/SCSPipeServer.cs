/*
 * Runs a named-pipe service that answers local clients with path classification, sync status,
 * links, a message table and updater requests. The constructor captures the calling thread's
 * synchronization context and starts a supervisor thread. That thread assigns one pipe name to
 * each worker slot, starts a ServerThread per slot, then keeps polling and restarts any worker
 * that ended. Each worker owns one pipe instance and loops: connect, send the handshake string,
 * read one client message, and write one reply, mostly through a handler object run while
 * impersonating the client. The message-table reply comes from a static string cached at startup
 * and rebuilt by RefreshMsgString.
 */
namespace MiteNia {
    using System;
    using System.Linq;
    using System.IO.Pipes;
    using System.Threading;
    using System.IO;

    // Pipe 서버 정보
    class PipeServerInfo {
        /// <summary>
        /// Used both as the pipe name a worker opens and as the key ServerThread dispatches on.
        /// </summary>
        public string    pipeName;    // pipe 이름
        /// <summary>
        /// Number of worker threads, and so pipe instances, created for this name.
        /// </summary>
        public int       numThreads;  // 각각 구동할 쓰레드 개수
        public PipeServerInfo(string name, int num) {
            pipeName    = name;
            numThreads  = num;
        }
    }

    public class SCSPipeServer {
        /// <summary>
        /// Values index the PipeServerInfo array in InitPipeServer, so TYPE_NUM must stay last and
        /// equal the number of services.
        /// </summary>
        public enum PipeServeType {           // PIPE 서비스 타입
            PATH_TYPE = 0,                    // SCS Path type
            SYNC_STATUS = 1,                  // Sync 상태 확인
            PUBLIC_LINK = 2,                  // 공유 Link 가져오기
            SERVER_PATH = 3,                  // 서버주소
            MSG_TABLE   = 4,                  // 메세지 Table
            UPDATER     = 5,                  // Updater
            TYPE_NUM    = 6,
        };

        /// <summary>
        /// Written to every client right after it connects, before the server reads anything, so a
        /// client must read this string first and only then send its request.
        /// </summary>
        public const string  ConnectCheckString = "EFSNamedPipeServer";   // Named Pipe 접속시 확인 문자열 송/수신
        
        /// <summary>
        /// These strings are the pipe names clients connect to and the values ServerThread compares
        /// against to pick a service loop.
        /// </summary>
        public const string  GetPathType   = "GetPathType";               // path type
        public const string  GetSyncStatus = "GetSyncStatus";              // sync status
        public const string  GetPublicLink = "GetPublicLink";              // public link
        public const string  GetServerPath = "GetServerPath";              // Server Path
        public const string  GetMsgTable   = "GetMsgTable";                // MsgTable
        public const string  Updater       = "Updater";                    // Updater
        
        /// <summary>
        /// Per-name worker counts add up to 4+4+1+1+1+1 = 12 threads in total.
        /// </summary>
        private const int DEF_PATH_TYPE_THREAD_NUM = 4;  // PATH_TYPE 쓰레드 개수
        private const int DEF_SYNC_STATUS_THREAD_NUM = 4; // SYNC_STATUS 쓰레드 개수
        private const int DEF_PUBLIC_LINK_THREAD_NUM = 1; // PUBLIC_LINK 쓰레드 개수
        private const int DEF_SERVER_PATH_THREAD_NUM = 1; // SERVER_PATH 쓰레드 개수
        private const int DEF_MSG_TABLE_THREAD_NUM = 1;   // MSG_TABLE 쓰레드 개수
        private const int DEF_UPDATER_THREAD_NUM = 1;     // UPDATER 쓰레드 개수
        /// <summary>
        /// Passed as maxNumberOfServerInstances, so at most 8 instances can share one pipe name; a
        /// per-name count above 8 would make the extra NamedPipeServerStream constructors throw.
        /// </summary>
        private const int DEF_MAX_THREAD_NUM = 8;         // MAX_THREAD 개수
        /// <summary>
        /// Used both as the supervisor's sleep and as each Join timeout, so with all 12 workers
        /// alive one pass takes about 500 + 12 × 500 = 6500 ms before a dead worker is noticed.
        /// </summary>
        private const int DEF_PIPE_WAIT_TIMEOUT = 500;    // milliseconds
        /// <summary>
        /// Shared by all MSG_TABLE workers; written by InitPipeServer and RefreshMsgString from
        /// other threads.
        /// </summary>
        private static string msgString;
        /// <summary>
        /// Null when the constructing thread has no synchronization context installed.
        /// </summary>
        public static SynchronizationContext sUIContext;  // 트레이 아이콘 쓰레드 (Mono: 아이콘은 이 쓰레드에서만 숨길 수 있음)

        public SCSPipeServer() {
            // Must be captured here, on the constructing thread, because InitPipeServer runs on a
            // new thread whose Current is not this one.
            sUIContext = SynchronizationContext.Current;
            Thread pipeServer = new Thread(new ThreadStart(InitPipeServer));
            pipeServer.Start();
        }

        // SCS용 Named Pipe Server 초기화
        private static void InitPipeServer() {
            // Pipe Server명 할당
            int numPipeThreads = 0;
            string[] pipeNames;
            Thread[] threadPipeServers;
            PipeServerInfo[] pipeserver;
            // Any setup exception is logged and the supervisor returns; workers already started
            // keep serving but are no longer restarted.
            try {
                // MsgTable -> string 작성
                msgString = GetMsgTableToString();

                // PIPE SERVER 할당
                pipeserver = new PipeServerInfo[(int)PipeServeType.TYPE_NUM];
                pipeserver[(int)PipeServeType.PATH_TYPE]   = new PipeServerInfo(GetPathType, DEF_PATH_TYPE_THREAD_NUM);
                pipeserver[(int)PipeServeType.SYNC_STATUS] = new PipeServerInfo(GetSyncStatus, DEF_SYNC_STATUS_THREAD_NUM);
                pipeserver[(int)PipeServeType.PUBLIC_LINK] = new PipeServerInfo(GetPublicLink, DEF_PUBLIC_LINK_THREAD_NUM);
                pipeserver[(int)PipeServeType.SERVER_PATH] = new PipeServerInfo(GetServerPath, DEF_SERVER_PATH_THREAD_NUM);
                pipeserver[(int)PipeServeType.MSG_TABLE]   = new PipeServerInfo(GetMsgTable, DEF_MSG_TABLE_THREAD_NUM);
                pipeserver[(int)PipeServeType.UPDATER]     = new PipeServerInfo(Updater, DEF_UPDATER_THREAD_NUM);
                
                // Sums the per-service counts to size the slot arrays, giving 12 with the current
                // constants.
                for (int i = 0; i < pipeserver.Length; i++) {
                    numPipeThreads += pipeserver[i].numThreads;
                }
                pipeNames = new string[numPipeThreads];
                
                // Fills slots in service order: 0–3 GetPathType, 4–7 GetSyncStatus, 8
                // GetPublicLink, 9 GetServerPath, 10 GetMsgTable, 11 Updater. Slot i always serves
                // pipeNames[i], so restarts keep the same mix.
                int cnt = 0;
                for (int i = 0; i < pipeserver.Length; i++) {
                    for (int j = 0; j < pipeserver[i].numThreads; j++) {
                        pipeNames[cnt++] = pipeserver[i].pipeName;
                    }
                }

                threadPipeServers = new Thread[numPipeThreads];
                for (int i = 0; i < numPipeThreads; i++) {
                    threadPipeServers[i] = new Thread(ServerThread);
                    // Start(object) hands the pipe name to ServerThread as its data argument.
                    threadPipeServers[i].Start(pipeNames[i]);
                }

            } catch (Exception e) {
                Logger.Error(string.Format("INIT NAMED PIPE SERVER ERROR: {0}", e.Message));
                return;
            }

            Logger.Debug("INIT NAMED PIPE SERVER OK");
            // The supervisor never leaves this loop, so the thread runs for the life of the
            // process.
            while (true) {
                Thread.Sleep(DEF_PIPE_WAIT_TIMEOUT);
                for (int i = 0; i < numPipeThreads; i++) {
                    if (threadPipeServers[i] != null) {
                        // Join returns true only once the worker has finished; the slot is then
                        // nulled, and a replacement is started on the following pass, not this
                        // one.
                        if (threadPipeServers[i].Join(DEF_PIPE_WAIT_TIMEOUT)) {
                            Logger.Debug(string.Format("Named Pipe Server Thread[{0}] End, pipeName:{1}", threadPipeServers[i].ManagedThreadId, pipeNames[i]));
                            threadPipeServers[i] = null;
                        }
                    } else {
                        try {
                            threadPipeServers[i] = new Thread(ServerThread);
                            threadPipeServers[i].Start(pipeNames[i]);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server Start ERROR: {0}, pipeName:{1}", e.Message, pipeNames[i]));
                        }
                    }
                }
            }
        }

        // Pipe 서버 쓰레드
        private static void ServerThread(object data) {
            // Each worker creates its own instance of the named pipe, so several clients of the
            // same name can be served at once, one per instance.
            string pipeName = (string)data;
            NamedPipeServerStream pipeServer = null;
            try {
                // If creation fails the thread just ends, and the supervisor later starts a new
                // one for the same slot.
                pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, DEF_MAX_THREAD_NUM);
            } catch (Exception e) {
                Logger.Error(string.Format("Named Pipe Server INIT ERROR : {0}", e.Message));
                return;
            }

            if (pipeServer != null) {
                // Path type 서비스
                if (pipeName == GetPathType) {
                    while (true) {
                        try {
                            // Blocks until a client connects to this particular instance.
                            pipeServer.WaitForConnection();
                            // 메시지 확인
                            StreamString ss = new StreamString(pipeServer);
                            ss.WriteString(ConnectCheckString);
                            // For the path-based services this message is the client's local path.
                            string clientMsg = ss.ReadString();
                            // 경로 검사
                            TestPath testPath = new TestPath(ss, clientMsg);
                            // RunAsClient executes the handler while impersonating the connected
                            // client, so file checks inside it use the client's identity; the
                            // handler writes its single reply through the same StreamString.
                            pipeServer.RunAsClient(testPath.Start);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server ERROR: {0}, pipeName:{1}", e.Message, pipeName));
                        } finally {
                            try { pipeServer.WaitForPipeDrain(); } catch (Exception) { }  // Unix(Mono): PlatformNotSupportedException
                            try { pipeServer.Disconnect(); } catch (Exception) { }        // also a pipe its client broke, so it can wait again
                        }
                    }
                    // Sync status
                } else if (pipeName == GetSyncStatus) {
                    // Same connect, handshake, handler, drain and disconnect cycle as the
                    // path-type loop, with SyncStatus building the reply.
                    while (true) {
                        try {
                            pipeServer.WaitForConnection();
                            // 메시지 확인
                            StreamString ss = new StreamString(pipeServer);
                            ss.WriteString(ConnectCheckString);
                            string clientMsg = ss.ReadString();
                            // Sync 상태 확인
                            SyncStatus syncStatus = new SyncStatus(ss, clientMsg);
                            pipeServer.RunAsClient(syncStatus.Start);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server ERROR: {0}, pipeName:{1}", e.Message, pipeName));
                        } finally {
                            try { pipeServer.WaitForPipeDrain(); } catch (Exception) { }  // Unix(Mono): PlatformNotSupportedException
                            try { pipeServer.Disconnect(); } catch (Exception) { }        // also a pipe its client broke, so it can wait again
                        }
                    }
                    // 공유파일 링크 URL 생성
                } else if (pipeName == GetPublicLink) {
                    // Same cycle, with PublicLink writing the link returned by the web API.
                    while (true) {
                        try {
                            pipeServer.WaitForConnection();
                            // 메시지 확인
                            StreamString ss = new StreamString(pipeServer);
                            ss.WriteString(ConnectCheckString);
                            string clientMsg = ss.ReadString();
                            // 공유링크 URL 작성
                            PublicLink publicLink = new PublicLink(ss, clientMsg);
                            pipeServer.RunAsClient(publicLink.Start);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server ERROR: {0}, pipeName:{1}", e.Message, pipeName));
                        } finally {
                            try { pipeServer.WaitForPipeDrain(); } catch (Exception) { }  // Unix(Mono): PlatformNotSupportedException
                            try { pipeServer.Disconnect(); } catch (Exception) { }        // also a pipe its client broke, so it can wait again
                        }
                    }
                    // 서버링크 URL
                } else if (pipeName == GetServerPath) {
                    // Same cycle, with ServerPath writing a web URL for the client's path.
                    while (true) {
                        try {
                            pipeServer.WaitForConnection();
                            // 메시지 확인
                            StreamString ss = new StreamString(pipeServer);
                            ss.WriteString(ConnectCheckString);
                            string clientMsg = ss.ReadString();
                            // 서버위치 링크 URL 작성
                            ServerPath serverPath = new ServerPath(ss, clientMsg);
                            pipeServer.RunAsClient(serverPath.Start);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server ERROR: {0}, pipeName:{1}", e.Message, pipeName));
                        } finally {
                            try { pipeServer.WaitForPipeDrain(); } catch (Exception) { }  // Unix(Mono): PlatformNotSupportedException
                            try { pipeServer.Disconnect(); } catch (Exception) { }        // also a pipe its client broke, so it can wait again
                        }
                    }
                    // Msg Table
                } else if (pipeName == GetMsgTable) {
                    while (true) {
                        try {
                            pipeServer.WaitForConnection();
                            // 메시지 확인
                            StreamString ss = new StreamString(pipeServer);
                            ss.WriteString(ConnectCheckString);
                            // The request text is read but not used, which keeps the exchange in
                            // step: a client must still send one message before it receives the
                            // table.
                            string clientMsg = ss.ReadString();
                            // Msg Table 출력
                            ss.WriteString(msgString);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server ERROR: {0}, pipeName:{1}", e.Message, pipeName));
                        } finally {
                            try { pipeServer.WaitForPipeDrain(); } catch (Exception) { }  // Unix(Mono): PlatformNotSupportedException
                            try { pipeServer.Disconnect(); } catch (Exception) { }        // also a pipe its client broke, so it can wait again
                        }
                    }
                    // Updater
                } else if (pipeName == Updater) {
                    // Same cycle, with PipeUpdater handling the client's message.
                    while (true) {
                        try {
                            pipeServer.WaitForConnection();
                            // 메시지 확인
                            StreamString ss = new StreamString(pipeServer);
                            ss.WriteString(ConnectCheckString);
                            string clientMsg = ss.ReadString();
                            // Updater 실행
                            PipeUpdater pipeUpdater = new PipeUpdater(ss, clientMsg);
                            pipeServer.RunAsClient(pipeUpdater.Start);
                        } catch (Exception e) {
                            Logger.Error(string.Format("Named Pipe Server ERROR: {0}, pipeName:{1}", e.Message, pipeName));
                        } finally {
                            try { pipeServer.WaitForPipeDrain(); } catch (Exception) { }  // Unix(Mono): PlatformNotSupportedException
                            try { pipeServer.Disconnect(); } catch (Exception) { }        // also a pipe its client broke, so it can wait again
                        }
                    }
                }

                // Only reached if pipeName matches none of the six service names, because every
                // service loop is endless.
                pipeServer.Close();
            }
        }

        /// <summary>
        /// Joins six message entries with tab separators and no trailing tab, so clients split on
        /// '\t' and get six fields in this fixed order.
        /// </summary>
        private static string GetMsgTableToString() {
            char   split = '\t';
            return MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_MENUTEXT"].ToString() + split
                       + MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_ONWEB"].ToString()   + split
                       + MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_ONWEB_TEXT"].ToString() + split
                       + MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_LINK"].ToString() + split
                       + MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_LINK_TEXT"].ToString() + split
                       + MsgTable.MsgHash["MSG_SCSC_SHELLEXT_CMENU_LINK_MSG"].ToString();
        }

        /// <summary>
        /// Later MSG_TABLE replies use the rebuilt string; a reply already being written keeps the
        /// old reference.
        /// </summary>
        public static void RefreshMsgString() {
            msgString = GetMsgTableToString();
        }
    }

    // GetServerPath Pipe Service
    public class ServerPath {
        /// <summary>
        /// StreamString of the current connection; Start writes exactly one reply to it.
        /// </summary>
        private StreamString outputStream;
        private string localPath;
        public ServerPath(StreamString str, string path) {
            this.localPath  = path;
            this.outputStream = str;
        }
        /// <summary>
        /// Converts the local path to a server path; for an existing file the parent directory is
        /// used instead. A directory path fails File.Exists and is kept as is.
        /// </summary>
        public void Start() {
            string fileDir = SCSUtilIO.ConvertToServerPath(localPath);
            if (File.Exists(localPath)) {
                fileDir = SCSUtilIO.GetDirOfPath(fileDir);
            }
            // The server root "/" becomes an empty parameter. EscapeDataString also escapes '/',
            // so "/docs/a b" is sent as "%2Fdocs%2Fa%20b" after SCSC_SERVURL + "/scs/?p=".
            outputStream.WriteString(Properties.Settings.Default.SCSC_SERVURL + @"/scs/?p=" + Uri.EscapeDataString(fileDir == @"/" ? "" : fileDir));
        }
    }

    // Path Test Pipe Service
    public class TestPath {
        /// <summary>
        /// Replies carry the member name from ToString, such as "SYNC", not the number.
        /// </summary>
        public enum SyncPathType {
            NONE   = 0,
            ROOT   = 1,
            SYNC   = 2,
            SHARED = 3,
            PUBLIC = 4
        };

        private StreamString outputStream;
        private string localPath;
        public TestPath(StreamString str, string path) {
            this.localPath  = path;
            this.outputStream = str;
        }
        /// <summary>
        /// Classifies the client's local path against the sync and shared roots and writes the
        /// result name as the only reply.
        /// </summary>
        public void Start() {
            // 1. null check
            string syncRoot   = SCSApplicationContext.fPathSync;
            string sharedRoot = SCSApplicationContext.fPathShared;
            // The public root is the Public folder under the sync root, with a trailing separator
            // appended.
            string publicRoot = Path.Combine(SCSApplicationContext.fPathSync, "Public") + Path.DirectorySeparatorChar;
            // Any empty input or root answers NONE at once, without classification.
            if (string.IsNullOrEmpty(localPath) ||
                    string.IsNullOrEmpty(syncRoot) || string.IsNullOrEmpty(sharedRoot) || string.IsNullOrEmpty(publicRoot)) {
                outputStream.WriteString(SyncPathType.NONE.ToString());
                return;
            }

            // 2. 동기화 경로 하위 파일인지 찾기
            string retType   = SyncPathType.NONE.ToString();
            string pathToFind = SCSUtilIO.ConvertToServerPath(localPath);
            SCSPathType theType = SCSUtilIO.GetLocalPathType(localPath);
            // Check order matters: no-sync paths are excluded first, and files under the Public
            // folder report PUBLIC before the broader sync-root test could report SYNC; non-file
            // paths under Public fall through to the later checks.
            if (SCSNoSync.IsNoSync(pathToFind, theType)) {
                retType = SyncPathType.NONE.ToString();
            } else if (SCSUtilIO.IsParentLocalPath(localPath, publicRoot) && theType == SCSPathType.FILE) {
                retType = SyncPathType.PUBLIC.ToString();
            } else if (localPath == syncRoot || localPath == sharedRoot) {
                retType = SyncPathType.ROOT.ToString();
            } else if (SCSUtilIO.IsParentLocalPath(localPath, syncRoot)) {
                retType = SyncPathType.SYNC.ToString();
            } else if (SCSUtilIO.IsParentLocalPath(localPath, sharedRoot)) {
                retType = SyncPathType.SHARED.ToString();
            } else {
                retType = SyncPathType.NONE.ToString();
            }

            // 3. path type 값 반환
            outputStream.WriteString(retType);
        }
    }

    // GetPublicLink Pipe Service
    public class PublicLink {
        private StreamString outputStream;
        private string localPath;
        public PublicLink(StreamString str, string path) {
            this.localPath = path;
            this.outputStream = str;
        }
        /// <summary>
        /// Passes the client's local path to the web API and writes whatever string it returns as
        /// the reply.
        /// </summary>
        public void Start() {
            string publicLink = SCSWebAPI.GetPublicLink(localPath);
            outputStream.WriteString(publicLink);
        }
    }
}
