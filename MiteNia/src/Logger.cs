/*
 * Writes tab-separated log lines to a timestamped file in a folder under the user's application
 * data directory, filtering them by a level read from application settings. The static constructor
 * creates the folder and opens the first file, so the first use of any member sets logging up.
 * Every write goes through one lock. Inside it, a file older than a day is closed and replaced by
 * a new one, and old files are pruned to the configured count. Write swallows all exceptions, so a
 * logging failure never reaches the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MiteNia
{
    public class Logger
    {
        public enum LogLevelType { OFF, ERROR, WARN, INFO, DEBUG }

        /// <summary>
        /// Indexed by the LogLevelType value, so its order must match the enum.
        /// </summary>
        private static string[]     LogLevelString      = { "OFF", "ERROR", "WARN", "INFO", "DEBUG" };
        private static LogLevelType LogLevel;
        private static StreamWriter LogWriter;
        private static readonly object sLockWriter = new object();
        private static String       LogFile;
        private static string       LogFolderPath       = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SCSUtilIO.DEF_APP_NAME, SCSUtilIO.DEF_PATH_LOG);
        private static DateTime     LogCreateDate;

        public static void Debug(string message) { Write(message, LogLevelType.DEBUG); }
        public static void Info(string message)  { Write(message, LogLevelType.INFO); }
        public static void Warn(string message)  { Write(message, LogLevelType.WARN); }        
        public static void Error(string message) { Write(message, LogLevelType.ERROR); }


        static Logger()
        {
            SCSUtilIO.CreateDir(LogFolderPath);            
            InitLogFile();
        }


        private static void SetLogLevel()
        {            
            // Any value other than these four names, including empty text or different casing,
            // turns logging off.
            switch (Properties.Settings.Default.SCSC_LOG_LEVEL)
            {
                case "DEBUG": LogLevel = LogLevelType.DEBUG; break;
                case "INFO": LogLevel = LogLevelType.INFO; break;
                case "WARN": LogLevel = LogLevelType.WARN; break;
                case "ERROR": LogLevel = LogLevelType.ERROR; break;
                default: LogLevel = LogLevelType.OFF; break;
            }
        }


        public static void InitLogFile()
        {
            // File names use local time to the second. If a file with this name already exists,
            // the header is skipped and the writer appends to that file.
            LogFile = Path.Combine(LogFolderPath, DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".log");
            LogCreateDate = DateTime.Now;            
            SetLogLevel();

            if (!File.Exists(LogFile))
            {
                StreamWriter sw = new StreamWriter(LogFile, false, Encoding.UTF8);
                sw.WriteLine("{0}\tVersion:{1}\tLogLevel:{2}\tOS:{3}\tName:{4}", Assembly.GetExecutingAssembly().GetName().Name, 
                                                                                 Assembly.GetExecutingAssembly().GetName().Version.ToString(), 
                                                                                 LogLevelString[(int)LogLevel], 
                                                                                 Environment.OSVersion, 
                                                                                 Environment.MachineName);
                sw.Close();
            }
            // LogWriter stays open between writes; Write closes it only when rotating.
            LogWriter = File.AppendText(LogFile);
        }


        public static void Show()
        {
            Process.Start(LogFile);
        }


        public static void Truncate(int limit)
        {   
            int count = 0;
            // Files are sorted newest first by last write time, so the first limit files are kept
            // and every later one goes to DeleteFile. With a limit of 0 or less, every .log file
            // in the folder goes to DeleteFile.
            FileInfo[] fileInfos = new DirectoryInfo(LogFolderPath).GetFiles("*.log").OrderByDescending(f => f.LastWriteTime).ToArray();
            
            foreach (FileInfo fileInfo in fileInfos)
            {
                if (count++ < limit)                            
                    continue;
            
                SCSUtilIO.DeleteFile(fileInfo.FullName);
            }
        }        


        //######################################################################################################
        // Write Method
        //######################################################################################################
        public static void Write(string message, LogLevelType level)
        {
            // Enum order is OFF < ERROR < WARN < INFO < DEBUG, so a message passes when its level
            // is at most LogLevel. With LogLevel WARN, Info messages return here; with OFF, every
            // message does.
            if (LogLevel < level)
                return;

            try
            {
                // One lock object for every writer, since rotation swaps LogWriter inside the lock.
                lock (sLockWriter)
                {                       
                    // Rotation depends on how long ago InitLogFile ran, not on the calendar day.
                    if (DateTime.Now > LogCreateDate.AddDays(1))
                    {
                        LogWriter.Close();
                        InitLogFile();
                        Truncate(Properties.Settings.Default.SCSC_LOG_FILE_LIMIT_NUM);
                    }
                    // StackFrame(2) skips Write and the Debug/Info/Warn/Error wrapper, so it names
                    // the wrapper's caller. A direct call to Write names the method one level
                    // above its caller instead.
                    LogWriter.WriteLine("{0}\t{1}\t{2}\t{3}", DateTime.Now.ToString("[yyyy/MM/dd HH:mm:ss]"), LogLevelString[(int)level], new StackFrame(2).GetMethod().Name, message);
                    LogWriter.Flush();
                }
            }
            catch
            {
            }
        }
    }
}
