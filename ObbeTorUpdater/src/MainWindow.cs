/*
 * Runs one update pass and shows its progress. Language, update server and version default to the
 * system language, the application settings and this assembly's version. They are replaced by
 * tab-separated fields read over a pipe when enough fields arrive. The message table is loaded
 * before any text is shown, and then SCSUpdater is started with UpdateAction and EndAction as
 * callbacks. Both callbacks turn updater status or return codes into message-table strings and
 * push text, progress and button label to the controls through their Dispatcher. The single button
 * shuts the application down.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MiteNia;


namespace ObbeTorUpdater
{
	/// <summary>
	/// Interaction logic for SCSUpdateProcess.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private const string DEF_APP_NAME = "ObbeTor";

		public MainWindow()
		{
			try
			{
				// These three values are fallbacks that are kept when the pipe returns null, an
				// empty string or too few fields.
				String lang = MsgTable.GetSystemDefaultLang().ToString();
				String url = MiteNia.Properties.Settings.Default.SCSC_UPDATE_SERVER;
				String ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				String pipeinfo = GetSCSInfo();
				if (!String.IsNullOrEmpty(pipeinfo))
				{
					// The first three tab-separated fields are used as language, server URL and
					// version in that order, and any further fields are ignored.
					string[] scsinfo = pipeinfo.Split('\t');
					if (scsinfo.Length >= PipeUpdater.DEF_INFO_NUM)
					{
						lang = scsinfo[0];
						url = scsinfo[1];
						ver = scsinfo[2];
					}
				}

				Logger.Debug(String.Format("PIPE GETINFO - {0}", pipeinfo));

				// The table must be loaded before the MsgHash lookups below, which read strings in
				// the chosen language.
				MsgTable.Load(lang);
				InitializeComponent();

				Title = MsgTable.MsgHash["MSG_SCSC_UPDATER_TITLE"].ToString();
				buttonUpdater.Content = MsgTable.MsgHash["MSG_SCSC_UPDATER_BTN_CANCEL"].ToString();
				textBlockInfo.Text = MsgTable.MsgHash["MSG_SCSC_UPDATER_INIT"].ToString();

				SCSUpdater updater = new SCSUpdater();
				updater.RunUpdater(new SCSUpdaterInfo(SCSUpdaterType.FULL,
					                                  url,
					                                  DEF_APP_NAME,
					                                  ver,
					                                  UpdateAction,
					                                  EndAction
				                  ));
			}
			catch (Exception e)
			{
				// Any failure during setup, such as a failed table load or a missing message key,
				// is only logged, and the window is left in whatever state it had reached.
				Logger.Error(String.Format("UPDATER ERR - {0}", e.Message));
			}
		}

		private delegate void UpdateTextCallback(string message);
		private string GetSCSInfo()
		{
			try
			{
				// Any exception from the pipe request is swallowed and null is returned, so the
				// constructor falls back to its defaults.
				return new SCSPipeClient(PipeUpdater.DEF_ACT_GETINFO, SCSPipeServer.Updater).output;
			}
			catch (Exception e)
			{
				Logger.Debug(String.Format("PIPE TO GETINFO - {0}", e.Message));
			}
			return null;
		}

		//DELEGATE FUNCTIONS
		private void UpdateText(string message)
		{
			textBlockInfo.Text = message;
		}

		private delegate void UpdateButtonTextCallback(string message);
		private void UpdateButtonText(string message)
		{
			buttonUpdater.Content = message;
		}

		private delegate void UpdateProgressBarValueCallback(double percent);
		private void UpdateProgressBarValue(double percent)
		{
			// Clamps the value into the 0 to 100 range before it reaches the bar, so 120 becomes
			// 100 and -5 becomes 0.
			if (percent > 100) percent = 100;
			if (percent < 0) percent = 0;
			progressBarUpdate.Value = percent;
		}

        public void UpdateAction(SCSUpdaterStatus status, double percent)
        {
            // Pre-set to the INIT text so that a status matching none of the branches still shows
            // a message.
            string msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_INIT"].ToString();

            if (status == SCSUpdaterStatus.INIT)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_INIT"].ToString();
            }
            else if (status == SCSUpdaterStatus.CHECK)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_CHECK"].ToString();
            }
            else if (status == SCSUpdaterStatus.CLOSE)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_CLOSE"].ToString();
            }
            else if (status == SCSUpdaterStatus.DOWNLOAD)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_DOWNLOAD"].ToString();
            }
            else if (status == SCSUpdaterStatus.DECOMPRESS)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_DECOMPRESS"].ToString();
            }
            else if (status == SCSUpdaterStatus.INSTALL)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_INSTALL"].ToString();
            }

            // Invoke marshals each update onto the control's dispatcher thread and blocks the
            // caller until it has run, which lets the updater call this from another thread.
            textBlockInfo.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateText), new object[] { msg });
            progressBarUpdate.Dispatcher.Invoke(new UpdateProgressBarValueCallback(this.UpdateProgressBarValue), new object[] { percent });
        }

        public void EndAction(SCSUpdaterStatus status, SCSUpdaterRetCode retCode)
        {
            // The generic error text and the finish label are the defaults, so a return code other
            // than DONE, NONE or ERROR shows the error text with a finish button.
            string msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR"].ToString();
            string btnMsg = MsgTable.MsgHash["MSG_SCSC_UPDATER_BTN_FINISH"].ToString();

            if (retCode == SCSUpdaterRetCode.DONE)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_DONE"].ToString();
            }
            else if (retCode == SCSUpdaterRetCode.NONE)
            {
                msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_NONE"].ToString();
            }
            else if (retCode == SCSUpdaterRetCode.ERROR)
            {
                // On ERROR the button reads close, and the message names the stage reported by
                // status.
                btnMsg = MsgTable.MsgHash["MSG_SCSC_UPDATER_BTN_CLOSE"].ToString();

                if (status == SCSUpdaterStatus.INIT)
                {
                    msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR"].ToString();
                }
                else if (status == SCSUpdaterStatus.CHECK)
                {
                    msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR_CHECK"].ToString();
                }
                else if (status == SCSUpdaterStatus.CLOSE)
                {
                    msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR_CLOSE"].ToString();
                }
                else if (status == SCSUpdaterStatus.DOWNLOAD)
                {
                    msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR_DOWNLOAD"].ToString();
                }
                else if (status == SCSUpdaterStatus.DECOMPRESS)
                {
                    msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR_DECOMPRESS"].ToString();
                }
                else if (status == SCSUpdaterStatus.INSTALL)
                {
                    msg = MsgTable.MsgHash["MSG_SCSC_UPDATER_ERR_INSTALL"].ToString();
                }
            }

            textBlockInfo.Dispatcher.Invoke(new UpdateTextCallback(this.UpdateText), new object[] { msg });
            // The bar is set to the DONE percentage whatever the outcome, so even a failed run
            // shows a full bar.
            progressBarUpdate.Dispatcher.Invoke(new UpdateProgressBarValueCallback(this.UpdateProgressBarValue), new object[] { (double)SCSUpdaterPercent.DONE });
            buttonUpdater.Dispatcher.Invoke(new UpdateButtonTextCallback(this.UpdateButtonText), new object[] { btnMsg });
        }

		//FORM EVENTS

        private void buttonUpdater_Click(object sender, RoutedEventArgs e)
		{
			// The same handler serves the cancel, finish and close labels, and each one ends the
			// application.
			Application.Current.Shutdown();
		}
	}
}
