/*
 * Exposes a host platform's services to managed code through one static class. Most queries and
 * commands are extern InternalCall members whose bodies live in the runtime host. The managed part
 * keeps a force-quit flag, four service objects and nine multicast event fields. Notifications
 * come in through the internal Trigger methods. These either invoke the matching event's
 * subscribers or hand off to the Achievements, Cloud, Stats or Workshop instance that owns that
 * kind of notification. Subscriptions are added and removed with compare-and-swap loops, and
 * RemoveAllEventHandlers empties every event at once, after which subscribers must attach again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ColossalFramework.PlatformServices
{
    public static class PlatformService
    {
        public static bool isEpic = false;
        /// <summary>
        /// Created during type initialization and never reassigned in this class, so the
        /// achievements getter always returns this one instance. It is built with a parameterless
        /// new, so its type is not a delegate, and RemoveAllEventHandlers leaves it alone.
        /// </summary>
        private static Achievements m_Achievements = new Achievements();

        /// <summary>
        /// Follows the same single-instance rule as m_Achievements; the cloud Trigger methods below
        /// all forward to this object.
        /// </summary>
        private static Cloud m_Cloud = new Cloud();

        /// <summary>
        /// Starts false and only SetQuitState writes it, always with true, so once raised nothing
        /// in this class lowers it again.
        /// </summary>
        private static bool m_IsForceQuitting;

        /// <summary>
        /// The single Stats instance; both the stats getter and TriggerRefreshStatsEvent use it.
        /// </summary>
        private static Stats m_Stats = new Stats();

        /// <summary>
        /// The single Workshop instance that the workshop getter returns and the workshop Trigger
        /// methods forward to.
        /// </summary>
        private static Workshop m_Workshop = new Workshop();

        /// <summary>
        /// Backing store for eventPlatformServiceInit: it holds the combined invocation list, or
        /// null when nobody is subscribed. The other m_Event fields below follow the same rule for
        /// their own events.
        /// </summary>
        private static PlatformService.PlatformServicesInitHandler m_EventPlatformServiceInit;

        private static PlatformService.PlatformServicesShutdownHandler m_EventPlatformServiceShutdown;

        private static PlatformService.PersonaStateChangeHandler m_EventPersonaStateChange;

        private static PlatformService.AuthTicketReceivedHandler m_EventAuthTicketReceived;

        private static PlatformService.GameOverlayActivatedHandler m_EventGameOverlayActivated;

        private static PlatformService.GameServerChangeRequestedHandler m_EventGameServerChangeRequested;

        private static PlatformService.GameLobbyJoinRequestedHandler m_EventGameLobbyJoinRequested;

        private static PlatformService.SteamGamepadInputDismissedHandler m_EventSteamGamepadInputDismissed;

        private static PlatformService.SteamControllerInitHandler m_EventSteamControllerInit;

        /// <summary>
        /// Each extern getter is marked InternalCall, so every read calls into the runtime host for
        /// a fresh value and nothing is cached on the managed side.
        /// </summary>
        public static extern APIBackend apiBackend { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        public static extern PlatformType platformType { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        public static extern bool active { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        public static extern bool loggedOn { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        public static extern UserID userID { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// ActivateGameOverlayToStore(flag) reads this value at call time, not desiredAppID.
        /// </summary>
        public static extern uint appID { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// Unlike the other extern properties, this one also has an InternalCall setter, so an
        /// assignment passes the new name straight to the host.
        /// </summary>
        public static extern string personaName { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }

        public static extern PersonaState personaState { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// The game sets it before BootStrapper.Boot, which opens the session with it. appID is what
        /// the native layer reports, so the two can differ.
        /// </summary>
        public static uint desiredAppID { get; set; }

        /// <summary>
        /// Controller actions are named by string in the Register and Activate calls, but are read
        /// back by integer index in the Get*Action calls below. The managed side keeps no table
        /// between the two.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void ActivateActionSet(string actionSet);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void RegisterDigitalInput(string actionName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void RegisterAnalogInput(string actionName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool ShowGamepadTextInput(GamepadTextInputMode inputMode,
            GamepadTextInputLineMode lineInputMode, string text, int charMax, string defaultText);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string GetGamepadTextInput();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void TriggerHapticPulse(SteamControllerPad eTargetPad, ushort usDurationMicroSec);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool GetDigitalAction(int idx);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool GetDigitalActionDown(int idx);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool GetDigitalActionUp(int idx);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern float GetAnalogActionX(int idx);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern float GetAnalogActionY(int idx);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern ControllerActionOrigin[] GetDigitalGlyphsAction(int actionIdx);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool IsControllerConnected();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool IsDLCStateReady();

        /// <summary>
        /// Internal, so code outside this assembly cannot start the host session directly. It takes
        /// the app ID as a parameter rather than reading desiredAppID itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern bool Initialize(uint appID);

        /// <summary>
        /// Counterpart of Initialize; it is also internal.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern void Release();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void RunCallbacks();

        /// <summary>
        /// Raises the force-quit flag. Calling it again has no further effect, and no member here
        /// clears the flag.
        /// </summary>
        public static void SetQuitState()
        {
            m_IsForceQuitting = true;
        }

        /// <summary>
        /// Returns true from the first SetQuitState call onward, and false before it.
        /// </summary>
        public static bool IsForceQuitting()
        {
            return m_IsForceQuitting;
        }

        /// <summary>
        /// Takes the raw dialog string. Outside code reaches it only through the GameOverlayDialog
        /// overload further down, which passes the enum member's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern void ActivateGameOverlay(string dialog);

        /// <summary>
        /// String form of the call, kept internal. The public GameOverlayOption overload lowercases
        /// the enum name before calling it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        internal static extern void ActivateGameOverlayToUser(string option, Friend friend);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void ActivateGameOverlayToWebPage(string url);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void ActivateGameOverlayToWorkshopItem(PublishedFileId id);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void ActivateGameOverlayToStore(uint appID, OverlayToStoreFlag flag);

        /// <summary>
        /// Fills in the app ID from the appID property at call time. The store page opened is
        /// therefore the one for the ID the host reports, which may differ from desiredAppID.
        /// </summary>
        public static void ActivateGameOverlayToStore(OverlayToStoreFlag flag)
        {
            ActivateGameOverlayToStore(appID, flag);
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool IsOverlayEnabled();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetOverlayNotificationPosition(
            NotificationPosition notificationPosition);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool IsDlcInstalled(uint appid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool IsAppOwned(uint appid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool IsDlcAvailable(uint appid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern int GetDlcCount();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string DirtyWordsFilter(string words, bool replaceSensitive);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetRichPresence(string message);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetRichPresenceVisibility(bool visible);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern uint GetEarliestPurchaseUnixTime(uint appid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string GetPlatformLanguageOverride();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void RegisterDlcIdMapping(uint appID, string tag);

        /// <summary>
        /// Registers each pair with its own extern call, in the dictionary's enumeration order. An
        /// empty map makes no calls. A null map throws NullReferenceException at the foreach before
        /// anything is registered. Keys are unique, so no app ID is registered twice by one call.
        /// </summary>
        public static void RegisterDlcIdMapping(Dictionary<uint, string> map)
        {
            foreach (var keyValuePair in map)
            {
                RegisterDlcIdMapping(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// Detaches every subscriber from every event by writing null straight into each static
        /// delegate-typed field, bypassing the remove accessors. Afterwards each Trigger method
        /// sees null and does nothing until a handler subscribes again. The four service objects
        /// are not delegates and are untouched.
        /// </summary>
        internal static void RemoveAllEventHandlers()
        {
            // IsAssignableFrom with typeof(Delegate) matches all the nested handler types, since
            // every delegate type derives from Delegate. ToArray fixes the list of fields before
            // the loop writes any of them.
            foreach (var fieldInfo in (from f in ReflectionExtensions.GetAllFields(typeof(PlatformService))
                                       where typeof(Delegate).IsAssignableFrom(f.FieldType)
                                       select f).ToArray())
            {
                // The first argument is null because the fields are static. The second is the same
                // null a field holds when it has no subscribers.
                fieldInfo.SetValue(null, null);
            }
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern uint RequestAuthTicket();

        /// <summary>
        /// Builds a new Friend from userID on every read, so each access queries the host again.
        /// </summary>
        public static Friend user
        {
            get
            {
                return new Friend(PlatformService.userID);
            }
        }

        /// <summary>
        /// Adds a handler without taking a lock. The accessor reads the current list, combines the
        /// new handler onto it, and then CompareExchange installs the result only if the field
        /// still holds what was read. Example: thread A reads null, thread B installs h1, so A's
        /// swap fails and returns h1. A then retries by combining onto h1, and both handlers are
        /// kept.
        /// </summary>
        public static event PlatformService.PlatformServicesInitHandler eventPlatformServiceInit
        {
            add
            {
                // The field is read once here. Each later pass starts from the value the failed
                // CompareExchange returned, not from a fresh read.
                PlatformService.PlatformServicesInitHandler current = m_EventPlatformServiceInit;
                PlatformService.PlatformServicesInitHandler previous;
                do
                {
                    previous = current;
                    // Combining with a null value returns previous unchanged, so subscribing null
                    // leaves the list as it was. Adding the same handler twice stores it twice,
                    // and it then runs twice per trigger.
                    var updated =
                        (PlatformService.PlatformServicesInitHandler)
                        Delegate.Combine(previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventPlatformServiceInit, 
                            updated, previous);
                } while (current != previous);
            }
            // Removal runs the same retry loop with Delegate.Remove, which drops the last
            // occurrence of value. A handler that was never added leaves the list unchanged.
            // Removing the only handler leaves null, which the trigger treats as no subscribers.
            remove
            {
                PlatformService.PlatformServicesInitHandler current = m_EventPlatformServiceInit;
                PlatformService.PlatformServicesInitHandler previous;
                do
                {
                    previous = current;
                    var updated = (PlatformService.PlatformServicesInitHandler)Delegate.Remove(
                        previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventPlatformServiceInit, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap subscription as eventPlatformServiceInit, against
        /// m_EventPlatformServiceShutdown.
        /// </summary>
        public static event PlatformService.PlatformServicesShutdownHandler eventPlatformServiceShutdown
        {
            add
            {
                PlatformService.PlatformServicesShutdownHandler current = m_EventPlatformServiceShutdown;
                PlatformService.PlatformServicesShutdownHandler previous;
                do
                {
                    previous = current;
                    var updated = (PlatformService.PlatformServicesShutdownHandler)Delegate.Combine(
                        previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventPlatformServiceShutdown, updated,
                            previous);
                } while (current != previous);
            }
            // Dropping the last shutdown handler resets the field to null, so
            // TriggerPlatformServiceShutdownEvent becomes a no-op.
            remove
            {
                PlatformService.PlatformServicesShutdownHandler current = m_EventPlatformServiceShutdown;
                PlatformService.PlatformServicesShutdownHandler previous;
                do
                {
                    previous = current;
                    var updated = (PlatformService.PlatformServicesShutdownHandler)Delegate.Remove(
                        previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventPlatformServiceShutdown, updated,
                            previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Its handlers receive the UserID and PersonaChange flags exactly as passed to
        /// TriggerPersonaStateChangeEvent.
        /// </summary>
        public static event PlatformService.PersonaStateChangeHandler eventPersonaStateChange
        {
            add
            {
                PlatformService.PersonaStateChangeHandler current = m_EventPersonaStateChange;
                PlatformService.PersonaStateChangeHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.PersonaStateChangeHandler)Delegate.Combine(previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventPersonaStateChange, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.PersonaStateChangeHandler current = m_EventPersonaStateChange;
                PlatformService.PersonaStateChangeHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.PersonaStateChangeHandler)Delegate.Remove(previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventPersonaStateChange, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Uses the same lock-free add and remove pattern; its handlers get result, ticket and
        /// handle in that order.
        /// </summary>
        public static event PlatformService.AuthTicketReceivedHandler eventAuthTicketReceived
        {
            add
            {
                PlatformService.AuthTicketReceivedHandler current = m_EventAuthTicketReceived;
                PlatformService.AuthTicketReceivedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.AuthTicketReceivedHandler)Delegate.Combine(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventAuthTicketReceived, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.AuthTicketReceivedHandler current = m_EventAuthTicketReceived;
                PlatformService.AuthTicketReceivedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.AuthTicketReceivedHandler)Delegate.Remove(previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventAuthTicketReceived, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Subscribers learn the overlay's state only through the bool argument each trigger
        /// passes.
        /// </summary>
        public static event PlatformService.GameOverlayActivatedHandler eventGameOverlayActivated
        {
            add
            {
                PlatformService.GameOverlayActivatedHandler current = m_EventGameOverlayActivated;
                PlatformService.GameOverlayActivatedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.GameOverlayActivatedHandler)Delegate.Combine(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventGameOverlayActivated, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.GameOverlayActivatedHandler current = m_EventGameOverlayActivated;
                PlatformService.GameOverlayActivatedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.GameOverlayActivatedHandler)Delegate.Remove(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventGameOverlayActivated, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Handlers added here run on whatever thread calls TriggerGameServerChangeRequestedEvent.
        /// </summary>
        public static event PlatformService.GameServerChangeRequestedHandler eventGameServerChangeRequested
        {
            add
            {
                PlatformService.GameServerChangeRequestedHandler current = m_EventGameServerChangeRequested;
                PlatformService.GameServerChangeRequestedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.GameServerChangeRequestedHandler)Delegate.Combine(
                            previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventGameServerChangeRequested, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.GameServerChangeRequestedHandler current = m_EventGameServerChangeRequested;
                PlatformService.GameServerChangeRequestedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.GameServerChangeRequestedHandler)Delegate.Remove(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventGameServerChangeRequested, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap accessors as the other events, keyed to
        /// m_EventGameLobbyJoinRequested.
        /// </summary>
        public static event PlatformService.GameLobbyJoinRequestedHandler eventGameLobbyJoinRequested
        {
            add
            {
                PlatformService.GameLobbyJoinRequestedHandler current = m_EventGameLobbyJoinRequested;
                PlatformService.GameLobbyJoinRequestedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.GameLobbyJoinRequestedHandler)Delegate.Combine(
                            previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventGameLobbyJoinRequested, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.GameLobbyJoinRequestedHandler current = m_EventGameLobbyJoinRequested;
                PlatformService.GameLobbyJoinRequestedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.GameLobbyJoinRequestedHandler)Delegate.Remove(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventGameLobbyJoinRequested, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Invokes the subscribers synchronously on the calling thread, in the order they
        /// subscribed. With no subscribers, the null check makes the call do nothing. If a handler
        /// throws, the handlers after it in the list do not run, and the exception reaches whoever
        /// called the trigger.
        /// </summary>
        internal static void TriggerPlatformServiceInitEvent()
        {
            if (m_EventPlatformServiceInit != null)
            {
                m_EventPlatformServiceInit();
            }
        }

        /// <summary>
        /// Shutdown handlers run one at a time, each to completion before the next starts.
        /// </summary>
        internal static void TriggerPlatformServiceShutdownEvent()
        {
            if (m_EventPlatformServiceShutdown != null)
            {
                m_EventPlatformServiceShutdown();
            }
        }

        /// <summary>
        /// Forwards id and flags untouched, with no filtering by user, so every subscriber sees
        /// changes for any UserID the caller reports.
        /// </summary>
        internal static void TriggerPersonaStateChangeEvent(UserID id, PersonaChange flags)
        {
            if (m_EventPersonaStateChange != null)
            {
                m_EventPersonaStateChange(id, flags);
            }
        }

        /// <summary>
        /// Inside this method, active is the parameter, which shadows the extern active property of
        /// the same name.
        /// </summary>
        internal static void TriggerGameOverlayActivatedEvent(bool active)
        {
            if (m_EventGameOverlayActivated != null)
            {
                m_EventGameOverlayActivated(active);
            }
        }

        /// <summary>
        /// server and password are passed through as given; nothing here checks them for null or
        /// empty.
        /// </summary>
        internal static void TriggerGameServerChangeRequestedEvent(string server, string password)
        {
            if (m_EventGameServerChangeRequested != null)
            {
                m_EventGameServerChangeRequested(server, password);
            }
        }

        /// <summary>
        /// Both IDs are ulong values, forwarded unchanged to every subscriber.
        /// </summary>
        internal static void TriggerGameLobbyJoinRequestedEvent(ulong lobbyID, ulong friendInviteID)
        {
            if (m_EventGameLobbyJoinRequested != null)
            {
                m_EventGameLobbyJoinRequested(lobbyID, friendInviteID);
            }
        }

        /// <summary>
        /// Passes result, ticket and handle through in the order the AuthTicketReceivedHandler
        /// signature declares.
        /// </summary>
        internal static void TriggerAuthTicketReceivedEvent(Result result, string ticket, uint handle)
        {
            if (m_EventAuthTicketReceived != null)
            {
                m_EventAuthTicketReceived(result, ticket, handle);
            }
        }

        /// <summary>
        /// Passes the enum member's name exactly as written, casing included. A value outside the
        /// enum's defined members would arrive as its number in digits, since that is what
        /// Enum.ToString produces.
        /// </summary>
        public static void ActivateGameOverlay(GameOverlayDialog dialog)
        {
            ActivateGameOverlay(dialog.ToString());
        }

        /// <summary>
        /// Lowercases the member name before calling the internal overload. For example, a member
        /// named AbcDef would be sent as "abcdef". ToLower here uses the current culture.
        /// </summary>
        public static void ActivateGameOverlayToUser(GameOverlayOption option, Friend friend)
        {
            ActivateGameOverlayToUser(option.ToString().ToLower(), friend);
        }

        /// <summary>
        /// Has no setter, so callers always get the instance created in m_Achievements'
        /// initializer.
        /// </summary>
        public static Achievements achievements
        {
            get { return m_Achievements; }
        }

        /// <summary>
        /// No event field or null check here: the notification goes straight to the shared
        /// Achievements instance, and that object decides what happens next.
        /// </summary>
        internal static void TriggerRefreshAchievementsEvent()
        {
            m_Achievements.EventRefresh();
        }

        /// <summary>
        /// Always returns the one Cloud instance that the cloud Trigger methods below forward to.
        /// </summary>
        public static Cloud cloud
        {
            get { return m_Cloud; }
        }

        /// <summary>
        /// Cloud results carry an ioError flag alongside the result object. Both are passed on as
        /// given, for the Cloud instance to interpret.
        /// </summary>
        internal static void TriggerRemoteStoragePublishFileResultEvent(RemoteStoragePublishFileResult result,
            bool ioError)
        {
            m_Cloud.EventRemoteStoragePublishFileResult(result, ioError);
        }

        internal static void TriggerRemoteStorageFileShareResultEvent(RemoteStorageFileShareResult result, bool ioError)
        {
            m_Cloud.EventRemoteStorageFileShareResult(result, ioError);
        }

        internal static void TriggerCloudIOEvent()
        {
            m_Cloud.EventCloudIO();
        }

        /// <summary>
        /// The file name is forwarded as given, with no path or null handling here.
        /// </summary>
        internal static void TriggerCloudFileCreatedEvent(string fileName)
        {
            m_Cloud.EventCloudFileCreated(fileName);
        }

        internal static void TriggerCloudFileDeletedEvent(string fileName)
        {
            m_Cloud.EventCloudFileDeleted(fileName);
        }

        /// <summary>
        /// Like the cloud notifications, workshop notifications go to the single instance the
        /// workshop property returns. A caller holding that instance therefore holds the object
        /// that receives them.
        /// </summary>
        internal static void TriggerCreateItemResultEvent(CreateItemResult result, bool ioError)
        {
            m_Workshop.EventCreateItemResult(result, ioError);
        }

        internal static void TriggerSubmitItemUpdateResultEvent(SubmitItemUpdateResult result, bool ioError)
        {
            m_Workshop.EventSubmitItemUpdateResult(result, ioError);
        }

        /// <summary>
        /// This method and the query trigger below both carry a UGCDetails value, but they reach
        /// different Workshop methods, so the receiver can tell the two kinds of completion apart.
        /// </summary>
        internal static void TriggerUGCRequestUGCDetailsCompleted(UGCDetails result, bool ioError)
        {
            m_Workshop.EventUGCRequestUGCDetailsCompleted(result, ioError);
        }

        internal static void TriggerUGCQueryCompleted(UGCDetails result, bool ioError)
        {
            m_Workshop.EventUGCQueryCompleted(result, ioError);
        }

        /// <summary>
        /// The subscribed flag is passed on without interpretation.
        /// </summary>
        internal static void TriggerWorkshopSubscriptionChanged(PublishedFileId fileID, bool subscribed)
        {
            m_Workshop.EventWorkshopSubscriptionChanged(fileID, subscribed);
        }

        internal static void TriggerWorkshopItemInstalled(PublishedFileId fileID)
        {
            m_Workshop.EventWorkshopItemInstalled(fileID);
        }

        /// <summary>
        /// Returns the same Stats instance that TriggerRefreshStatsEvent refreshes.
        /// </summary>
        public static Stats stats
        {
            get { return m_Stats; }
        }

        internal static void TriggerRefreshStatsEvent()
        {
            m_Stats.EventRefresh();
        }

        public static Workshop workshop
        {
            get { return m_Workshop; }
        }

        /// <summary>
        /// Uses the same compare-and-swap accessors as the earlier events, against
        /// m_EventSteamGamepadInputDismissed.
        /// </summary>
        public static event PlatformService.SteamGamepadInputDismissedHandler eventSteamGamepadInputDismissed
        {
            add
            {
                PlatformService.SteamGamepadInputDismissedHandler current = m_EventSteamGamepadInputDismissed;
                PlatformService.SteamGamepadInputDismissedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.SteamGamepadInputDismissedHandler)Delegate.Combine(
                            previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventSteamGamepadInputDismissed, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.SteamGamepadInputDismissedHandler current = m_EventSteamGamepadInputDismissed;
                PlatformService.SteamGamepadInputDismissedHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.SteamGamepadInputDismissedHandler)Delegate.Remove(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventSteamGamepadInputDismissed, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// The text argument goes to subscribers unchanged, null included.
        /// </summary>
        internal static void TriggerGamepadInputDismissedEvent(string text)
        {
            if (m_EventSteamGamepadInputDismissed != null)
            {
                m_EventSteamGamepadInputDismissed(text);
            }
        }

        /// <summary>
        /// Subscriptions go through the same lock-free loop. RemoveAllEventHandlers clears this
        /// event along with the other eight.
        /// </summary>
        public static event PlatformService.SteamControllerInitHandler eventSteamControllerInit
        {
            add
            {
                PlatformService.SteamControllerInitHandler current = m_EventSteamControllerInit;
                PlatformService.SteamControllerInitHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.SteamControllerInitHandler)Delegate.Combine(previous,
                            value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventSteamControllerInit, updated, previous);
                } while (current != previous);
            }
            remove
            {
                PlatformService.SteamControllerInitHandler current = m_EventSteamControllerInit;
                PlatformService.SteamControllerInitHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (PlatformService.SteamControllerInitHandler)Delegate.Remove(previous, value);
                    current =
                        System.Threading.Interlocked.CompareExchange(ref m_EventSteamControllerInit, updated, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Takes no arguments, so subscribers learn only that the notification happened.
        /// </summary>
        internal static void TriggerSteamControllerInitEvent()
        {
            if (m_EventSteamControllerInit != null)
            {
                m_EventSteamControllerInit();
            }
        }

        /// <summary>
        /// Each Trigger method's parameter list matches its handler delegate one for one, so a
        /// signature change here must also be made in the matching trigger.
        /// </summary>
        public delegate void AuthTicketReceivedHandler(Result result, string ticket, uint handle);

        public delegate void GameLobbyJoinRequestedHandler(ulong lobbyID, ulong friendInviteID);

        public delegate void GameOverlayActivatedHandler(bool active);

        public delegate void GameServerChangeRequestedHandler(string server, string password);

        public delegate void PersonaStateChangeHandler(UserID id, PersonaChange flags);

        /// <summary>
        /// Three of the handler types take no arguments, so their triggers pass nothing along.
        /// </summary>
        public delegate void PlatformServicesInitHandler();

        public delegate void PlatformServicesShutdownHandler();

        public delegate void SteamControllerInitHandler();

        public delegate void SteamGamepadInputDismissedHandler(string text);
    }
}
