/*
 * Holds one sync job's id, paths, modification time and its action, path and sync types as plain
 * mutable properties, with no logic beyond storing them.
 */
namespace MiteNia
{
    public class SCSActionJob
    {
        private long          _jobid;
        private string        _path;
        private string        _opath;        
        private long          _mtime;
        private SCSActionType _action;
        private SCSPathType   _pathtype;
        private SCSSyncType   _synctype;
        

        public long jobid            { get { return _jobid; } set { _jobid = value; } }
        public string path           { get { return _path; } set { _path = value; } }
        public string opath          { get { return _opath; } set { _opath = value; } }        
        public long mtime            { get { return _mtime; } set { _mtime = value; } }
        public SCSActionType action  { get { return _action; } set { _action = value; } }
        public SCSPathType pathtype  { get { return _pathtype; } set { _pathtype = value; } }
        public SCSSyncType synctype  { get { return _synctype; } set { _synctype = value; } }


        /// <summary>
        /// Assigns every argument through the property setters without checking it, so null paths
        /// and any numbers are stored exactly as given.
        /// </summary>
        public SCSActionJob(long jobid, string path, string opath, long mtime, SCSActionType action, SCSPathType pathtype, SCSSyncType synctype)
        {
            this.jobid = jobid;
            this.path = path;
            this.opath = opath;
            this.mtime = mtime;
            this.action = action;
            this.pathtype = pathtype;
            this.synctype = synctype;
        }
    }
}
