/*
 * Shared helpers for the desktop client: account, password, port and URL checks, time and string
 * conversions, HTTP request building and sending, JSON deserialization, WinForms font and
 * cross-thread property helpers, and opening help pages, web pages and folders. Every request
 * built here goes through the five-argument SetRequest, which reads the session cookie, device
 * headers and proxy choice from the application settings. SendWebRequest builds on it and turns
 * each outcome into an SCSWebResponse instead of throwing. AskTrustForSSL and SendWebRequest share
 * the SSL trust flags and the process-wide certificate callback: once the user has agreed, a trust
 * failure installs the callback and retries once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;
using System.Data.SQLite;
using System.Net;
using System.Net.Security;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Threading;
using System.Security.Policy;
using Amib.Threading;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace MiteNia
{       
    /// <summary>
    /// Result record filled by SendWebRequest: retCode names the path that ended the call, retMsg
    /// holds the exception message on failure, and resData holds the response body, set only on the
    /// OK path.
    /// </summary>
    public class SCSWebResponse
    {
        /// <summary>
        /// NONE is what a new instance holds. SendWebRequest maps a 404 status to ERR_404, other
        /// HTTP error statuses to ERR_PROTO, certificate failures to ERR_SSL, other WebExceptions
        /// to ERR_WEBXCPT and any other exception to ERR_XCPT.
        /// </summary>
        public enum RetCode { NONE, OK, ERR_404, ERR_PROTO, ERR_WEBXCPT, ERR_XCPT, ERR_SSL };

        RetCode _RetCode;
        String _RetMsg;
        String _ResData;

        public RetCode retCode
        {
            get { return _RetCode; }
            set { _RetCode = value; }
        }

        public String retMsg
        {
            get { return _RetMsg; }
            set { _RetMsg = value; }
        }

        public String resData
        {
            get { return _ResData; }
            set { _ResData = value; }
        }
    }

    public class SCSUtilities
    {
        public const string DEF_SQLITE_DB_CONN = "New=True;DefaultTimeout=60000;Version=3;PRAGMA locking_mode = NORMAL;";

        /// <summary>
        /// Assigned to HttpWebRequest.Timeout, which is in milliseconds, by every SetRequest and
        /// SendWebRequest overload that takes no timeout of its own.
        /// </summary>
        public const int DEF_WEB_REQUEST_TIMEOUT = 300000;    // 5 min
        public const int DEF_PROXY_PORT = 3128;

        /// <summary>
        /// Accepts a certificate with no policy errors, or any certificate presented to the
        /// configured server host; a certificate with errors from any other host is refused. Once
        /// assigned to ServicePointManager it applies to every request in the process, and
        /// SendWebRequest detects it by reference, so this single shared instance must be the one
        /// installed.
        /// </summary>
        internal static RemoteCertificateValidationCallback _cbTrustServer = (s, cert, chain, ssl) => ssl == SslPolicyErrors.None || IsServerRequest(s as HttpWebRequest);

        private static bool IsServerRequest(HttpWebRequest request)
        {
            // The callback's sender is cast with "as", so a sender that is not an HttpWebRequest
            // arrives here as null and its certificate is refused.
            if (request == null || request.RequestUri == null)
                return false;

            Uri server = null;

            if (!Uri.TryCreate(ConvertToHTTPUrl(MiteNia.Properties.Settings.Default.SCSC_SERVURL), UriKind.Absolute, out server) || (null == server))
                return false;

            return String.Compare(request.RequestUri.Host, server.Host, true) == 0;
        }

        public static bool IsValidAccount(string text)
        {
            Regex validateEmailRegex =
                  new Regex("^[a-z0-9][-_.a-z0-9]*@(([-a-z0-9])+[.])*([-a-z0-9]+)$", RegexOptions.IgnoreCase);
            return validateEmailRegex.IsMatch(text);
        }

        public static bool IsValidPassword(string text)
        {
            // Only emptiness is rejected, so a password made only of spaces passes.
            return (!String.IsNullOrEmpty(text));
        }

        public static bool IsValidPort(int port)
        {
            // Port 0 is accepted as well as the full 1–65535 range.
            return (port >= 0 && port <= 65535);
        }

        public static bool IsValidUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
                return false;

            Uri endpoint = null;

            // Any absolute URI passes, whatever its scheme. SetRequest uses this to vet the proxy
            // URL it builds from settings.
            return Uri.TryCreate(url, UriKind.Absolute, out endpoint) && endpoint != null;
        }

        public static long ConvertToTimestamp(DateTime time)
        {
            // DateTime subtraction ignores Kind, so a local time is counted as if it were UTC. The
            // cast truncates toward zero: 1970-01-01 00:01:30.9 gives 90, and times before 1970
            // give negative values.
            TimeSpan span = time - new DateTime(1970, 1, 1, 0, 0, 0);

            return (long)span.TotalSeconds;
        }

        public static string ConvertUnicodeToDefaultEncoding(String input)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(input);
            // Going through the system default code page replaces any character that code page
            // cannot hold with the encoding's fallback. The returned string keeps only what
            // survives that round trip.
            byte[] ret = Encoding.Convert(Encoding.Unicode, Encoding.Default, bytes);

            return Encoding.Default.GetString(ret);
        }

        public static string ConvertToHTTPUrl(String url)
        {
            if (String.IsNullOrEmpty(url))
            {
                // Null and empty input come back unchanged, with no scheme added.
                return url;
            }

            String ret = url;
            String httpString = "http://";
            String httpsString = "https://";

            if (String.Compare(httpString, 0, url, 0, httpString.Length, true) != 0 &&
                String.Compare(httpsString, 0, url, 0, httpsString.Length, true) != 0)
            {
                ret = httpsString + url;
            }

            return ret;
        }

        // custom nvc.ToString()
        public static string ConvertNVCToString(NameValueCollection nvc)
        {
            // Builds a form/query string: keys are escaped directly, values through the chunked
            // escaper, and the pairs are joined with "&". {a:"1 2", b:"x"} gives "a=1%202&b=x". A
            // key with several values yields them comma-joined, so "1","2" becomes "1%2C2". A null
            // value makes UriEscapeLongDataString throw NullReferenceException.
            List<string> items = new List<string>();

            foreach (String name in nvc.Keys)
            {
                items.Add(Uri.EscapeDataString(name) + "=" + UriEscapeLongDataString(nvc[name]));
            }

            return string.Join("&", items.ToArray());
        }

        /// <summary>
        /// Uri.EscapeDataString() 메서드는 짧은 문자열만을 인코딩 처리할 수 있는 제약이 있음.
        /// 따라서 긴 문자열에 대해서 Uri.EscapeDataString() 메서드가 호출될 수 있도록 수정해줌.
        /// </summary>
        /// <param name="dataString"> 긴 문자열일 수 있는 쿼리 문자열 </param>
        /// <returns type="string"> 인코딩된 쿼리 문자열 </returns>
        public static string UriEscapeLongDataString(string dataString)
        {
            // The chunk length in characters is ten times SCSFileTransfer.DEF_ONE_K. Each chunk is
            // escaped on its own and the results are concatenated in order.
            int LimitLength = SCSFileTransfer.DEF_ONE_K * 10; // 10KB
            StringBuilder builder = new StringBuilder();

            // Counts the full chunks; the loop then makes one extra pass for the remainder. With
            // limit L and a length of 2L+5, the passes are [0,L), [L,2L) and the last 5
            // characters. When the length is an exact multiple, the last pass escapes an empty
            // string, and empty input gives "". Null input throws.
            int loopLength = dataString.Length / LimitLength;
            for (int i = 0; i <= loopLength; i++)
            {
                if (i < loopLength)
                {
                    builder.Append(Uri.EscapeDataString(dataString.Substring(LimitLength * i, LimitLength)));
                }
                else
                {
                    builder.Append(Uri.EscapeDataString(dataString.Substring(LimitLength * i)));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Each SetRequest overload fills different request fields and then delegates down to the
        /// five-argument version. Where an overload is not given them, the timeout defaults to
        /// DEF_WEB_REQUEST_TIMEOUT and isNeedSession to true.
        /// </summary>
        public static WebRequest SetRequest(string url, string method, string contentType, bool keepAlive)
        {
            return SetRequest(url, method, contentType, DEF_WEB_REQUEST_TIMEOUT, keepAlive);
        }

        public static WebRequest SetRequest(string url, string method, string contentType, int timeout, bool keepAlive)
        {
            HttpWebRequest request = (HttpWebRequest)SCSUtilities.SetRequest(url, method, timeout, keepAlive, true);
            request.ContentType = contentType;

            return request;
        }

        public static WebRequest SetRequest(string url, string method, long range, bool keepAlive)
        {
            HttpWebRequest request = (HttpWebRequest)SCSUtilities.SetRequest(url, method, keepAlive);

            // Only a positive offset adds a Range header, asking for the bytes from that offset to
            // the end of the resource; 0 or less fetches the whole body.
            if (range > 0)
            {
                request.AddRange(range);
            }

            return request;
        }

        public static WebRequest SetRequest(string url, string method, string contentType, int timeout, bool keepAlive, bool isNeedSession)
        {
            HttpWebRequest request = (HttpWebRequest)SCSUtilities.SetRequest(url, method, timeout, keepAlive, isNeedSession);
            request.ContentType = contentType;

            return request;
        }

        public static WebRequest SetRequest(string url, string method, string contentType, long contentLength, int timeout, bool keepAlive, bool isNeedSession)
        {
            HttpWebRequest request = (HttpWebRequest)SCSUtilities.SetRequest(url, method, timeout, keepAlive, isNeedSession);
            request.ContentType = contentType;
            // The length must equal the bytes later written to the request stream; SendWebRequest
            // passes the UTF-8 byte count of its body.
            request.ContentLength = contentLength;

            return request;
        }

        public static WebRequest SetRequest(string url, string method, bool keepAlive)
        {
            return SetRequest(url, method, DEF_WEB_REQUEST_TIMEOUT, keepAlive, true);
        }

        public static WebRequest SetRequest(string url, string method, bool keepAlive, bool isNeedSession)
        {
            return SetRequest(url, method, DEF_WEB_REQUEST_TIMEOUT, keepAlive, isNeedSession);
        }

        public static WebRequest SetRequest(string url, string method, int timeout, bool keepAlive, bool isNeedSession)
        {
            // The cast requires an http or https URL. Another scheme fails here, and a malformed
            // URL already fails inside Create; both exceptions surface to the caller.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Timeout = timeout;
            request.Method = method;
            request.KeepAlive = keepAlive;
            // Sends the current Windows user's credentials if the server asks for integrated
            // authentication.
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;

            // Session headers are added only when the caller asks for them and a session is
            // stored. The stored value goes through Crypto.DESDecrypt before it is written into a
            // raw "name=value; path=/" Cookie header. The device type header always goes with the
            // cookie, while the device ID header is sent only when one is set.
            if (isNeedSession && !String.IsNullOrEmpty(MiteNia.Properties.Settings.Default.SCSC_SESSION))
            {
                request.Headers["Cookie"] = string.Format("{0}={1}; path=/", 
                                                          MiteNia.Properties.Settings.Default.SCSC_SESSION_NAME, 
                                                          Crypto.DESDecrypt(MiteNia.Properties.Settings.Default.SCSC_SESSION));
                request.Headers["X-SCS-DTYPE"] = MiteNia.Properties.Settings.Default.SCSC_DEVICE_TYPE;

                if (!String.IsNullOrEmpty(MiteNia.Properties.Settings.Default.SCSC_DEVICE_ID))
                {
                    request.Headers["X-SCS-DID"] = MiteNia.Properties.Settings.Default.SCSC_DEVICE_ID;
                }
            }

            // MANUAL builds an explicit proxy and NONE forces a direct connection. Any other
            // setting value leaves HttpWebRequest's default, the system proxy.
            if (MiteNia.Properties.Settings.Default.SCSC_PROXY == (int)SCSProxySetupType.MANUAL)
            {
                // Assigned first so that when the manual address is invalid, the request still
                // uses the default proxy and only a warning is logged.
                request.Proxy = WebRequest.DefaultWebProxy;

                WebProxy proxy = new WebProxy();
                String proxyUrlString = MiteNia.Properties.Settings.Default.SCSC_PROXY_ADDR;

                // http:// 가 없는 경우 수동 설정이여서 명시적으로 http:// 을 설정해 주도록 함
                if (!proxyUrlString.StartsWith("http://"))
                    proxyUrlString = "http://" + proxyUrlString;
                proxyUrlString = proxyUrlString + ":" + MiteNia.Properties.Settings.Default.SCSC_PROXY_PORT;

                if (SCSUtilities.IsValidUrl(proxyUrlString))
                {
                    Uri proxyUri = new Uri(proxyUrlString);
                    proxy.Address = proxyUri;

                    // Proxy credentials are attached only when proxy authentication is enabled,
                    // using the stored username and password as they are.
                    if (MiteNia.Properties.Settings.Default.SCSC_PROXY_AUTH)
                        proxy.Credentials = new NetworkCredential(MiteNia.Properties.Settings.Default.SCSC_PROXY_USERNAME,
                                                                  MiteNia.Properties.Settings.Default.SCSC_PROXY_PASSWORD);

                    request.Proxy = proxy;
                }
                else
                {
                    Logger.Warn(String.Format("Invalid Proxy Settings - addr:{0}", proxyUrlString));
                }
            }
            else if (MiteNia.Properties.Settings.Default.SCSC_PROXY == (int)SCSProxySetupType.NONE)
            {
                // A WebProxy with no address makes the request connect directly, bypassing the
                // system proxy.
                request.Proxy = new WebProxy();
            }

            return request;
        }

        public static SCSWebResponse SendWebRequest(String reqUrl)
        {
            // The SendWebRequest overloads fill in GET, the default timeout, a null body,
            // keep-alive true and session true wherever these are not given. They all end in the
            // six-argument version.
            return SendWebRequest(reqUrl, "GET", DEF_WEB_REQUEST_TIMEOUT, null);
        }

        public static SCSWebResponse SendWebRequest(String reqUrl, int timeout)
        {
            return SendWebRequest(reqUrl, "GET", timeout, null);
        }

        public static SCSWebResponse SendWebRequest(String reqUrl, bool isNeedSession)
        {
            return SendWebRequest(reqUrl, "GET", DEF_WEB_REQUEST_TIMEOUT, null, true, isNeedSession);
        }

        public static SCSWebResponse SendWebRequest(String reqUrl, string method, String postData)
        {
            return SendWebRequest(reqUrl, method, DEF_WEB_REQUEST_TIMEOUT, postData);
        }

        public static SCSWebResponse SendWebRequest(String reqUrl, string method, int timeout, String postData)
        {
            return SendWebRequest(reqUrl, method, timeout, postData, true);
        }

        public static SCSWebResponse SendWebRequest(String reqUrl, string method, int timeout, String postData, bool isKeepAlive)
        {
            return SendWebRequest(reqUrl, method, timeout, postData, isKeepAlive, true);
        }

        public static SCSWebResponse SendWebRequest(String reqUrl, string method, int timeout, String postData, bool isKeepAlive, bool isNeedSession)
        {
            WebRequest request = null;
            SCSWebResponse retVal = new SCSWebResponse();
            // The same form content type is set even for requests without a body.
            string contentType = "application/x-www-form-urlencoded";

            // check network connection. if error, do not keep-alive
            bool _isKeepAlive = (!MiteNia.SCSStatus.isNetworkError && isKeepAlive);

            try
            {
                // A null body sends no request stream and no Content-Length. An empty string still
                // takes this branch, with Content-Length 0 and an opened stream.
                if (postData != null)
                {
                    // Encode Data
                    byte[] bytes = Encoding.UTF8.GetBytes(postData);

                    // Create Web Request to send data
                    request = SCSUtilities.SetRequest(reqUrl, method, contentType, bytes.LongLength, timeout, _isKeepAlive, isNeedSession);

                    // Set Stream data
                    using (Stream stream = request.GetRequestStream())
                    {
                        // Writes the whole UTF-8 buffer, whose length matches the Content-Length
                        // set just above.
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                }
                else
                {
                    request = SCSUtilities.SetRequest(reqUrl, method, contentType, timeout, _isKeepAlive, isNeedSession);
                }

                // Send Request And Get Response
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The whole body is read into memory as text. StreamReader defaults to
                            // UTF-8 unless a byte-order mark says otherwise.
                            retVal.resData = reader.ReadToEnd();
                        }
                    }
                }

                // OK is set only after the body has been read in full; any exception before this
                // point leaves resData null.
                retVal.retCode = SCSWebResponse.RetCode.OK;
            }
            catch (WebException e)
            {
                // ProtocolError with a response means the server answered with an error status.
                // The response is closed below to free its connection.
                if (e.Status == WebExceptionStatus.ProtocolError && e.Response != null)
                {
                    HttpWebResponse res = (HttpWebResponse)e.Response;

                    retVal.retCode = HttpStatusCode.NotFound == res.StatusCode ? SCSWebResponse.RetCode.ERR_404 : SCSWebResponse.RetCode.ERR_PROTO;
                    retVal.retMsg = e.Message;
                    res.Close();
                }
                else if (e.Status == WebExceptionStatus.TrustFailure)
                {
                    // once: a certificate the server's trust rule refuses stays refused
                    if ((MiteNia.SCSStatus.isTrustedSSL || MiteNia.Properties.Settings.Default.SCSC_SSL_ALL_TRUST) &&
                        ServicePointManager.ServerCertificateValidationCallback != _cbTrustServer)
                    {
                        // The retry is allowed only when trust was already granted, either by the
                        // session flag that AskTrustForSSL sets or by the saved trust-all setting,
                        // and the callback is not yet installed. If the retry fails again, the
                        // callback is already in place and the call ends with ERR_SSL, so at most
                        // one retry happens.
                        ServicePointManager.ServerCertificateValidationCallback = _cbTrustServer;

                        // The retry goes through the five-argument overload, so it runs with
                        // keep-alive off and isNeedSession true.
                        return SendWebRequest(reqUrl, method, timeout, postData, false);    // no keep-alive
                    }
                    else
                    {
                        // Reached when the user has not granted trust or the callback was already
                        // installed, for example for a certificate from a host other than the
                        // configured server.
                        retVal.retCode = SCSWebResponse.RetCode.ERR_SSL;
                        retVal.retMsg = e.Message;
                    }
                }
                else
                {
                    retVal.retCode = SCSWebResponse.RetCode.ERR_WEBXCPT;
                    retVal.retMsg = e.Message;                    
                }
            }
            catch (Exception e)
            {
                // Non-web failures land here, such as a malformed URL or a non-HTTP scheme
                // rejected while the request is built. Callers must check retCode, since this
                // method returns rather than throws for these.
                retVal.retCode = SCSWebResponse.RetCode.ERR_XCPT;
                retVal.retMsg = e.Message;
            }

            return retVal;
        }

        /// <summary>
        /// Runs under the application lock, so concurrent callers wait and only one dialog shows at
        /// a time. Returns true only when the user picks Yes.
        /// </summary>
        public static bool AskTrustForSSL(bool isLogin)
        {
            lock (SCSApplicationContext._LockObject)
            {
                // The flag is set before the dialog is shown, so after the first prompt, whatever
                // the answer, later calls return false without asking unless isLogin is true.
                if (!MiteNia.SCSStatus.isAskedTrustSSL || isLogin)  // only ask once or login
                {
                    SCSStatus.isAskedTrustSSL = true;   // save asking flag

                    CustomMessageBox dlg = new CustomMessageBox(MsgTable.MsgHash["MSG_SCSC_SSL_CHECK_YESNO"].ToString() + Environment.NewLine +
                                                                String.Format(MsgTable.MsgHash["MSG_SCSC_SSL_SERVER"].ToString(), MiteNia.Properties.Settings.Default.SCSC_SERVURL),
                                                                MsgTable.MsgHash["MSG_SCSC_TITLE"].ToString(), MessageBoxIcon.Question);
                    // The "trust all" checkbox starts unchecked. When it is checked and the user
                    // picks Yes, SCSC_SSL_ALL_TRUST is saved, and SendWebRequest also consults
                    // that setting.
                    dlg.SetCheckbox(MsgTable.MsgHash["MSG_SCSC_SSL_CHECK_ALL"].ToString(), false);
                    dlg.SetButtons(new string[] { MsgTable.MsgHash["MSG_SCSC_SSL_CHECK_YES"].ToString(), MsgTable.MsgHash["MSG_SCSC_SSL_CHECK_NO"].ToString() },
                                   new DialogResult[] { DialogResult.Yes, DialogResult.No }, 2);

                    dlg.Font = SystemFonts.MessageBoxFont;
                    // The dialog's font is set first so that this pass copies its family down to
                    // every child control.
                    SetAllControlsFont(dlg);

                    // Modal on the calling thread. No, or closing the dialog, falls through to
                    // return false without changing any trust state.
                    DialogResult ret = dlg.ShowDialog();

                    if (DialogResult.Yes == ret)
                    {
                        if (dlg.CheckboxChecked)
                        {
                            MiteNia.Properties.Settings.Default.SCSC_SSL_ALL_TRUST = true;
                            MiteNia.Properties.Settings.Default.Save();

                            // Called after the setting is saved so the shared settings form can
                            // pick up the new trust-all value.
                            SCSApplicationContext.sSCSFormSettings.ResetSettings();
                        }

                        Logger.Debug("Disabled SSL Validation Check");
                        // This flag makes SendWebRequest's trust-failure branch eligible to
                        // install the callback and retry.
                        MiteNia.SCSStatus.isTrustedSSL = true;

                        // 서버 인증서가 클라이언트에서 신뢰할 수 있는지의 여부를 결정하는 변수를 재정의
                        // 웹 요청 정보 변경하기에서 특정 작업 조건에 따른 서버 인증서 유효성 검사
                        // http://msdn.microsoft.com/ko-kr/library/system.net.servicepointmanager.servercertificatevalidationcallback
                        ServicePointManager.ServerCertificateValidationCallback = _cbTrustServer;

                        return true;
                    }
                }
            }

            return false;
        }

        public static T DeserializeData<T>(string json)
        {
            // Checks the API result code by default.
            return DeserializeData<T>(json, true);
        }

        public static T DeserializeData<T>(string json, bool isCheckRet)
        {
            // json can be NULL. Ex: asyncId(empty, null)

            T deserialized = Activator.CreateInstance<T>();

            try
            {
                // The text is encoded as UTF-16, which DataContractJsonSerializer detects from the
                // bytes.
                using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(deserialized.GetType());
                    deserialized = (T)serializer.ReadObject(ms);
                }

                // centralized result checker
                if (deserialized is MiteNia.APIResponse)
                {
                    MiteNia.APIResponse apiRes = deserialized as MiteNia.APIResponse;

                    if (isCheckRet)
                    {
                        SCSWebAPI.CheckRetCode(apiRes.retCode);
                    }
                }
            }
            catch (Exception e)
            {
                // The whole JSON text goes into the error log.
                Logger.Error(String.Format("DeserializeData error - {0}. json:{1}", e.Message, json));
            }

            return deserialized;
        }

        public static void SetFontFamily(Control Control, FontFamily font)
        {
            // Only the family changes; the size, style and unit of the control's current font are
            // kept.
            Control.Font = new Font(font, Control.Font.Size, Control.Font.Style, Control.Font.Unit);
        }

        public static void SetAllControlsFont(object obj)
        {
            // A Form is also a Control, so it is matched first, though both branches do the same
            // work. The walk is depth-first, and each child gets its parent's already-updated
            // family, so one family spreads through the whole tree. Objects that are not controls
            // are ignored.
            if (obj is System.Windows.Forms.Form)
            {
                Form frm = (System.Windows.Forms.Form)obj;

                foreach (Control c in frm.Controls)
                {
                    SetFontFamily(c, frm.Font.FontFamily);
                    SetAllControlsFont(c);
                }
            }
            else if (obj is System.Windows.Forms.Control)
            {
                Control ctrl = (Control)obj;

                foreach (Control c in ctrl.Controls)
                {
                    SetFontFamily(c, ctrl.Font.FontFamily);
                    SetAllControlsFont(c);
                }
            }
        }

        /// <summary>
        /// Sets the property of a control with the specified value in a thread-safe manner.
        /// </summary>
        /// <param name="control">Control whose property is to be set.</param>
        /// <param name="propertyName">Name of the property to set.</param>
        /// <param name="propertyValue">Value to set. Must be compatible with the property type.</param>
        /// <exception cref="System.MissingMemberException">Property could not be found. Make sure you do not mistype the name.</exception>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            // Asked of the form: under Mono a control whose handle is not made yet needs no Invoke,
            // and the set would make its handle on this thread.
            Control owner = control.TopLevelControl ?? control;
            if (owner.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run this same method with the same
                // arguments, where InvokeRequired is then false.
                owner.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
            }
            else
            {
                // The property is set by name through reflection, with the value passed to the
                // binder as given.
                control.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, control, new object[] { propertyValue });
                // Forces an immediate repaint so the new value shows at once.
                control.Refresh();
            }
        }

        /// <summary>
        /// Matches SetControlPropertyThreadSafe's signature so it can be marshalled through
        /// Control.Invoke.
        /// </summary>
        private delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);

        public static string SetUILang()
        {
            // check Language Type - client always has precedence
            // lang: [eng|kor|..], lang_type: [LANG_TYPE_SRV|LANG_TYPE_CLT]
            string userLang = MiteNia.Properties.Settings.Default.SCSC_LANG_USRDEF;

            // Any language type other than LANG_TYPE_SRV is turned straight into a language
            // string. Under LANG_TYPE_SRV, the user-defined value is used when it is non-empty,
            // and otherwise the system default language.
            if (MiteNia.Properties.Settings.Default.SCSC_LANG_TYPE != (int)SCSEnums.LangType.LANG_TYPE_SRV)
            {
                // Client LANG_TYPE
                MiteNia.Properties.Settings.Default.SCSC_LANG = MsgTable.GetLangTypeToString(MiteNia.Properties.Settings.Default.SCSC_LANG_TYPE);
            }
            else
            {
                // Server LANG_TYPE - set system language if user-defined value is empty
                if (string.IsNullOrEmpty(userLang))
                {
                    MiteNia.Properties.Settings.Default.SCSC_LANG = MsgTable.GetSystemDefaultLang().ToString();
                }
                else
                {
                    MiteNia.Properties.Settings.Default.SCSC_LANG = MiteNia.Properties.Settings.Default.SCSC_LANG_USRDEF;
                }
            }

            // Settings are saved on every call, even when the language is unchanged.
            MiteNia.Properties.Settings.Default.Save();

            return MiteNia.Properties.Settings.Default.SCSC_LANG;
        }

        public static void OpenWebHelp()
        {
            try
            {
                // The URL is built by plain concatenation of server URL, web path and help page,
                // with no separators added and no ConvertToHTTPUrl, so the stored values must
                // carry their own scheme and slashes.
                System.Diagnostics.Process.Start(MiteNia.Properties.Settings.Default.SCSC_SERVURL +
                                                        MiteNia.Properties.Settings.Default.SCSC_WEB_PATH + MiteNia.Properties.Settings.Default.SCSC_WEB_HELP);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_ERR_OPENWEBSITE"].ToString(),
                                                     MsgTable.MsgHash["MSG_SCSC_ERR_TITLE"].ToString(),
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Error);
                Logger.Warn(String.Format("OPEN WEB HELP ERROR - {0}", e.Message));
            }
        }

        public static void OpenWebSite(string url)
        {
            OpenWebSite(url, true);
        }

        /// <summary>
        /// Open ObbeTorPlus Web Site with URL
        /// </summary>
        /// <param name="url">Web page URL</param>
        /// <param name="isLogin">Login parameter</param>
        /// <returns>void</returns>
        public static void OpenWebSite(string url, bool isLogin)
        {
            string logUrl = "";

            try
            {
                // The caller's url is not normalised and the web path is appended as it is.
                logUrl = url + MiteNia.Properties.Settings.Default.SCSC_WEB_PATH;

                if (isLogin)
                {
                    // Web login param add - session sync
                    logUrl += "?u=" + MiteNia.Properties.Settings.Default.SCSC_ACCOUNT + "&s=" +
                              Crypto.DESDecrypt(MiteNia.Properties.Settings.Default.SCSC_SESSION);
                }

                System.Diagnostics.Process.Start(logUrl);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_ERR_OPENWEBSITE"].ToString(),
                                                     MsgTable.MsgHash["MSG_SCSC_ERR_TITLE"].ToString(),
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Error);
                // The log records the url argument, not logUrl with its appended query.
                Logger.Warn(String.Format("OPEN WEB SITE ERROR - {0}, url:{1}", e.Message, url));
            }
        }

        /// <summary>
        /// Open File or Folder(use Explorer)
        /// </summary>
        /// <param name="path"> file path or folder path</param>
        /// <returns>void</returns>
        public static void OpenFolder(string path)
        {
            try
            {
                // An empty path is thrown as an exception so it reaches the same error dialog and
                // log as a failed launch.
                if (string.IsNullOrEmpty(path)) throw new Exception("NULL PATH");

                // The shell opens a folder in its default handler and a file in its associated
                // program.
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(MsgTable.MsgHash["MSG_SCSC_ERR_OPENFOLDER"].ToString(),
                                                     MsgTable.MsgHash["MSG_SCSC_ERR_TITLE"].ToString(),
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Error);
                Logger.Warn(String.Format("OPEN FOLDER ERROR - {0}, path:{1}", e.Message, path));
            }
        }
    }

    /// <summary>
    /// Holds two text boxes and writes paths straight into their Text, so these setters must run on
    /// the thread that owns the boxes.
    /// </summary>
    public class SCSPathSelector
    {
        private System.Windows.Forms.TextBox textBoxFolderPath;
        private System.Windows.Forms.TextBox textBoxSharedPath;

        public SCSPathSelector(System.Windows.Forms.TextBox textBoxFolderPath, System.Windows.Forms.TextBox textBoxSharedPath)
        {
            this.textBoxFolderPath = textBoxFolderPath;
            this.textBoxSharedPath = textBoxSharedPath;
        }

        public void SetFolderPath(string path)
        {
            textBoxFolderPath.Text = path;
        }

        public void SetSharedPath(string path)
        {
            textBoxSharedPath.Text = path;
        }
    }

    /// <summary>
    /// Bundles a request, its response and stream, a target FileStream, a read buffer and a wait
    /// event so they can be passed around as one object.
    /// </summary>
    public class RequestState
    {
        // ready to save buffer.
        const int BUFFER_SIZE = 1024;
        /// <summary>
        /// Fixed at BUFFER_SIZE, so a single read into it returns at most 1024 bytes.
        /// </summary>
        public byte[] BufferRead;

        public HttpWebRequest request;
        public HttpWebResponse response;
        public Stream resStream;
        public FileStream fileStream;
        public String filePath;
        /// <summary>
        /// Created unsignalled; a thread waiting on it blocks until Set is called.
        /// </summary>
        public ManualResetEvent allDone;

        // custom data
        public TransRetCode retCode;
        public string path;

        // Constructor
        public RequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            request = null;
            resStream = null;
            fileStream = null;
            allDone = new ManualResetEvent(false);
        }
    }
}
