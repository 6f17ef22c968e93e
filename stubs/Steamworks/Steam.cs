// Stand-in for Steamworks.NET's SteamUGC, SteamUtils and SteamFriends and its CallResult<T>.
// Steam is not running here: there are no subscribed items, every workshop call fails and
// every call result reports k_EResultFail with an I/O failure.
using System.Collections.Generic;
using System.Reflection;

namespace Steamworks
{
    public static class SteamUGC
    {
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;

        public static uint GetItemState(PublishedFileId_t nPublishedFileID) => 0;

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = null;
            punTimeStamp = 0;
            return false;
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) => SteamAPICall_t.Invalid;

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) => UGCUpdateHandle_t.Invalid;

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => false;

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => false;

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => false;

        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => false;

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => false;

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => false;

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) => SteamAPICall_t.Invalid;
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => AppId_t.Invalid;
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
        }
    }

    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static readonly FieldInfo ResultField = typeof(T).GetField("m_eResult");

        private APIDispatchDelegate callback;

        private CallResult(APIDispatchDelegate func) => callback = func;

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        /// <summary>Waits for the given call; with no Steam, the call has failed, so the callback runs at once with a failure result.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                callback = func;
            object result = default(T);
            ResultField?.SetValue(result, EResult.k_EResultFail);
            // The callback runs before Set returns here; Steamworks.NET delivers it later, from
            // SteamAPI.RunCallbacks.
            callback?.Invoke((T)result, true);
        }
    }
}
