/*
 * A DateTime setting stored as round-trip text in a named settings file, read lazily and written
 * back on each set, in the same way as the other saved values.
 */
using System;
using System.Globalization;

namespace ColossalFramework
{
    public class SavedDateTime : SavedValue
    {
        DateTime m_Value;

        public SavedDateTime(string name, string fileName, DateTime def) :
            base(name, fileName, false)
        {
            m_Value = def;
        }

        public SavedDateTime(string name, string fileName, DateTime def, bool autoUpdate) :
            base(name, fileName, autoUpdate)
        {
            m_Value = def;
        }

        protected override void SyncImpl()
        {
            string text = null;
            DateTime parsed;
            // RoundtripKind gives the parsed value back its original UTC, local or unspecified
            // kind, matching the "o" text written below. Text that fails to parse leaves the value
            // as it was.
            if (settingsFile != null && settingsFile.GetValue(m_Name, ref text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsed))
            {
                m_Value = parsed;
                m_Exists = true;
            }
        }

        public DateTime value
        {
            get
            {
                // The same rule applies as for the other saved values: read every time with
                // autoUpdate, otherwise once after the file is registered.
                if (m_AutoUpdate || !m_Synced)
                    Sync();
                return m_Value;
            }
            set
            {
                m_Value = value;
                if (settingsFile != null)
                    settingsFile.SetValue(m_Name, m_Value.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        public static implicit operator DateTime (SavedDateTime s)
        {
            return s.value;
        }

        public override string ToString()
        {
            // This uses the current culture's format, unlike the stored text.
            return value.ToString();
        }
    }
}
