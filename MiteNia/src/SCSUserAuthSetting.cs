/*
 * Keeps three small lists (auth settings, server URL history and account history) in the
 * application's Properties.Settings, one setting per DataType, each stored as base64 text of a
 * BinaryFormatter-serialized List<T>. UpdateStringSettings loads a string list, moves the given
 * string to the end, trims the list to DEF_AUTO_NUM_MAX entries and saves it back. LoadSettings
 * deserializes through a binder that admits only List<T>, T and T[] by type name. Both load and
 * save log their errors instead of throwing, and LoadSettings returns null when it fails or when
 * the setting is empty. The instance members only hold the folder path, URL, account and session
 * given to the constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Reflection;


namespace MiteNia
{
    public class SCSUserAuthSetting
    {
        /// <summary>
        /// UpdateStringSettings trims each history list to this many entries, counting the one it
        /// is adding.
        /// </summary>
        public const int DEF_AUTO_NUM_MAX = 5;

        string scsc_FolderPath = null;

        public string SCSC_FOLDERPATH
        {
            get { return scsc_FolderPath; }
            set { scsc_FolderPath = value; }
        }

        string scsc_ServUrl = null;

        public string SCSC_SERVURL
        {
            get { return scsc_ServUrl; }
            set { scsc_ServUrl = value; }
        }

        string scsc_Account = null;

        public string SCSC_ACCOUNT
        {
            get { return scsc_Account; }
            set { scsc_Account = value; }
        }

        string scsc_Session = null;

        public string SCSC_SESSION
        {
            get { return scsc_Session; }
            set { scsc_Session = value; }
        }


        public enum DataType
        {
            AUTH_SETTINGS,
            SERVURL_LIST,
            ACCOUNT_LIST
        }


        public SCSUserAuthSetting(string path, string url, string user, string session)
        {
            SCSC_FOLDERPATH = path;
            SCSC_SERVURL = url;
            SCSC_ACCOUNT = user;
            SCSC_SESSION = session;
        }





        /// <summary>
        /// Builds a history with the newest entry last, with no duplicates. Example with a maximum
        /// of 5: [a,b,c,d,e] plus "c" becomes [a,b,d,e] and then [a,b,d,e,c], with no trimming.
        /// [a,b,c,d,e] plus "f" drops "a" and gives [b,c,d,e,f].
        /// </summary>
        public static void UpdateStringSettings(DataType type, string str)
        {
            List<string> list;
            
            list = LoadSettings<string>(type);

            // Null means either an empty setting or a failed load, so after a read error the
            // stored value is replaced by a one-item list.
            if(list == null)
            {
                list = new List<string>();
                list.Add(str);
            }
            else
            {

                list.RemoveAll(item => item == str);

                // Using >= leaves one free slot under the maximum for the append that follows.
                while (list.Count >= DEF_AUTO_NUM_MAX)
                {
                    list.RemoveAt(0);
                }

                list.Add(str);
            }

            


            SaveSettings<string>(list, type);
        }
        
        
        

        public static void SaveSettings<T>(List<T> settings, DataType type)
        {
            try
            {
                using (MemoryStream SettingStream = new MemoryStream())
                {
                    using (StreamReader Reader = new StreamReader(SettingStream))
                    {
                        BinaryFormatter BinFormatter = new BinaryFormatter();
                        BinFormatter.Serialize(SettingStream, settings);

                        // Serialize leaves the stream position at the end, so it must be rewound
                        // before Read can copy the whole payload from the start.
                        SettingStream.Position = 0;
                        byte[] myBuffer = new byte[(int)SettingStream.Length];
                        SettingStream.Read(myBuffer, 0, myBuffer.Length);

                        string myConfig = Convert.ToBase64String(myBuffer);

                        // A DataType outside these three cases stores nothing, but Save still
                        // runs.
                        switch (type)
                        {
                            case DataType.AUTH_SETTINGS:
                                Properties.Settings.Default.SCSC_USER_AUTH_SETTINGS = myConfig;
                                break;

                            case DataType.ACCOUNT_LIST:
                                Properties.Settings.Default.SCSC_ACCOUNT_LIST = myConfig;
                                break;

                            case DataType.SERVURL_LIST:
                                Properties.Settings.Default.SCSC_SERVURL_LIST = myConfig;
                                break;
                        }
                        Properties.Settings.Default.Save();

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers cannot tell that saving
                // failed.
                Logger.Error(string.Format("SAVE SETTINGS ERROR - {0}", ex.Message));
            }
        }

        public static List<T> LoadSettings<T>(DataType type)
        {
            try
            {
                string myConfig = null;


                switch (type)
                {
                    case DataType.AUTH_SETTINGS:
                        myConfig = Properties.Settings.Default.SCSC_USER_AUTH_SETTINGS;
                        break;

                    case DataType.ACCOUNT_LIST:
                        myConfig = Properties.Settings.Default.SCSC_ACCOUNT_LIST;
                        break;

                    case DataType.SERVURL_LIST:
                        myConfig = Properties.Settings.Default.SCSC_SERVURL_LIST;
                        break;
                }

                // A null or empty setting skips deserialization and falls through to return null,
                // the same result as an error.
                if (!string.IsNullOrEmpty(myConfig))
                {
                    using (MemoryStream Stream = new MemoryStream(Convert.FromBase64String(myConfig)))
                    {
                        BinaryFormatter Binary = new BinaryFormatter();
                        // Without this binder, the stream could name any type for the formatter to
                        // create.
                        Binary.Binder = new SettingsBinder<T>();
                        // The cast throws if the payload holds a different list type. The catch
                        // below handles that, and the method returns null.
                        return (List<T>)Binary.Deserialize(Stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("LOAD SETTINGS ERROR - {0}", ex.Message));
            }
            return null;
        }

        private sealed class SettingsBinder<T> : SerializationBinder
        {
            /// <summary>
            /// Compares full type names only and ignores assemblyName. Any other name throws
            /// SerializationException, which LoadSettings turns into a null result. For T = string,
            /// the accepted names are those of List&lt;string&gt;, string and string[].
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(List<T>).FullName)
                    return typeof(List<T>);
                if (typeName == typeof(T).FullName)
                    return typeof(T);
                if (typeName == typeof(T[]).FullName)
                    return typeof(T[]);

                throw new SerializationException(string.Format("Type not allowed - {0}", typeName));
            }
        }
    }
}
