namespace ColossalFramework
{
    /// <summary>
    /// A named entry of a registered settings file. The file is looked up by name when the entry is used, so
    /// an entry of a file that is not registered keeps its default in memory.
    /// </summary>
    public abstract class SavedValue
    {
        protected string m_Name;
        protected string m_FileName;
        protected bool m_AutoUpdate;
        protected bool m_Synced;
        protected bool m_Exists;

        protected SavedValue(string name, string fileName, bool autoUpdate)
        {
            m_Name = name;
            m_FileName = fileName;
            m_AutoUpdate = autoUpdate;
        }

        protected SettingsFile settingsFile
        {
            get { return GameSettings.FindSettingsFileByName(m_FileName); }
        }

        /// <summary>
        /// An entry counts as synced only once its file is registered, so it reads the file from then on.
        /// </summary>
        protected void Sync()
        {
            m_Synced = settingsFile != null;
            SyncImpl();
        }

        protected abstract void SyncImpl();
    }
}
