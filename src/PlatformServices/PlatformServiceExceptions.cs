namespace ColossalFramework.PlatformServices
{
    using System;

    public class PlatformServiceNotRunningException : Exception
    {
        public PlatformServiceNotRunningException()
        {
        }
    }

    public class PlatformServiceInitializationException : Exception
    {
        public PlatformServiceInitializationException()
        {
        }
    }

    /// <summary>
    /// Carries a message text; the other two exceptions take no message.
    /// </summary>
    public class PlatformServiceIOException : Exception
    {
        public PlatformServiceIOException(string str) : base(str)
        {
        }
    }
}
