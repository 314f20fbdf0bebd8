/*
 * Keeps the one process-wide table of settings files, keyed by systemFileName. Registration and
 * lookup both lock the same dictionary, so SavedValue lookups can run on any thread.
 */
using System.Collections.Generic;

namespace ColossalFramework
{
    /// <summary>
    /// The registry of settings files by name; entries of a file that is not registered keep their defaults.
    /// </summary>
    public static class GameSettings
    {
        static readonly Dictionary<string, SettingsFile> s_SettingsFiles = new Dictionary<string, SettingsFile>();

        public static void AddSettingsFile(params SettingsFile[] settingsFiles)
        {
            lock (s_SettingsFiles)
            {
                foreach (SettingsFile settingsFile in settingsFiles)
                {
                    // The first file registered under a name wins and later ones are ignored, so
                    // registering the same file again is harmless.
                    if (!s_SettingsFiles.ContainsKey(settingsFile.systemFileName))
                        s_SettingsFiles.Add(settingsFile.systemFileName, settingsFile);
                }
            }
        }

        public static SettingsFile FindSettingsFileByName(string name)
        {
            // A null name returns null here, because the dictionary would throw on a null key.
            if (name == null)
                return null;
            lock (s_SettingsFiles)
            {
                SettingsFile settingsFile;
                // An unregistered name leaves settingsFile null, and callers take that as "keep
                // the default".
                s_SettingsFiles.TryGetValue(name, out settingsFile);
                return settingsFile;
            }
        }
    }
}
