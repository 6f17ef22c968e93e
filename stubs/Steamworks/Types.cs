// Stand-in for Steamworks.NET's handle, result and enum types that the workshop code uses.
namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
    }

    /// <summary>
    /// Unlike Steamworks.NET, these handle structs have no == or != operators and no explicit
    /// conversions.
    /// </summary>
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;

        public AppId_t(uint value) => m_AppId = value;
        public override string ToString() => m_AppId.ToString();
    }

    /// <summary>
    /// There is no Invalid value here, unlike Steamworks.NET, where it is zero.
    /// </summary>
    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value) => m_PublishedFileId = value;
        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct UGCUpdateHandle_t
    {
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(ulong.MaxValue);
        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value) => m_UGCUpdateHandle = value;
        public override string ToString() => m_UGCUpdateHandle.ToString();
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value) => m_SteamAPICall = value;
        public override string ToString() => m_SteamAPICall.ToString();
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
    }
}
