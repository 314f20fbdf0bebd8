namespace ColossalFramework.IO
{
    public static class PathEscaper
    {
        /// <summary>
        /// Characters a cloud file name may not hold: cloud names are flat, so both path separators
        /// are among them, with the characters that file systems reject in a name.
        /// </summary>
        public static readonly char[] kInvalidCloudChars = { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };
    }
}
