/*
 * Lets game code subscribe to a stats refresh, which the internal EventRefresh raises only when a
 * handler is attached.
 */
namespace ColossalFramework.PlatformServices
{
    public sealed class Stats
    {
        public delegate void RefreshHandler();

        public event RefreshHandler eventRefresh;

        internal Stats()
        {
        }

        internal void EventRefresh()
        {
            if (eventRefresh != null)
            {
                eventRefresh();
            }
        }
    }
}
