/*
 * Data contract for a begin-chunk API reply: beyond what APIResponse carries, it exposes a token
 * and a chunk prefix, each serialized as a data member.
 */
namespace MiteNia {
    using System.Runtime.Serialization;

    [DataContract()]
    public class BeginChunkResponse : APIResponse {
        private string _token;
        [DataMember()]
        public string token {
            get { return this._token; }
            set { this._token = value; }
        }

        private string _chunkPrefix;
        [DataMember()]
        public string chunkPrefix {
            get { return this._chunkPrefix; }
            set { this._chunkPrefix = value; }
        }
    }
}
