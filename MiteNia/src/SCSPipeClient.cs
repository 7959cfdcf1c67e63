/*
 * Sends one message to a named pipe server on this machine and keeps the reply in output. The
 * constructor does the whole exchange, and any failure is thrown to the caller.
 */
namespace MiteNia {
    using System.IO;
    using System.IO.Pipes;

    // SCS Named Pipe Client: 접속 확인 문자열 수신 -> 메시지 송신 -> 응답 수신
    public class SCSPipeClient {
        private const int DEF_PIPE_CONNECT_TIMEOUT = 3000;  // milliseconds
        public string output;

        public SCSPipeClient(string message, string pipeName) {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut)) {
                // Connect throws TimeoutException when no server accepts within 3000 ms.
                pipeClient.Connect(DEF_PIPE_CONNECT_TIMEOUT);
                StreamString ss = new StreamString(pipeClient);
                // A different greeting means another server, so it throws before the message is
                // written.
                if (ss.ReadString() != SCSPipeServer.ConnectCheckString) {
                    throw new IOException(string.Format("Named Pipe Server check failed, pipeName:{0}", pipeName));
                }
                ss.WriteString(message);
                output = ss.ReadString();
            }
        }
    }
}
