/*
 * Loads the launcher's UI languages and translated strings from two embedded CSV resources and
 * shows localized message boxes. ParseLanguageCSV fills LocaleList from the localelist resource
 * and picks a locale index, then UpdateStringData loads the matching column of the language
 * resource into LanguageData, keyed by integer string id. GetString and the ErrorMessageBox
 * overloads read from that shared dictionary, so ParseLanguageCSV or UpdateStringData must run
 * before any lookup. Until LocaleList is filled, GetLocaleKey returns "en". The ERROR_TYPE
 * overloads cast the enum to its integer value and use it as the string id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;


namespace LauncherBase
{

    public class LocaleData
    {
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public string Key { get; set; }

        public string StrUI { get; set; }
    }

    public class RegionManager
    {
        [SuppressMessage("Style", "IDE1006:명명 스타일", Justification = "<보류 중>")]
        [SuppressMessage("CodeQuality", "IDE0051:사용되지 않는 private 멤버", Justification = "<보류 중>")]


        #region UI Language
        [Obfuscation(Feature ="virtualization",Exclude =false)]
        public static List<LocaleData> LocaleList { get; set; } = new List<LocaleData>();
        public static LocaleData GetLocaleData(int index)
        {
            // A negative or too-large index returns null rather than throwing, and GetLocaleKey
            // turns that null into "en".
            if (index >= 0 && index < LocaleList.Count)
            {
                return LocaleList[index];
            }
            return null;
        }

        public static string GetLocaleKey(int langindex)
        {
            LocaleData l = GetLocaleData(langindex);
            if (l != null)
            {
                return l.Key;
            }
            // Fallback key when the index is out of range, for example when LocaleList is still
            // empty.
            return "en";
        }

        public static void ParseLanguageCSV(int langindex)
        {
            // Clearing first keeps repeated calls from adding the same locales twice.
            LocaleList.Clear();
            
            CultureInfo ci = CultureInfo.CurrentCulture;
            int autoIndex = 0;
            using (StringReader reader = new StringReader(Properties.Resources.localelist))
            {
                // The header row is read and skipped. Each later row is expected to hold an id, a
                // locale key and the display text, split on plain commas.
                var Headers = reader.ReadLine().Split(',');
                while (true)
                {
                    string temp = reader.ReadLine();
                    if (temp == null)
                    {
                        break;
                    }
                    var SplitData = temp.Split(',');

                    LocaleData data = new LocaleData();
                    string tempId = SplitData[0];
                    data.Key = SplitData[1];
                    data.StrUI = SplitData[2];
                    // Ids in the file are 1-based and LocaleList is 0-based, so the index assumes
                    // rows are listed in id order. For example, the row "3,ko,…" on a Korean
                    // system gives autoIndex 2. If no row matches the culture, autoIndex stays 0;
                    // if several rows match, the last one wins.
                    if (ci.TwoLetterISOLanguageName == data.Key)
                        autoIndex = int.Parse(tempId)-1;
                    LocaleList.Add(data);
                }
            }
            // 999 means automatic selection from the current culture.
            if (langindex == 999)
                langindex = autoIndex;
            UpdateStringData(GetLocaleKey(langindex));
        }

        public static Dictionary<int, string> LanguageData { get; set; } = new Dictionary<int, string>();

        public static void UpdateStringData(string lanKey)
        {
            LanguageData.Clear();
            using (StringReader reader = new StringReader(Properties.Resources.language))
            {
                var Headers = reader.ReadLine().Split(',');
                //find column
                int col = 0;
                // If lanKey is not in the header, col ends equal to Headers.Length, and rows with
                // no more fields than the header are then skipped below.
                for (; col < Headers.Length; col++)
                {
                    if (lanKey.Equals(Headers[col]))
                        break;
                }
                while (true)
                {
                    string temp = reader.ReadLine();
                    if (temp == null)
                    {
                        break;
                    }

                    // Splits only on commas followed by an even number of quote characters up to
                    // the end of the line, that is, commas outside quoted fields, so quoted text
                    // can contain commas.
                    Regex exp = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                    var SplitData = exp.Split(temp);

                    if (SplitData.Length > 0)
                    {
                        // The first field must be an integer id; int.Parse throws otherwise.
                        int key = int.Parse(SplitData[0]);
                        if (SplitData.Length > col)
                        {
                            string value = SplitData[col];
                            // An empty cell falls back to column 1, the first language column
                            // after the id.
                            if (value.Equals(string.Empty))
                            {
                                value = SplitData[1];
                            }
                            // A literal backslash-n in the resource becomes a real line break, and
                            // then the quotes around a quoted field are removed.
                            value = value.Replace("\\n", "\n");
                            value = value.TrimStart('"');
                            value = value.TrimEnd('"');
                            // Dictionary.Add throws if the same id appears twice.
                            LanguageData.Add(key, value);
                        }
                    }
                }
            }

        }

        public static string GetString(int index)
        {
            string outStr = string.Empty;
            // A missing id shows an error box and returns an empty string, so callers always get a
            // non-null string.
            if (LanguageData.ContainsKey(index))
            {
                LanguageData.TryGetValue(index, out outStr);
            }
            else
            {
                MessageBox.Show("Language Text error " + index.ToString(), LauncherConfig.TITLE_NAME);
            }
            return outStr;
        }

        /// <summary>
        /// Behaves the same as GetString, including the error box for a missing id.
        /// </summary>
        public static string GetErrorString(int index)
        {
            string outStr = string.Empty;
            if (LanguageData.ContainsKey(index))
            {
                LanguageData.TryGetValue(index, out outStr);
            }
            else
            {
                MessageBox.Show("Language Text error " + index.ToString(), LauncherConfig.TITLE_NAME);
            }
            return outStr;
        }

        public static void GetFontPath(int index)
        {
            string key = GetLocaleKey(index);
        }

        public static void UpdateFontFamily(int index)
        {
            UpdateStringData(GetLocaleKey(index));
            // Broadcasts only after the string table has been reloaded, so top-level windows that
            // handle message_updateUI read the new language.
            LauncherConfig.PostMessage((IntPtr)LauncherConfig.HWND_BROADCAST, LauncherConfig.message_updateUI, 0, 0);
        }
        #endregion
        #region MessageBox
        public static void ErrorMessageBox(int index)
        {
            // Shows the localized text with the numeric id in parentheses on the next line.
            MessageBox.Show(GetString(index) + "\n(" + index.ToString() + ")", LauncherConfig.TITLE_NAME);
        }
        public static void ErrorMessageBox(int index, string process_name)
        {
            MessageBox.Show(GetString(index) + "\n" + process_name + "\n(" + index.ToString() + ")", LauncherConfig.TITLE_NAME);
        }

        public static void ErrorMessageBox(int index, long serverFileSize, long diskFreeSize)
        {
            
            // The string at index is used as a format string: {0} receives the server file size
            // and {1} the free disk space.
            MessageBox.Show(string.Format(GetString(index), serverFileSize.ToString(), diskFreeSize.ToString()), LauncherConfig.TITLE_NAME);
        }

        public static void ErrorMessageBox(string msg, int index)
        {
            MessageBox.Show(msg + "\n(" + index.ToString() + ")", LauncherConfig.TITLE_NAME);
        }

        public static void ErrorMessageBox(ERROR_TYPE type)
        {
            // ERROR_TYPE_100 is silently ignored by this overload only; the other ERROR_TYPE
            // overloads still show it.
            if (type == ERROR_TYPE.ERROR_TYPE_100)
                return;
            ErrorMessageBox((int)type);
        }
        public static void ErrorMessageBox(ERROR_TYPE type, string process_name)
        {
            ErrorMessageBox((int)type, process_name);
        }

        public static void ErrorMessageBox(ERROR_TYPE type, long serverFileSize, long diskFreeSize)
        {
            ErrorMessageBox((int)type, serverFileSize, diskFreeSize);
        }

        public static void ErrorMessageBox(string msg, ERROR_TYPE type)
        {
            ErrorMessageBox(msg, (int)type);
        }
        #endregion

    }
}
