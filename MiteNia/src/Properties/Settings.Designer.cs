namespace MiteNia.Properties {
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_ACCOUNT {
            get {
                return ((string)(this["SCSC_ACCOUNT"]));
            }
            set {
                this["SCSC_ACCOUNT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_ACCOUNT_LIST {
            get {
                return ((string)(this["SCSC_ACCOUNT_LIST"]));
            }
            set {
                this["SCSC_ACCOUNT_LIST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SCSC_AUTO_CHECK_UPDATE {
            get {
                return ((bool)(this["SCSC_AUTO_CHECK_UPDATE"]));
            }
            set {
                this["SCSC_AUTO_CHECK_UPDATE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SCSC_BANDW_DOWN {
            get {
                return ((bool)(this["SCSC_BANDW_DOWN"]));
            }
            set {
                this["SCSC_BANDW_DOWN"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int SCSC_BANDW_DOWN_LIMIT {
            get {
                return ((int)(this["SCSC_BANDW_DOWN_LIMIT"]));
            }
            set {
                this["SCSC_BANDW_DOWN_LIMIT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SCSC_BANDW_UP {
            get {
                return ((bool)(this["SCSC_BANDW_UP"]));
            }
            set {
                this["SCSC_BANDW_UP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int SCSC_BANDW_UP_LIMIT {
            get {
                return ((int)(this["SCSC_BANDW_UP_LIMIT"]));
            }
            set {
                this["SCSC_BANDW_UP_LIMIT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_DEVICE_ID {
            get {
                return ((string)(this["SCSC_DEVICE_ID"]));
            }
            set {
                this["SCSC_DEVICE_ID"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PC")]
        public string SCSC_DEVICE_TYPE {
            get {
                return ((string)(this["SCSC_DEVICE_TYPE"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_FOLDERPATH {
            get {
                return ((string)(this["SCSC_FOLDERPATH"]));
            }
            set {
                this["SCSC_FOLDERPATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_LANG {
            get {
                return ((string)(this["SCSC_LANG"]));
            }
            set {
                this["SCSC_LANG"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int SCSC_LANG_TYPE {
            get {
                return ((int)(this["SCSC_LANG_TYPE"]));
            }
            set {
                this["SCSC_LANG_TYPE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_LANG_USRDEF {
            get {
                return ((string)(this["SCSC_LANG_USRDEF"]));
            }
            set {
                this["SCSC_LANG_USRDEF"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_LOGIN_ACCOUNT {
            get {
                return ((string)(this["SCSC_LOGIN_ACCOUNT"]));
            }
            set {
                this["SCSC_LOGIN_ACCOUNT"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int SCSC_LOG_FILE_LIMIT_NUM {
            get {
                return ((int)(this["SCSC_LOG_FILE_LIMIT_NUM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("INFO")]
        public string SCSC_LOG_LEVEL {
            get {
                return ((string)(this["SCSC_LOG_LEVEL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public int SCSC_POLLING_WAIT_INTV {
            get {
                return ((int)(this["SCSC_POLLING_WAIT_INTV"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SCSC_PROXY {
            get {
                return ((int)(this["SCSC_PROXY"]));
            }
            set {
                this["SCSC_PROXY"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_PROXY_ADDR {
            get {
                return ((string)(this["SCSC_PROXY_ADDR"]));
            }
            set {
                this["SCSC_PROXY_ADDR"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SCSC_PROXY_AUTH {
            get {
                return ((bool)(this["SCSC_PROXY_AUTH"]));
            }
            set {
                this["SCSC_PROXY_AUTH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_PROXY_PASSWORD {
            get {
                return ((string)(this["SCSC_PROXY_PASSWORD"]));
            }
            set {
                this["SCSC_PROXY_PASSWORD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3128")]
        public int SCSC_PROXY_PORT {
            get {
                return ((int)(this["SCSC_PROXY_PORT"]));
            }
            set {
                this["SCSC_PROXY_PORT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_PROXY_USERNAME {
            get {
                return ((string)(this["SCSC_PROXY_USERNAME"]));
            }
            set {
                this["SCSC_PROXY_USERNAME"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int SCSC_QUEUE_INTV {
            get {
                return ((int)(this["SCSC_QUEUE_INTV"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int SCSC_QUEUE_LIMIT {
            get {
                return ((int)(this["SCSC_QUEUE_LIMIT"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int SCSC_RECENT_SHOWN {
            get {
                return ((int)(this["SCSC_RECENT_SHOWN"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SCSC_RUN_STARTUP {
            get {
                return ((bool)(this["SCSC_RUN_STARTUP"]));
            }
            set {
                this["SCSC_RUN_STARTUP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_SERVURL {
            get {
                return ((string)(this["SCSC_SERVURL"]));
            }
            set {
                this["SCSC_SERVURL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_SERVURL_LIST {
            get {
                return ((string)(this["SCSC_SERVURL_LIST"]));
            }
            set {
                this["SCSC_SERVURL_LIST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_SESSION {
            get {
                return ((string)(this["SCSC_SESSION"]));
            }
            set {
                this["SCSC_SESSION"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_SESSION_NAME {
            get {
                return ((string)(this["SCSC_SESSION_NAME"]));
            }
            set {
                this["SCSC_SESSION_NAME"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long SCSC_SHARED_MTIME {
            get {
                return ((long)(this["SCSC_SHARED_MTIME"]));
            }
            set {
                this["SCSC_SHARED_MTIME"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_SHARED_PATH {
            get {
                return ((string)(this["SCSC_SHARED_PATH"]));
            }
            set {
                this["SCSC_SHARED_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SCSC_SHOW_NOTIFY {
            get {
                return ((bool)(this["SCSC_SHOW_NOTIFY"]));
            }
            set {
                this["SCSC_SHOW_NOTIFY"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SCSC_SSL_ALL_TRUST {
            get {
                return ((bool)(this["SCSC_SSL_ALL_TRUST"]));
            }
            set {
                this["SCSC_SSL_ALL_TRUST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SCSC_SYNC_MODE {
            get {
                return ((int)(this["SCSC_SYNC_MODE"]));
            }
            set {
                this["SCSC_SYNC_MODE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long SCSC_SYNC_MTIME {
            get {
                return ((long)(this["SCSC_SYNC_MTIME"]));
            }
            set {
                this["SCSC_SYNC_MTIME"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_SYNC_PATH {
            get {
                return ((string)(this["SCSC_SYNC_PATH"]));
            }
            set {
                this["SCSC_SYNC_PATH"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080")]
        public string SCSC_UPDATE_SERVER {
            get {
                return ((string)(this["SCSC_UPDATE_SERVER"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SCSC_USER_AUTH_SETTINGS {
            get {
                return ((string)(this["SCSC_USER_AUTH_SETTINGS"]));
            }
            set {
                this["SCSC_USER_AUTH_SETTINGS"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public int SCSC_WATCHER_BUFFER {
            get {
                return ((int)(this["SCSC_WATCHER_BUFFER"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("help.html")]
        public string SCSC_WEB_HELP {
            get {
                return ((string)(this["SCSC_WEB_HELP"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/web/")]
        public string SCSC_WEB_PATH {
            get {
                return ((string)(this["SCSC_WEB_PATH"]));
            }
        }
    }
}
