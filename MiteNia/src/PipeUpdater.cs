/*
 * Answers one pipe request chosen by the action string passed to the constructor. "close" shuts
 * the program down on the UI context, and "getinfo" replies with the language, the update server
 * and the assembly version, separated by tabs. Every request, including an unknown action, ends
 * with one string written to the output stream, which is empty unless getinfo matched.
 */
using System;

namespace MiteNia
{
    public class PipeUpdater
    {
        public const int DEF_INFO_NUM = 3;
        public const string DEF_ACT_CLOSE = "close";
        public const string DEF_ACT_GETINFO = "getinfo";

        private StreamString outputStream;
        private string actionType;

        public PipeUpdater(StreamString str, string action)
        {
            this.outputStream = str;
            this.actionType = action;
        }

        public void Start()
        {
            string splitString = "\t";
            string resTxt = "";

            // When no UI context is set, a new default SynchronizationContext runs ExitProgram
            // directly on the calling pipe thread.
            if (actionType == DEF_ACT_CLOSE)
            {
                (SCSPipeServer.sUIContext ?? new System.Threading.SynchronizationContext()).Send(state => SCSApplicationContext.ExitProgram(), null);
            }
            else if (actionType == DEF_ACT_GETINFO)
            {
                // type info
                resTxt = string.Join(splitString, new string[] {
                    MiteNia.Properties.Settings.Default.SCSC_LANG,
                    MiteNia.Properties.Settings.Default.SCSC_UPDATE_SERVER,
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                });
            }

            outputStream.WriteString(resTxt);
        }
    }
}
