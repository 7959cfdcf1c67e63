/*
 * Each call builds its URL from a server address normalised by SCSWebAPI.GetServerUrl and sends it
 * with SCSUtilities.SendWebRequest. Failures map in two steps: transport codes go through the
 * first ConvertRetCode, codes in the server's reply through the second. AuthLogin writes the
 * settings only after a successful reply; the session check and usage calls read the server back
 * from those settings, so they rely on an earlier login.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace MiteNia
{
    /// <summary>
    /// The account calls: login, the session check and the usage of the account.
    /// </summary>
    public class SCSUserAPI
    {
        /// <summary>
        /// The server's account codes keep their values; ERR_NETWORK (server not reached, try
        /// again later) and ERR_SSL (certificate not trusted) come from the transport.
        /// </summary>
        public enum UserAPIRetCode
        {
            /// <summary>
            /// Same values as the server codes, so a reply's int casts straight to this enum in
            /// ConvertRetCode(int).
            /// </summary>
            OK = (int)SCSWebAPI.RetCode.OK,
            ERR_SESSION = (int)SCSWebAPI.RetCode.ERR_SESSION,
            ERR_ACCOUNT = (int)SCSWebAPI.RetCode.ERR_ACCOUNT,
            ERR_PASSWD = (int)SCSWebAPI.RetCode.ERR_PASSWD,
            ERR_NETWORK = -100,
            ERR_SSL = -101,
            ERR_UNKNOWN = -102,
        }

        /// <summary>
        /// The login reply; session is kept only in the form Crypto.DESEncrypt returns.
        /// </summary>
        [DataContract]
        public class LoginTpl : APIResponse
        {
            [DataMember]
            public string sessionName { get; set; }
            [DataMember]
            public string session { get; set; }
            [DataMember]
            public string deviceId { get; set; }
        }

        /// <summary>
        /// Any transport code other than ERR_SSL, ERR_WEBXCPT and ERR_PROTO becomes ERR_UNKNOWN.
        /// </summary>
        private static UserAPIRetCode ConvertRetCode(SCSWebResponse.RetCode retCode)
        {
            if (retCode == SCSWebResponse.RetCode.ERR_SSL)
                return UserAPIRetCode.ERR_SSL;
            if (retCode == SCSWebResponse.RetCode.ERR_WEBXCPT || retCode == SCSWebResponse.RetCode.ERR_PROTO)
                return UserAPIRetCode.ERR_NETWORK;
            return UserAPIRetCode.ERR_UNKNOWN;
        }

        private static UserAPIRetCode ConvertRetCode(int retCode)
        {
            // A code the enum doesn't list becomes ERR_UNKNOWN; a reply code of -100 would read as
            // ERR_NETWORK.
            return Enum.IsDefined(typeof(UserAPIRetCode), retCode) ? (UserAPIRetCode)retCode : UserAPIRetCode.ERR_UNKNOWN;
        }

        /// <summary>
        /// Logs in to the server at url and keeps the server, the account, the session (encrypted)
        /// and the device id in the settings, and the server and account in the login histories.
        /// The poll revisions of another server or account are dropped.
        /// </summary>
        public static UserAPIRetCode AuthLogin(string url, string account, string password)
        {
            // This normalised address is used for the request, the settings and the history alike.
            string servUrl = SCSWebAPI.GetServerUrl(url);
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("account", account);
            nvc.Add("password", password);
            // The current device id is sent; the id in the reply replaces it once login succeeds.
            nvc.Add("dtype", Properties.Settings.Default.SCSC_DEVICE_TYPE);
            nvc.Add("did", Properties.Settings.Default.SCSC_DEVICE_ID);

            string reqUrl = servUrl + "/api/user/login";
            string postData = SCSUtilities.ConvertNVCToString(nvc);
            SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl, "POST", SCSUtilities.DEF_WEB_REQUEST_TIMEOUT, postData, true, false);
            // On a certificate error, the server is stored for the prompt and the request is
            // retried once if the user trusts it. If the user declines or the retry fails, the old
            // server is restored and ERR_SSL or the retry's code is returned.
            if (webResp.retCode == SCSWebResponse.RetCode.ERR_SSL)
            {
                // the trust prompt and the trust rule name the server of SCSC_SERVURL
                string oldUrl = Properties.Settings.Default.SCSC_SERVURL;
                Properties.Settings.Default.SCSC_SERVURL = servUrl;
                if (SCSUtilities.AskTrustForSSL(true))
                    webResp = SCSUtilities.SendWebRequest(reqUrl, "POST", SCSUtilities.DEF_WEB_REQUEST_TIMEOUT, postData, true, false);
                if (webResp.retCode != SCSWebResponse.RetCode.OK)
                    Properties.Settings.Default.SCSC_SERVURL = oldUrl;
            }
            if (webResp.retCode != SCSWebResponse.RetCode.OK)
            {
                Logger.Error(String.Format("LOGIN - WEB REQUEST ERROR, url:{0}, retCode:{1}, resMsg:{2}", servUrl, webResp.retCode, webResp.retMsg));
                return ConvertRetCode(webResp.retCode);
            }

            // Only a transport-level OK gets here; the reply's own code is checked next.
            LoginTpl login = SCSUtilities.DeserializeData<LoginTpl>(webResp.resData);
            if (login.retCode != (int)SCSWebAPI.RetCode.OK)
            {
                Logger.Warn(String.Format("LOGIN - API ERROR, url:{0}, account:{1}, retCode:{2}, retMsg:{3}", servUrl, account, login.retCode, login.retMsg));
                // ERR_ACCOUNT and ERR_PASSWD pass through unchanged for the caller to show.
                return ConvertRetCode(login.retCode);
            }

            // Zeroing both clears the poll revisions stored for the previous server or account.
            if (servUrl != Properties.Settings.Default.SCSC_SERVURL || account != Properties.Settings.Default.SCSC_ACCOUNT)
            {
                Properties.Settings.Default.SCSC_SYNC_MTIME = 0;
                Properties.Settings.Default.SCSC_SHARED_MTIME = 0;
            }
            Properties.Settings.Default.SCSC_SERVURL = servUrl;
            Properties.Settings.Default.SCSC_ACCOUNT = account;
            // The login account is written as well as the sync account.
            Properties.Settings.Default.SCSC_LOGIN_ACCOUNT = account;
            Properties.Settings.Default.SCSC_SESSION_NAME = login.sessionName;
            Properties.Settings.Default.SCSC_SESSION = Crypto.DESEncrypt(login.session);
            Properties.Settings.Default.SCSC_DEVICE_ID = login.deviceId;
            // A single Save writes everything above, including the cleared revisions.
            Properties.Settings.Default.Save();

            // The server and account are added to the login histories only after a successful
            // login.
            SCSUserAuthSetting.UpdateStringSettings(SCSUserAuthSetting.DataType.SERVURL_LIST, servUrl);
            SCSUserAuthSetting.UpdateStringSettings(SCSUserAuthSetting.DataType.ACCOUNT_LIST, account);

            Logger.Info(String.Format("User {0} logged in to {1}", account, servUrl));
            return UserAPIRetCode.OK;
        }

        public static UserAPIRetCode AuthCheckSession()
        {
            // Both the keep-alive request and the central reply check are on.
            return AuthCheckSession(true, true);
        }

        /// <summary>
        /// Asks the server whether the stored session is valid. isKeepAlive and isCheckRet go to
        /// the request and to the reply's central check (SCSWebAPI.CheckRetCode).
        /// </summary>
        public static UserAPIRetCode AuthCheckSession(bool isKeepAlive, bool isCheckRet)
        {
            string reqUrl = SCSWebAPI.GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + "/api/user/session";
            // A plain GET with no body; only isKeepAlive varies.
            SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl, "GET", SCSUtilities.DEF_WEB_REQUEST_TIMEOUT, null, isKeepAlive);
            if (webResp.retCode != SCSWebResponse.RetCode.OK)
            {
                Logger.Warn(String.Format("SESSION CHECK - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                return ConvertRetCode(webResp.retCode);
            }
            // isCheckRet is passed to DeserializeData, and the reply's code is then mapped.
            return ConvertRetCode(SCSUtilities.DeserializeData<APIResponse>(webResp.resData, isCheckRet).retCode);
        }

        public static UserAPIRetCode GetUsageStatus(ref UsageStatTpl usageStat)
        {
            // usageStat is replaced only once a reply arrives; on a transport error the caller's
            // object is left as it was.
            string reqUrl = SCSWebAPI.GetServerUrl(Properties.Settings.Default.SCSC_SERVURL) + "/api/user/usage";
            SCSWebResponse webResp = SCSUtilities.SendWebRequest(reqUrl);
            if (webResp.retCode != SCSWebResponse.RetCode.OK)
            {
                Logger.Error(String.Format("USAGE - WEB REQUEST ERROR, reqUrl:{0}, retCode:{1}, resMsg:{2}", reqUrl, webResp.retCode, webResp.retMsg));
                return ConvertRetCode(webResp.retCode);
            }
            usageStat = SCSUtilities.DeserializeData<UsageStatTpl>(webResp.resData);
            // The reply is stored in usageStat before its code is checked, so a caller gets it
            // even when the code isn't OK.
            return ConvertRetCode(usageStat.retCode);
        }
    }
}
