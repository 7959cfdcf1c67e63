using System;
using System.Runtime.Serialization;

namespace MiteNia
{
    /// <summary>
    /// The account's usage in bytes. fileUsage includes what lies in the recycle bin.
    /// </summary>
    [DataContract]
    public class UsageStatTpl : APIResponse
    {
        [DataMember]
        public double quota { get; set; }
        [DataMember]
        public double fileUsage { get; set; }
        [DataMember]
        public double recycleBinUsage { get; set; }
    }
}
