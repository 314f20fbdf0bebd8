/*
 * A bool setting stored in a named settings file: it holds its default until a stored "True" or
 * "False" is read, and it writes each new value back.
 */
namespace ColossalFramework
{
    public class SavedBool : SavedValue
    {
        bool m_Value;

        public SavedBool(string name, string fileName, bool def) :
            base(name, fileName, false)
        {
            m_Value = def;
        }

        public SavedBool(string name, string fileName, bool def, bool autoUpdate) :
            base(name, fileName, autoUpdate)
        {
            m_Value = def;
        }

        protected override void SyncImpl()
        {
            string text = null;
            bool parsed;
            // A missing, unregistered or unparsable entry leaves the current value and m_Exists as
            // they were. bool.TryParse ignores case, so a stored "True" or "false" is read back as
            // well.
            if (settingsFile != null && settingsFile.GetValue(m_Name, ref text) && bool.TryParse(text, out parsed))
            {
                m_Value = parsed;
                m_Exists = true;
            }
        }

        public bool value
        {
            get
            {
                // With autoUpdate every read goes back to the file; otherwise the file is read
                // once, after it is registered.
                if (m_AutoUpdate || !m_Synced)
                    Sync();
                return m_Value;
            }
            set
            {
                m_Value = value;
                // With no registered file, the new value is kept only in memory.
                if (settingsFile != null)
                    settingsFile.SetValue(m_Name, m_Value.ToString());
            }
        }

        public static implicit operator bool (SavedBool s)
        {
            return s.value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
