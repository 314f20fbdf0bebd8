/*
 * Holds one name=value settings file in a dictionary. It loads the file the first time any get or
 * set needs it and rewrites the whole file after every set. All access locks the dictionary, so
 * loading and saving never overlap. Escape and Unescape are inverses, and FindSeparator skips
 * escaped characters so that an '=' inside a name does not split the line.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ColossalFramework.IO;

namespace ColossalFramework
{
    /// <summary>
    /// A settings file of name=value lines under the local-data folder, read when first used and written
    /// again whenever a value is set. Backslash escapes keep '=', '\' and line breaks inside names and values.
    /// </summary>
    public class SettingsFile
    {
        public const string kExtension = ".cgs";

        /// <summary>
        /// Besides holding the values, this dictionary is the lock object for the file.
        /// </summary>
        readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
        string m_SystemFileName;
        bool m_Loaded;

        public string systemFileName
        {
            get { return m_SystemFileName; }
            set { m_SystemFileName = value; }
        }

        public string pathName
        {
            // For example, systemFileName "modsSettings" maps to "modsSettings.cgs" in the
            // local-data folder.
            get { return Path.Combine(DataLocation.localApplicationData, m_SystemFileName + kExtension); }
        }

        public bool GetValue(string name, ref string value)
        {
            lock (m_Values)
            {
                Load();
                string stored;
                if (!m_Values.TryGetValue(name, out stored))
                    return false;
                value = stored;
                return true;
            }
        }

        public void SetValue(string name, string value)
        {
            lock (m_Values)
            {
                Load();
                m_Values[name] = value;
                // Each set rewrites the whole file, so setting many values costs one write each.
                Save();
            }
        }

        void Load()
        {
            if (m_Loaded)
                return;
            // The flag is set before the existence test, so a missing file is checked only once
            // and a file created later by something else is not read again.
            m_Loaded = true;
            if (!File.Exists(pathName))
                return;
            foreach (string line in File.ReadAllLines(pathName, Encoding.UTF8))
            {
                int split = FindSeparator(line);
                // Lines with no unescaped '=' are skipped. When a name repeats, the later line
                // wins.
                if (split >= 0)
                    m_Values[Unescape(line.Substring(0, split))] = Unescape(line.Substring(split + 1));
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pathName));
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in m_Values)
                sb.Append(Escape(pair.Key)).Append('=').Append(Escape(pair.Value)).Append('\n');
            // The full text goes to a .tmp file first, which then replaces the old file, so the
            // new content is complete before the old file is removed.
            string temp = pathName + ".tmp";
            File.WriteAllText(temp, sb.ToString(), Encoding.UTF8);
            if (File.Exists(pathName))
                File.Delete(pathName);
            File.Move(temp, pathName);
        }

        static int FindSeparator(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                // The character after a backslash is skipped. So in a\=b=c the escaped '=' is
                // passed over and the split falls on the second '=', giving the name a=b.
                if (line[i] == '\\')
                    i++;
                else if (line[i] == '=')
                    return i;
            }
            return -1;
        }

        static string Escape(string text)
        {
            // Backslashes have to be doubled before the other replacements, or the backslashes
            // those add would be doubled as well; null becomes an empty value.
            return (text ?? "").Replace("\\", "\\\\").Replace("=", "\\=").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A lone backslash at the end is kept as it is.
                if (c == '\\' && i + 1 < text.Length)
                {
                    // n and r turn back into line breaks, while any other escaped character, such
                    // as '\' or '=', stands for itself.
                    c = text[++i];
                    if (c == 'n')
                        c = '\n';
                    else if (c == 'r')
                        c = '\r';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
