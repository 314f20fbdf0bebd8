using System;
using System.Collections.Generic;

using ColossalFramework.IO;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// The registry of open packages and the owner of the asset state settings file, which holds the
    /// per-asset and per-subscription state. BootStrapper creates the one instance; the file is registered
    /// when it wakes, and until then the state reads its defaults.
    /// </summary>
    public class PackageManager : Singleton<PackageManager>
    {
        /// <summary>
        /// A package path that starts with this names a file in the platform's cloud.
        /// </summary>
        public const string kCloudIdentifier = "cloud://";

        private const string kAssetStateSettingsFile = "assetState";

        private static readonly List<Package> sPackages = new List<Package>();
        private static string sAssetStateSettingsFile;

        public static string assetStateSettingsFile
        {
            get { return sAssetStateSettingsFile; }
        }

        public static IEnumerable<Package> allPackages
        {
            get
            {
                lock (sPackages)
                {
                    return sPackages.ToArray();
                }
            }
        }

        private void Awake()
        {
            GameSettings.AddSettingsFile(new SettingsFile { systemFileName = kAssetStateSettingsFile });
            sAssetStateSettingsFile = kAssetStateSettingsFile;
        }

        public static void Add(Package package)
        {
            lock (sPackages)
            {
                if (!sPackages.Exists(p => ReferenceEquals(p, package)))
                {
                    sPackages.Add(package);
                }
            }
        }

        public static void RemoveFromIndex(Package package)
        {
            lock (sPackages)
            {
                sPackages.RemoveAll(p => ReferenceEquals(p, package));
            }
        }

        public static bool IsCloudPath(string path)
        {
            return path != null && path.StartsWith(kCloudIdentifier, StringComparison.Ordinal);
        }

        public static string GetCloudPath(string path)
        {
            return IsCloudPath(path) ? path.Substring(kCloudIdentifier.Length) : path;
        }

        /// <summary>
        /// The enabled state of an asset that has none stored: every asset starts enabled.
        /// </summary>
        public static bool GetEnabledDefault(Package.Asset asset)
        {
            return true;
        }
    }
}
