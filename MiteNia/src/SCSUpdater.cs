/*
 * RunUpdater keeps the info and starts Updater_DoWork on a background worker, which runs the whole
 * job in one pass. Each stage goes through Report, which also records it in info.status, so the
 * error log and endAction can tell where a failure happened. The check request and version compare
 * come first; ASK may launch the updater program, while FULL closes the client, then downloads,
 * unpacks and installs. The temporary package and folder are deleted in finally, whatever the
 * outcome. Callbacks run on the worker thread, not on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;

namespace MiteNia
{
    /// <summary>
    /// Asks the update server for the newest version: CHECK (About box) only tells the result, ASK
    /// (start) asks the user and starts the updater program, FULL (the updater program) closes the
    /// client, downloads and unpacks the package and installs its files into the install folder.
    /// The work runs on a background worker; each stage is told through the info's updateAction
    /// and the end, with the stage it stopped at, through its endAction.
    /// </summary>
    public class SCSUpdater
    {
        private const string DEF_UPDATER_EXE = "ObbeTorUpdater.exe";
        /// <summary>
        /// Placeholders: server URL, product name, version; DoWork escapes the last two.
        /// </summary>
        private const string DEF_CHECK_URL = "{0}/update/check?product={1}&version={2}";
        /// <summary>
        /// Suffix for installed files moved aside before the new copy is written.
        /// </summary>
        private const string DEF_OLD_EXT = ".old";
        /// <summary>
        /// Together with DEF_CLOSE_WAIT_TIMES this gives the client about 10 × 1000 ms to exit.
        /// </summary>
        private const int DEF_CLOSE_WAIT_PERIOD = 1000;
        private const int DEF_CLOSE_WAIT_TIMES = 10;

        /// <summary>
        /// The check reply: the newest version (APIResponse.version) and the URL of its package.
        /// </summary>
        [DataContract]
        public class UpdateCheckResponse : APIResponse
        {
            [DataMember]
            public String url { get; set; }
        }

        /// <summary>
        /// Shared with the callbacks; Report writes its status field.
        /// </summary>
        private SCSUpdaterInfo info;
        private BackgroundWorker workerUpdater;

        /// <summary>
        /// Returns at once; no completion handler is attached, so endAction at the end of
        /// Updater_DoWork is the only sign the work has finished.
        /// </summary>
        public void RunUpdater(SCSUpdaterInfo info)
        {
            this.info = info;
            workerUpdater = new BackgroundWorker();
            workerUpdater.DoWork += new DoWorkEventHandler(Updater_DoWork);
            workerUpdater.RunWorkerAsync();
        }

        /// <summary>
        /// The updater program lies beside the client.
        /// </summary>
        public void StartUpdater()
        {
            try
            {
                // A failed start is only logged; the ASK path gets no other sign of it.
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEF_UPDATER_EXE));
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("START UPDATER ERROR - {0}", e.Message));
            }
        }

        private void Updater_DoWork(object sender, DoWorkEventArgs e)
        {
            SCSUpdaterRetCode ret = SCSUpdaterRetCode.ERROR;
            // Both stay null until that step is reached; finally passes them on as they are.
            string packagePath = null;
            string extractPath = null;

            try
            {
                Report(SCSUpdaterStatus.INIT, (double)SCSUpdaterPercent.INIT);

                Report(SCSUpdaterStatus.CHECK, (double)SCSUpdaterPercent.CHECK_INIT);
                SCSWebResponse webRes = SCSUtilities.SendWebRequest(String.Format(DEF_CHECK_URL, info.serverUrl,
                                                                                  Uri.EscapeDataString(info.productName),
                                                                                  Uri.EscapeDataString(info.productVersion)), false);
                // Turning a transport failure into an exception sends it to the catch, which
                // reports ERROR at stage CHECK.
                if (webRes.retCode != SCSWebResponse.RetCode.OK)
                    throw new WebException(webRes.retMsg);
                UpdateCheckResponse checkRes = SCSUtilities.DeserializeData<UpdateCheckResponse>(webRes.resData, false);
                if (checkRes.retCode != (int)SCSWebAPI.RetCode.OK)
                    throw new InvalidDataException(String.Format("check retCode:{0}", checkRes.retCode));
                // Version compares numerically per part: server 1.2.10 against local 1.2.9 gives
                // NEW, where a string compare would not. A malformed version string throws and
                // ends in ERROR.
                ret = (new Version(checkRes.version) > new Version(info.productVersion)) ? SCSUpdaterRetCode.NEW : SCSUpdaterRetCode.NONE;
                Report(SCSUpdaterStatus.CHECK, (double)SCSUpdaterPercent.CHECK_DONE);
                Logger.Info(String.Format("UPDATER CHECK - version:{0}, server:{1}, ret:{2}", info.productVersion, checkRes.version, ret));

                // CHECK mode, and any NONE result, skip both branches and only return ret.
                if (ret == SCSUpdaterRetCode.NEW && info.type == SCSUpdaterType.ASK)
                {
                    // The prompt is shown from the worker thread; the updater program is only
                    // started, not waited for, so ret stays NEW.
                    if (MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_UPDATER_NEW"].ToString(), MsgTable.MsgHash["MSG_SCSC_UPDATER_TITLE"].ToString(),
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        StartUpdater();
                    }
                }
                else if (ret == SCSUpdaterRetCode.NEW && info.type == SCSUpdaterType.FULL)
                {
                    // If the client doesn't exit in time this throws, and nothing is downloaded.
                    CloseClient();

                    packagePath = SCSUtilIO.CreateRandomPath(Path.GetTempPath(), "zip");
                    DownloadPackage(checkRes.url, packagePath);

                    Report(SCSUpdaterStatus.DECOMPRESS, (double)SCSUpdaterPercent.DECOMPRESS_INIT);
                    // Unpacks next to the package: a path ending in abc.zip gives the folder abc.
                    extractPath = Path.ChangeExtension(packagePath, null);
                    ZipFile.ExtractToDirectory(packagePath, extractPath);
                    Report(SCSUpdaterStatus.DECOMPRESS, (double)SCSUpdaterPercent.DECOMPRESS_DONE);

                    Install(extractPath, AppDomain.CurrentDomain.BaseDirectory);
                    // DONE is set only after every file has been installed.
                    ret = SCSUpdaterRetCode.DONE;
                }
            }
            catch (Exception exp)
            {
                // info.status names the last stage reported, such as DOWNLOAD.
                Logger.Error(String.Format("UPDATER ERROR - {0}, status:{1}", exp.Message, info.status));
                ret = SCSUpdaterRetCode.ERROR;
            }
            finally
            {
                SCSUtilIO.DeleteFile(packagePath);
                SCSUtilIO.DeleteDir(extractPath);
            }

            // Called after cleanup and also after errors, with the stage reached and the result.
            if (info.endAction != null)
                info.endAction(info.status, ret);
        }

        private void Report(SCSUpdaterStatus status, double percent)
        {
            // The stage is stored before the callback, so the catch can log it even if the
            // callback throws.
            info.status = status;
            if (info.updateAction != null)
                info.updateAction(status, percent);
        }

        /// <summary>
        /// The client exits on "close" without a reply; it is gone once its pipe no longer answers.
        /// </summary>
        private void CloseClient()
        {
            Report(SCSUpdaterStatus.CLOSE, (double)SCSUpdaterPercent.CLOSE_INIT);
            try
            {
                // Creating the client sends the close action; an exception here is expected when
                // nothing answers and is only logged at debug level.
                new SCSPipeClient(PipeUpdater.DEF_ACT_CLOSE, SCSPipeServer.Updater);
            }
            catch (Exception e)
            {
                Logger.Debug(String.Format("PIPE TO CLOSE - {0}", e.Message));
            }

            // i counts the waits: if the client still answers once ten waits have passed, the
            // check at i = 10 throws, ending in ERROR at stage CLOSE.
            for (int i = 0; IsClientRunning(); i++)
            {
                if (i >= DEF_CLOSE_WAIT_TIMES)
                    throw new TimeoutException("client still running");
                Thread.Sleep(DEF_CLOSE_WAIT_PERIOD);
            }
            Report(SCSUpdaterStatus.CLOSE, (double)SCSUpdaterPercent.CLOSE_DONE);
        }

        private bool IsClientRunning()
        {
            try
            {
                // Any exception while connecting counts as not running.
                new SCSPipeClient(PipeUpdater.DEF_ACT_GETINFO, SCSPipeServer.Updater);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void DownloadPackage(string url, string packagePath)
        {
            double from = (double)SCSUpdaterPercent.DOWN_INIT, to = (double)SCSUpdaterPercent.DOWN_DONE;
            Report(SCSUpdaterStatus.DOWNLOAD, from);

            WebRequest request = SCSUtilities.SetRequest(url, "GET", false, false);
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream fs = new FileStream(packagePath, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[65536];
                // ContentLength is -1 when the server sends none; then only the start and end
                // percentages are reported.
                long total = response.ContentLength, count = 0;
                int length;
                while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, length);
                    count += length;
                    if (total > 0)
                        Report(SCSUpdaterStatus.DOWNLOAD, from + (to - from) * count / total);
                }
            }
            Report(SCSUpdaterStatus.DOWNLOAD, to);
        }

        /// <summary>
        /// Copies every unpacked file to its place in the install folder. A file in use (the
        /// updater and the MiteNia it runs on) can't be overwritten but can be renamed, so an
        /// installed file is first moved aside to .old.
        /// </summary>
        private void Install(string extractPath, string installPath)
        {
            double from = (double)SCSUpdaterPercent.INSTALL_INIT, to = (double)SCSUpdaterPercent.INSTALL_DONE;
            Report(SCSUpdaterStatus.INSTALL, from);

            // Takes files in all subfolders; empty folders are not recreated.
            string[] files = Directory.GetFiles(extractPath, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                // Cuts off the unpack folder and its separator: a file at abc\bin\x.dll under the
                // folder abc goes to bin\x.dll in the install folder.
                string target = Path.Combine(installPath, files[i].Substring(extractPath.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (File.Exists(target))
                {
                    // File.Move throws if the destination exists, so an earlier .old is removed
                    // first.
                    SCSUtilIO.DeleteFile(target + DEF_OLD_EXT);
                    File.Move(target, target + DEF_OLD_EXT);
                }
                // Without the overwrite flag File.Copy needs the target free, which the move above
                // ensures.
                File.Copy(files[i], target);
                // Progress per file: after 3 of 4 files it is from + 0.75 × (to − from). An empty
                // package copies nothing and reports only the start.
                Report(SCSUpdaterStatus.INSTALL, from + (to - from) * (i + 1) / files.Length);
            }
            Logger.Info(String.Format("UPDATER INSTALL - {0} files, path:{1}", files.Length, installPath));
        }
    }
}
