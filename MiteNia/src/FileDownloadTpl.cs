/*
 * Behavior-free property bag grouping a request URL, three paths, a sync type, a start point and
 * file metadata.
 */
namespace MiteNia
{
    public class FileDownloadTpl
    {
        public string reqUrl { get; set; }
        public string localPath { get; set; }
        public string servPath { get; set; }
        public string cachePath { get; set; }
        public SCSSyncType synctype { get; set; }
        public long startPoint { get; set; }
        public FileMeta meta { get; set; }
    }
}
