/*
 * Loads one language's message text into a shared key-to-text table and maps between language
 * names, numeric values and an ordering index. LangType is a closed set of four instances, each
 * carrying a value, a name, an order and its message resource text. The mapping helpers scan
 * LangType.ALL and fall back to EN or to an empty string when nothing matches. Load must run
 * before any code reads MsgHash by key, and it sets isLoaded once the table is filled.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;

namespace MiteNia
{
    //doc:MessageTable
    public class MsgTable
    {
        #region protected members
        /// <summary>
        /// Set only by Load and never cleared; nothing here locks around it or MsgHash.
        /// </summary>
        public static Boolean isLoaded;
        /// <summary>
        /// Message key to text, filled by Load; a lookup of a key not loaded returns null.
        /// </summary>
        public static Hashtable MsgHash;
        #endregion

        //doc:constructor
        static MsgTable()
        {
            isLoaded = false;        
            MsgHash = new Hashtable();
        }

        //doc:member function
        public static LangType GetSystemDefaultLang()
        {
            // Cultures "zh-CN" and "zh-SG" map to ZHCN, any other name starting "zh-" (e.g.
            // "zh-HK") to ZHTW, "ja-JP" to JP, and everything else to EN.
            String cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            Regex reg = new Regex(@"^zh-");
            if (cultureName == "zh-CN" || cultureName == "zh-SG") {
                return LangType.ZHCN;
            } else if (reg.IsMatch(cultureName)) {
                return LangType.ZHTW;
            } else if (cultureName == "ja-JP") {
                return LangType.JP;
            } else {
                return LangType.DEFAULT;
            }
        }

        /// <summary>
        /// Maps a value to its name, e.g. 2 gives "zh-cn"; an unknown value gives an empty string
        /// rather than the default name.
        /// </summary>
        public static String GetLangTypeToString(int type)
        {
            foreach (LangType langType in LangType.ALL) {
                if (type == langType.GetValue()) return langType.ToString();
            }
            return "";
        }

        /// <summary>
        /// Order and value differ, e.g. order 1 is ZHCN, whose value is 2; an unknown order gives
        /// EN's value 1.
        /// </summary>
        public static int GetLangOrderToType(int order)
        {
            foreach (LangType langType in LangType.ALL) {
                if (order == langType.GetOrder()) {
                    return langType.GetValue();
                }
            }
            return LangType.DEFAULT.GetValue();
        }

        /// <summary>
        /// Inverse of GetLangOrderToType, e.g. value 1 (EN) gives order 2; an unknown value gives
        /// EN's order 2.
        /// </summary>
        public static int GetLangValueToOrder(int value)
        {
            foreach (LangType langType in LangType.ALL) {
                if (value == langType.GetValue()) return langType.GetOrder();
            }
            return LangType.DEFAULT.GetOrder();
        }

        /// <summary>
        /// The argument is compared with LangType names such as "zh-tw", not with culture names; an
        /// unmatched name loads the EN text.
        /// </summary>
        public static void Load(String langType)
        {
            //doc:load messageTable
            String file = "";
            foreach (LangType type in LangType.ALL) {
                if (langType == type.ToString()) {
                    file = type.GetFile();
                }
            }
            if (String.IsNullOrEmpty(file)) {
                file = LangType.DEFAULT.GetFile();
            }
            
            // Splitting on runs of CR and LF drops blank lines, so only lines with text reach the
            // parser.
            String[] lines = Regex.Split(file, @"[\r\n]+");
            foreach (String line in lines) {
                if (line != "") {
                    char[] charSeparator = "=".ToCharArray();
                    // Splitting at the first '=' only keeps later ones in the text: "A = b=c"
                    // gives key "A" and text "b=c"; lines without '=' are skipped.
                    String[] s = line.Split(charSeparator, 2);
                    if (s.Length == 2) {
                        // Only spaces are trimmed, so tabs stay part of the key or text.
                        String propName = s[0].Trim(' ');
                        String propText = s[1].Trim(' ');
                        // A repeated key keeps its last value, and loading a second language
                        // overwrites shared keys but leaves keys it lacks from the earlier load.
                        if (!MsgHash.ContainsKey(propName)) {
                            MsgHash.Add(propName, propText);
                        } else {
                            MsgHash[propName] = propText;
                        }
                    }
                }
            }                    

            isLoaded = true;
        }

        //doc:public enum type
        //LangType
        public sealed class LangType
        {
            /// <summary>
            /// Static fields initialise in textual order, so DEFAULT and ALL must stay below the
            /// four instances or they would capture null.
            /// </summary>
            public static readonly LangType ZHTW = new LangType(0, "zh-tw", 0, Properties.Resources.MessageZHTW);
            public static readonly LangType EN = new LangType(1, "en", 2, Properties.Resources.MessageEN);
            public static readonly LangType ZHCN = new LangType(2, "zh-cn", 1, Properties.Resources.MessageZHCN);
            public static readonly LangType JP = new LangType(3, "jp", 3, Properties.Resources.MessageJP);
            public static readonly LangType DEFAULT = EN;

            public static readonly LangType[] ALL = { ZHTW, EN, ZHCN, JP };
            private readonly string name;
            private readonly int value;
            private readonly int order;
            private readonly String file;

            /// <summary>
            /// Private so that the four static instances are the only LangType values.
            /// </summary>
            private LangType(int value, string name, int order, String file)
            {
                this.name = name;
                this.value = value;
                this.order = order;
                this.file = file;
            }

            public override string ToString()
            {
                return name;
            }

            public int GetValue()
            {
                return value;
            }

            public int GetOrder()
            {
                return order;
            }

            public String GetFile()
            {
                return file;
            }
        }
    }
}
