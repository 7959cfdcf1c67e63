/*
 * Fetches the user's storage usage on a BackgroundWorker and turns it into display strings and
 * percentages. The menu reads these during popup. UpdateUsageInfo starts the worker only when it
 * is idle. The worker first sets a "getting" message, then writes either a failure message or the
 * formatted quota figures. When it finishes, it asks the settings form to refresh its usage
 * display.
 */
using System;
using System.ComponentModel;

namespace MiteNia
{
    public class SCSUsageInfo
    {
        /// <summary>
        /// Bounds used by the percent setters; for example, a value of -0.5 is stored as 0.
        /// </summary>
        private const double DEF_PERCENT_MAX = 100.0;
        private const double DEF_PERCENT_MIN = 0.0;

        private BackgroundWorker workerUpdateUsage;

        private double _usagePercent;
        public double usagePercent 
        {
            get
            {
                return _usagePercent;
            }
            set
            {
                _usagePercent = Clamp(value, DEF_PERCENT_MAX, DEF_PERCENT_MIN);
            }
        }

        private double _recbinPercent;
        public double recbinPercent 
        {
            get
            {
                return _recbinPercent;
            }
            set
            {
                _recbinPercent = Clamp(value, DEF_PERCENT_MAX, DEF_PERCENT_MIN);
            }
        }        
        public String usageString { get; set; }
        public String usageUsedString { get; set; }
        public String usageSyncString { get; set; }       
        public String usageRecBinString { get; set; }
        public String usageTotalString { get; set; }

        /// <summary>
        /// Wires the worker handlers once and gives usageString a "getting" message, so the menu
        /// has text before the first update finishes.
        /// </summary>
        public SCSUsageInfo()
        {
            workerUpdateUsage = new BackgroundWorker();
            workerUpdateUsage.DoWork += new DoWorkEventHandler(updateUsage_DoWork);
            workerUpdateUsage.RunWorkerCompleted += new RunWorkerCompletedEventHandler(updateUsage_RunWorkerCompleted);
            usageString = MsgTable.MsgHash["MSG_SCSC_USAGE_GETTING"].ToString();
            usagePercent = DEF_PERCENT_MIN;
        }

        /// <summary>
        /// The argument order is max, then min. For example, Clamp(150, 100, 0) returns 100.
        /// </summary>
        private double Clamp(double value, double max, double min)
        {
            double ret = value;
            if (value > max)
                ret = max;
            else if (value < min)
                ret = min;

            return ret;
        }

        /// <summary>
        /// Used for progress and failure states. It empties the sync, recycle-bin and total
        /// strings, which makes the menu disable its usage submenu. The percentages are left
        /// unchanged.
        /// </summary>
        private void SetUsageString(String text)
        {
            usageString = text;
            usageUsedString = text;
            usageSyncString = "";
            usageRecBinString = "";
            usageTotalString = "";
        }

        private void SetUsageData(String usageString, String usageUsedString, String usageSyncString, String usageRecBinString, String usageTotalString, double percent, double recbinPercent)
        {
            this.usageString = usageString;
            this.usageUsedString = usageUsedString;
            this.usageSyncString = usageSyncString;
            this.usageRecBinString = usageRecBinString;
            this.usageTotalString = usageTotalString;
            this.usagePercent = percent;
            this.recbinPercent = recbinPercent;
        }

        /// <summary>
        /// A call made while an update is running is dropped, not queued.
        /// </summary>
        public void UpdateUsageInfo()
        {
            if (!workerUpdateUsage.IsBusy)
            {
                workerUpdateUsage.RunWorkerAsync();
            }
        }

        private void updateUsage_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Resets the strings first, so a popup during the fetch shows the "getting"
                // message.
                SetUsageString(MsgTable.MsgHash["MSG_SCSC_USAGE_GETTING"].ToString());

                if (!SCSFormSettings.isLogined)
                {
                    Logger.Debug("UPDATE USAGE PASS - NOT LOGGED IN");
                    SetUsageString(MsgTable.MsgHash["MSG_SCSC_USAGE_GET_FAILED"].ToString());

                    return;
                }
                
                UsageStatTpl usageStat = new UsageStatTpl();
                SCSUserAPI.UserAPIRetCode retCode = SCSUserAPI.GetUsageStatus(ref usageStat);

                if (retCode != SCSUserAPI.UserAPIRetCode.OK)
                {
                    // Throwing sends both a bad return code and a negative quota to the catch
                    // block, which sets the failure message.
                    throw new Exception(String.Format("retCode:{0}", retCode));
                }

                if (usageStat.quota < 0)
                {
                    throw new Exception(String.Format("INVALID QUOTA: {0}", usageStat.quota));
                }

                String syncUsage = ExtensionMethods.ToFileSize(usageStat.fileUsage, SCSFileTransfer.DEF_ONE_K);
                String recbinUsage = ExtensionMethods.ToFileSize(usageStat.recycleBinUsage, SCSFileTransfer.DEF_ONE_K);

                // File usage includes the recycle bin, so subtracting it leaves the synced files
                // alone. For fileUsage 8, recycle 2 and quota 10: exactUsage is 6, usageRatio 0.8,
                // exactUsed 0.6 and recycleUsed 0.2. A zero quota passes the check above, and the
                // guards then make every ratio 0.
                double exactUsage = usageStat.fileUsage - usageStat.recycleBinUsage;
                String syncUsageExact = ExtensionMethods.ToFileSize(exactUsage, SCSFileTransfer.DEF_ONE_K);

                String quota = ExtensionMethods.ToFileSize(usageStat.quota, SCSFileTransfer.DEF_ONE_K);
                double usageRatio = (usageStat.quota <= 0) ? 0 : (usageStat.fileUsage / usageStat.quota);
                double exactUsed = (usageStat.quota <= 0) ? 0 : exactUsage / usageStat.quota;
                double recycleUsed = (usageStat.quota <= 0) ? 0 : usageStat.recycleBinUsage / usageStat.quota;

                // When over quota, the recycle share is capped so the two shares add up to 1. For
                // fileUsage 12, recycle 4 and quota 10: exactUsed is 0.8 and recycleUsed drops
                // from 0.4 to 0.2.
                if (usageRatio > 1)
                {
                    recycleUsed = 1 - exactUsed;
                }

                SetUsageData(String.Format(MsgTable.MsgHash["MSG_SCSC_USAGE_STATUS"].ToString(), syncUsage, usageRatio, quota),
                             String.Format(MsgTable.MsgHash["MSG_SCSC_USAGE_STATUS_USED"].ToString(), syncUsage, usageRatio),
                             String.Format(MsgTable.MsgHash["MSG_SCSC_USAGE_STATUS_SYNC"].ToString(), syncUsageExact),
                             String.Format(MsgTable.MsgHash["MSG_SCSC_USAGE_STATUS_RECBIN"].ToString(), recbinUsage),
                             String.Format(MsgTable.MsgHash["MSG_SCSC_USAGE_STATUS_TOTAL"].ToString(), quota),
                             usageRatio,
                             recycleUsed);                
            }
            catch (Exception ex)
            {
                SetUsageString(MsgTable.MsgHash["MSG_SCSC_USAGE_GET_FAILED"].ToString());
                Logger.Error(String.Format("UPDATE USAGE ERROR - {0}", ex.Message));
            }
        }

        /// <summary>
        /// Runs after DoWork. It refreshes the settings form's usage display only if that form
        /// currently exists.
        /// </summary>
        private void updateUsage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (SCSApplicationContext.sSCSFormSettings != null)
            {
                SCSApplicationContext.sSCSFormSettings.UpdateUsageOnAuthPage();
            }
        }

    }
}
