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

        /// <summary>
        /// The path itself when free, else "name (n).ext" with the smallest n that is free.
        /// </summary>
        public static string MakeUniquePath(string path)
        {
            var unique = path;
            var directory = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            for (var i = 1; File.Exists(unique) || Directory.Exists(unique); i++)
            {
                unique = Path.Combine(directory, name + " (" + i + ")" + extension);
            }
            return unique;
        }
    }
}
