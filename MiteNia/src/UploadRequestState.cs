/*
 * Upload state types: UploadResume pairs a token with a chunk id, and UploadRequestState adds the
 * upload type, sync type, an in-memory output stream and header and trailer bytes to RequestState.
 */
namespace MiteNia {
    using System.IO;
    using System.Security.Cryptography;

    public class UploadResume {
        private string _token;
        private long _chunkId;

        public string token {
            get { return this._token; }
            set { this._token = value; }
        }

        public long chunkId {
            get { return this._chunkId; }
            set { this._chunkId = value; }
        }
    }

    public class UploadRequestState : RequestState {
        public int uploadType;
        public SCSSyncType synctype;
        
        public MemoryStream outputStream;
        public byte[] header;
        public byte[] trailer;
    };
}
