/*
 * Bundles one updater's settings: updater type, server URL, product name and version, plus two
 * callbacks taking a status, one with a double and one with a return code.
 */
using System;

namespace MiteNia
{
    public class SCSUpdaterInfo
    {
        public SCSUpdaterType type { get; set; }
        public SCSUpdaterStatus status { get; set; }
        public string serverUrl { get; set; }
        public string productName { get; set; }
        public string productVersion { get; set; }
        /// <summary>
        /// Public fields rather than properties, so callers can swap either callback after
        /// construction.
        /// </summary>
        public Action<SCSUpdaterStatus, double> updateAction;
        public Action<SCSUpdaterStatus, SCSUpdaterRetCode> endAction;

        public SCSUpdaterInfo(SCSUpdaterType type, string serverUrl, string productName, string productVersion, Action<SCSUpdaterStatus, double> updateAction, Action<SCSUpdaterStatus, SCSUpdaterRetCode> endAction)
        {
            this.type = type;
            // Status is not a constructor argument, so every new instance starts at INIT whatever
            // the other arguments are.
            this.status = SCSUpdaterStatus.INIT;
            this.serverUrl = serverUrl;
            this.productName = productName;
            this.productVersion = productVersion;
            this.updateAction = updateAction;
            this.endAction = endAction;
        }
    }
}
