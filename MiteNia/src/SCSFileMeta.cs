/*
 * Holds the data-contract types that web API responses deserialize into, and fetches file metadata
 * and file or directory lists from the web API. Each fetch builds a URL from
 * SCSWebAPI.GetWebAPIUrl, sends it through SCSUtilities.SendWebRequest and deserializes the body
 * into the requested type. Failures, whether a non-OK web response or any exception, are logged
 * and turned into a fallback value instead of being thrown: an empty FileMeta for metadata,
 * default(T) for lists. Metadata additionally passes through ArrangeFileMeta, which fills the file
 * field from subscribedFile when only the latter was returned.
 */
using System;

using System.Runtime.Serialization;

namespace MiteNia
{
    [DataContract]
    public class APIResponse 
    {
        /// <summary>
        /// retCode starts at this value so a response the server never filled in is distinguishable
        /// from any code the server sent.
        /// </summary>
        public const int retCodeDefault = -10000;

        [DataMember]
        public String version { get; set; }
        [DataMember]
        public int retCode { get; set; }
        [DataMember]
        public String retMsg { get; set; }

        /// <summary>
        /// The fallback FileMeta returned on failure relies on this constructor to carry
        /// retCodeDefault with null file and subscribedFile.
        /// </summary>
        public APIResponse()
        {
            this.retCode = retCodeDefault;
        }
    }   


    [DataContract]
    public class FileMeta : APIResponse
    {
        [DataMember]
        public FileTpl file { get; set; }
        [DataMember]
        public SubscribedFileTpl subscribedFile { get; set; }
    }

    [DataContract]
    public class FileList : APIResponse
    {
        [DataMember]
        public int fileCount { get; set; }
        [DataMember]
        public FileTpl[] fileList { get; set; }
    }

    [DataContract]
    public class SubscribedFileList : APIResponse
    {
        [DataMember]
        public int subscribedFileCount { get; set; }
        [DataMember]
        public SubscribedFileTpl[] subscribedFileList { get; set; }
    }

    public class FileTpl
    {
        public String id { get; set; }
        public String name { get; set; }
        public String checkSum { get; set; }
        public Int64 size { get; set; }
        public String path { get; set; }
        public Int64 mtime { get; set; }
        public Int64 ctime { get; set; }
        public Int64 revision { get; set; }
        public String dirId { get; set; }
        public Int16 status { get; set; }
        public Int64 accessCnt { get; set; }
        public Int64 downloadCnt { get; set; }
        public String checkName { get; set; }
        public Int64 flag { get; set; }
        public Int16 type { get; set; }
        public String author { get; set; }
        public Int64 commentCnt { get; set; }
    }

    public class SubscribedFileTpl : FileTpl
    {
        /// <summary>
        /// Only this subtype has perm, so copying into a plain FileTpl leaves it behind.
        /// </summary>
        public Int16 perm { get; set; }
    }

    public class SCSFileMeta
    {
        //doc:member function
        public static FileMeta GetFileMeta(String resData)
        {
            try {
                // Any exception here, including one from ArrangeFileMeta when deserializing yields
                // null, ends in the logged empty FileMeta below.
                FileMeta fileMeta = SCSUtilities.DeserializeData<FileMeta>(resData);               
                ArrangeFileMeta(ref fileMeta);
                return fileMeta;
            } catch (Exception e) {
                Logger.Error(String.Format("GET FILEMETA ERROR - {0}, resData:{1}", e.Message, resData));
                return new FileMeta();
            }
        }

        //doc:Decode FileMetaParser
        public static FileMeta GetFileMeta(String path, SCSSyncType synctype)
        {
            try {
                // Root "/" adds nothing after "/metadata"; other paths are escaped whole, so
                // "/docs/a b" becomes "%2Fdocs%2Fa%20b" before the query string.
                String reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/metadata" + (path == "/" ? "" : Uri.EscapeDataString(path)) + "?rspMode=all";
                SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl);
                // A transport-level failure returns an empty FileMeta with retCode -10000 without
                // attempting to parse resData.
                if (webResp.retCode != SCSWebResponse.RetCode.OK) {
                    Logger.Error(String.Format("FILE META - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                    return new FileMeta();
                }
                return GetFileMeta(webResp.resData);
            } catch (Exception e) {
                Logger.Error(String.Format("FILE META - {0}, path:{1}, synctype:{2}", e.Message, path, synctype));
                return new FileMeta();
            }
        }

        /// <summary>
        /// limit=-1 is passed with the full listing request; on any failure the caller receives
        /// default(T), which is null for the list classes, so results must be null-checked.
        /// </summary>
        public static T GetFileList<T>(SCSSyncType synctype)
        {
            try {
                String reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/full/?rspMode=all&limit=-1";
                SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl);
                if (webResp.retCode != SCSWebResponse.RetCode.OK) {
                    Logger.Error(String.Format("FILE LIST - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                    return default(T);
                }
                return SCSUtilities.DeserializeData<T>(webResp.resData);
            } catch (Exception e) {
                Logger.Error(String.Format("FILE LIST - {0}, synctype:{1}", e.Message, synctype));
                return default(T);
            }
        }

        /// <summary>
        /// Unlike the metadata request, the path is always escaped and followed by "/", with no
        /// special case for root.
        /// </summary>
        public static T GetDirFileList<T>(String path, SCSSyncType synctype)
        {
            try {
                String reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/metadata" + Uri.EscapeDataString(path) + "/?rspMode=all&limit=-1";
                SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl);
                if (webResp.retCode != SCSWebResponse.RetCode.OK) {
                    Logger.Error(String.Format("DIR LIST - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                    return default(T);
                }
                return SCSUtilities.DeserializeData<T>(webResp.resData);
            } catch (Exception e) {
                Logger.Error(String.Format("DIR LIST - {0}, path:{1}, syntype:{2}", e.Message, path, synctype));
                return default(T);
            }
        }

        /// <summary>
        /// Same request as GetFileList with type=dir added to the query.
        /// </summary>
        public static T GetFullDirList<T>(SCSSyncType synctype)
        {
            try {
                String reqUrl = SCSWebAPI.GetWebAPIUrl(synctype) + "/full/?rspMode=all&limit=-1&type=dir";
                SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl);
                if (webResp.retCode != SCSWebResponse.RetCode.OK) {
                    Logger.Error(String.Format("FULL DIR LIST - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                    return default(T);
                }
                return SCSUtilities.DeserializeData<T>(webResp.resData);
            } catch (Exception e) {
                Logger.Error(String.Format("FULL DIR LIST - {0}, syntype:{1}", e.Message, synctype));
                return default(T);
            }
        }    

        /// <summary>
        /// Acts only on a successful response lacking file: it copies every FileTpl field from
        /// subscribedFile into a new FileTpl, or, when both are null, rewrites retCode to
        /// ERR_FILEMETAPARSER_GETROOTTAG_FAIL so callers see a failure instead of an OK code with
        /// no data. Non-OK responses and responses that already have file are left untouched.
        /// </summary>
        public static void ArrangeFileMeta(ref FileMeta meta)
        {
            if (meta.retCode == (int)SCSWebAPI.RetCode.OK && meta.file == null) { //doc:root's file tag is null      
                if (meta.subscribedFile  != null) {
                    meta.file = new FileTpl();
                    meta.file.id = meta.subscribedFile.id;
                    meta.file.name = meta.subscribedFile.name;
                    meta.file.checkSum = meta.subscribedFile.checkSum;
                    meta.file.size = meta.subscribedFile.size;
                    meta.file.path = meta.subscribedFile.path;
                    meta.file.mtime = meta.subscribedFile.mtime;
                    meta.file.ctime = meta.subscribedFile.ctime;
                    meta.file.revision = meta.subscribedFile.revision;
                    meta.file.dirId = meta.subscribedFile.dirId;
                    meta.file.status = meta.subscribedFile.status;
                    meta.file.accessCnt = meta.subscribedFile.accessCnt;
                    meta.file.downloadCnt = meta.subscribedFile.downloadCnt;
                    meta.file.checkName = meta.subscribedFile.checkName;
                    meta.file.flag = meta.subscribedFile.flag;
                    meta.file.type = meta.subscribedFile.type;
                    meta.file.author = meta.subscribedFile.author;      
                    meta.file.commentCnt = meta.subscribedFile.commentCnt;
                } else {
                    meta.retCode = (int)SCSErrCode.ERR_FILEMETAPARSER_GETROOTTAG_FAIL;
               }
            }
        }
    }
}
