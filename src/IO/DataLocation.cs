using System;
using System.IO;

namespace ColossalFramework.IO
{
    /// <summary>
    /// The folders the framework reads and writes: the application's own folder and the per-user local-data
    /// folder that holds the settings files.
    /// </summary>
    public static class DataLocation
    {
        static string s_LocalApplicationData;

        public static string applicationBase
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string localApplicationData
        {
            get
            {
                if (s_LocalApplicationData == null)
                    s_LocalApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ColossalFramework");
                return s_LocalApplicationData;
            }
            set { s_LocalApplicationData = value; }
        }

        public static void DisplayStatus()
        {
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Core, "Application base: " + applicationBase);
            CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Core, "Local application data: " + localApplicationData);
        }
    }
}
