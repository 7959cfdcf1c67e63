/*
 * Holds the values that describe one upload: the request URL, the local and server paths, the file
 * name, the size, the checksum, the directory and file ids, action and command strings, a status
 * code, a sync type and an upload type. The class has no behavior of its own. Callers fill the
 * properties and read them back, and every accessor is a plain pass-through to its backing field.
 * Nothing is validated or derived, and fields start at their default values until they are set.
 */
namespace MiteNia {
    using System.Security.Cryptography;

    public class FileUploadTpl {
        private string _reqUrl;
        private string _localPath;
        private string _servPath;
        private string _fileName;
        /// <summary>
        /// The size is a long so that file sizes beyond the int range still fit.
        /// </summary>
        private long _size;
        private string _checkSum;
        private string _dirId;
        private string _action;
        private string _cmd;
        private string _fileId;
        private int _status;
        private SCSSyncType _synctype;
        private int _uploadType;

        public string reqUrl {
            get { return this._reqUrl; }
            set { this._reqUrl = value; }
        }
        public string localPath {
            get { return this._localPath; }
            set { this._localPath = value; }
        }
        public string servPath {
            get { return this._servPath; }
            set { this._servPath = value; }
        }
        public string fileName {
            get { return this._fileName; }
            set { this._fileName = value; }
        }
        public long size {
            get { return this._size; }
            set { this._size = value; }
        }
        public string checkSum {
            get { return this._checkSum; }
            set { this._checkSum = value; }
        }
        public string dirId {
            get { return this._dirId; }
            set { this._dirId = value; }
        }
        public string action {
            get { return this._action; }
            set { this._action = value; }
        }
        public string cmd {
            get { return this._cmd; }
            set { this._cmd = value; }
        }
        public string fileId {
            get { return this._fileId; }
            set { this._fileId = value; }
        }
        public int status {
            get { return this._status; }
            set { this._status = value; }
        }
        public SCSSyncType synctype {
            get { return this._synctype; }
            set { this._synctype = value; }
        }
        public int uploadType {
            get { return this._uploadType; }
            set { this._uploadType = value; }
        }

    };
}
