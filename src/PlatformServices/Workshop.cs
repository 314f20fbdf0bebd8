/*
 * Passes workshop callbacks from inside the assembly to game code. Each internal Event method
 * raises its matching public event with the same arguments and does nothing when no handler is
 * attached. GetSubscribedItemPath is handled by the runtime's native side.
 */
namespace ColossalFramework.PlatformServices
{
    using System.Runtime.CompilerServices;

    public sealed class Workshop
    {
        /// <summary>
        /// ioError is passed to the handler exactly as the caller gave it, next to the result.
        /// </summary>
        public delegate void CreateItemHandler(CreateItemResult result, bool ioError);

        public delegate void SubmitItemUpdateHandler(SubmitItemUpdateResult result, bool ioError);

        public delegate void UGCDetailsHandler(UGCDetails result, bool ioError);

        /// <summary>
        /// subscribed is true for a new subscription and false for a removed one, so a single
        /// handler covers both changes.
        /// </summary>
        public delegate void WorkshopSubscriptionChangedHandler(PublishedFileId fileID, bool subscribed);

        public delegate void WorkshopItemInstalledHandler(PublishedFileId fileID);

        public event CreateItemHandler eventCreateItem;

        public event SubmitItemUpdateHandler eventSubmitItemUpdate;

        public event UGCDetailsHandler eventUGCRequestUGCDetailsCompleted;

        public event UGCDetailsHandler eventUGCQueryCompleted;

        public event WorkshopSubscriptionChangedHandler eventWorkshopSubscriptionChanged;

        public event WorkshopItemInstalledHandler eventWorkshopItemInstalled;

        /// <summary>
        /// The constructor is internal, so only this assembly can create the instance that these
        /// events are raised on.
        /// </summary>
        internal Workshop()
        {
        }

        /// <summary>
        /// The folder of a subscribed, installed item; empty or null when the item is not subscribed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern string GetSubscribedItemPath(PublishedFileId id);

        internal void EventCreateItemResult(CreateItemResult result, bool ioError)
        {
            if (eventCreateItem != null)
            {
                eventCreateItem(result, ioError);
            }
        }

        internal void EventSubmitItemUpdateResult(SubmitItemUpdateResult result, bool ioError)
        {
            if (eventSubmitItemUpdate != null)
            {
                eventSubmitItemUpdate(result, ioError);
            }
        }

        /// <summary>
        /// Details requests and queries share one handler type but have separate events, so a
        /// listener of one is not called for the other.
        /// </summary>
        internal void EventUGCRequestUGCDetailsCompleted(UGCDetails result, bool ioError)
        {
            if (eventUGCRequestUGCDetailsCompleted != null)
            {
                eventUGCRequestUGCDetailsCompleted(result, ioError);
            }
        }

        internal void EventUGCQueryCompleted(UGCDetails result, bool ioError)
        {
            if (eventUGCQueryCompleted != null)
            {
                eventUGCQueryCompleted(result, ioError);
            }
        }

        internal void EventWorkshopSubscriptionChanged(PublishedFileId fileID, bool subscribed)
        {
            if (eventWorkshopSubscriptionChanged != null)
            {
                eventWorkshopSubscriptionChanged(fileID, subscribed);
            }
        }

        internal void EventWorkshopItemInstalled(PublishedFileId fileID)
        {
            if (eventWorkshopItemInstalled != null)
            {
                eventWorkshopItemInstalled(fileID);
            }
        }
    }
}
