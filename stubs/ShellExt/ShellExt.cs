// Stands in for Explorer's shell extension (not in this repository): asks one pipe of the running client
// (GetPathType, GetSyncStatus, GetPublicLink, GetServerPath, GetMsgTable, or Updater) with a path or request
// through MiteNia.SCSPipeClient, as the extension does, and prints the answer.
// Usage: mono ShellExt.exe <pipeName> [<path | request>]   (same TMPDIR as the client)
class ShellExt {
    static void Main(string[] args) {
        System.Console.WriteLine(new MiteNia.SCSPipeClient(args.Length > 1 ? args[1] : "", args[0]).output);
    }
}
