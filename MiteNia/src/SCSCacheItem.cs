namespace MiteNia
{
    /// <summary>
    /// Remote data of one path, buffered by SCSCacheDB until WorkingQueueToCacheDB writes it.
    /// </summary>
    public class SCSCacheItem
    {
        public string path { get; private set; }
        public SCSSyncType synctype { get; private set; }
        public FileTpl file { get; private set; }

        public SCSCacheItem(string path, SCSSyncType synctype, FileTpl file)
        {
            this.path = path;
            this.synctype = synctype;
            this.file = file;
        }
    }
}
