/*
 * Holds a string setting that is backed by a named settings file. Reading the value syncs it from
 * the file on first access, or on every read when auto-update is enabled. Writing stores the new
 * value and saves it to the file whenever one is available.
 */
namespace ColossalFramework
{
    public class SavedString : SavedValue
    {
        string m_Value;

        public SavedString(string name, string fileName) :
            base(name, fileName, false)
        {
            // Without a default, the value starts as an empty string rather than null.
            m_Value = "";
        }

        public SavedString(string name, string fileName, string def) :
            base(name, fileName, false)
        {
            m_Value = def;
        }

        public SavedString(string name, string fileName, string def, bool autoUpdate) :
            base(name, fileName, autoUpdate)
        {
            m_Value = def;
        }

        protected override void SyncImpl()
        {
            // With no settings file, the current value and m_Exists are left unchanged.
            if (settingsFile != null)
                m_Exists = settingsFile.GetValue(m_Name, ref m_Value);
        }

        public string value
        {
            get
            {
                if (m_AutoUpdate || !m_Synced)
                    Sync();   
                return m_Value;
            }
            set
            {
                m_Value = value;
                if (settingsFile != null)
                    settingsFile.SetValue(m_Name, m_Value);
            }
        }

        public static implicit operator string (SavedString s) 
        {
            return s.value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
