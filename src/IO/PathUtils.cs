using System.IO;

namespace ColossalFramework.IO
{
    public static class PathUtils
    {
        /// <summary>
        /// Turns a path written with '/' or '\' into one with the platform's directory separator.
        /// </summary>
        public static string MakePath(string path)
        {
            return path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
