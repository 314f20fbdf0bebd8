namespace ColossalFramework.PlatformServices
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The platform's account id, passed to and from the native layer as its 64-bit value.
    /// </summary>
    public struct UserID
    {
        private ulong m_ID;

        public UserID(ulong id)
        {
            m_ID = id;
        }

        public ulong AsUInt64
        {
            get { return m_ID; }
        }
    }

    /// <summary>
    /// A user as the overlay and presence calls see them.
    /// </summary>
    public class Friend
    {
        private UserID m_UserID;

        public Friend(UserID id)
        {
            m_UserID = id;
        }
    }

    /// <summary>
    /// A workshop item's id. Zero is the invalid id.
    /// </summary>
    public struct PublishedFileId
    {
        public static readonly PublishedFileId invalid = new PublishedFileId(0);

        private ulong m_ID;

        public PublishedFileId(ulong id)
        {
            m_ID = id;
        }

        public ulong AsUInt64
        {
            get { return m_ID; }
        }

        public static bool operator ==(PublishedFileId a, PublishedFileId b)
        {
            return a.m_ID == b.m_ID;
        }

        public static bool operator !=(PublishedFileId a, PublishedFileId b)
        {
            return a.m_ID != b.m_ID;
        }

        public override bool Equals(object obj)
        {
            return obj is PublishedFileId && ((PublishedFileId)obj).m_ID == m_ID;
        }

        public override int GetHashCode()
        {
            return m_ID.GetHashCode();
        }
    }

    /// <summary>
    /// A handle the native layer hands out, for instance for an open cloud write stream. All bits
    /// set is the invalid handle.
    /// </summary>
    public struct UGCHandle
    {
        public static readonly UGCHandle invalid = new UGCHandle(ulong.MaxValue);

        private ulong m_Handle;

        private UGCHandle(ulong handle)
        {
            m_Handle = handle;
        }

        public static bool operator ==(UGCHandle a, UGCHandle b)
        {
            return a.m_Handle == b.m_Handle;
        }

        public static bool operator !=(UGCHandle a, UGCHandle b)
        {
            return a.m_Handle != b.m_Handle;
        }

        public override bool Equals(object obj)
        {
            return obj is UGCHandle && ((UGCHandle)obj).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle.GetHashCode();
        }
    }

    /// <summary>
    /// One registered achievement. The native layer creates it for its id and keeps its state.
    /// </summary>
    public sealed class Achievement
    {
        private string m_ID;

        private Achievement()
        {
        }

        public extern bool achieved { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern void Unlock();

        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern void Clear();
    }

    public struct RemoteStoragePublishFileResult
    {
    }

    public struct RemoteStorageFileShareResult
    {
    }

    public struct CreateItemResult
    {
    }

    public struct SubmitItemUpdateResult
    {
    }

    public struct UGCDetails
    {
    }

    public enum APIBackend
    {
        None,
        Steam,
        Rail
    }

    public enum PlatformType
    {
        None,
        Steam,
        Rail
    }

    public enum PersonaState
    {
        Offline,
        Online,
        Busy,
        Away,
        Snooze
    }

    [System.Flags]
    public enum PersonaChange
    {
        Name = 1,
        Status = 2
    }

    public enum Result
    {
        None,
        OK,
        Fail
    }

    /// <summary>
    /// The member name is what the overlay receives.
    /// </summary>
    public enum GameOverlayDialog
    {
        Friends,
        Community,
        Players,
        Settings,
        OfficialGameGroup,
        Stats,
        Achievements
    }

    /// <summary>
    /// The member name, lowercased, is what the overlay receives.
    /// </summary>
    public enum GameOverlayOption
    {
        Steamid,
        Chat,
        JoinTrade,
        Stats,
        Achievements
    }

    public enum OverlayToStoreFlag
    {
        None,
        AddToCart,
        AddToCartAndShow
    }

    public enum NotificationPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public enum GamepadTextInputMode
    {
        TextInputModeNormal,
        TextInputModeHidden
    }

    public enum GamepadTextInputLineMode
    {
        TextInputLineModeSingleLine,
        TextInputLineModeMultipleLines
    }

    public enum SteamControllerPad
    {
        Left,
        Right
    }

    public enum ControllerActionOrigin
    {
        None
    }
}
