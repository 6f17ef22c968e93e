/*
 * Publishes a local mod folder to the Steam Workshop and reports progress through a localized
 * label. SubmitMod looks for FileID.txt in the mod folder. Without that file, it asks Steam to
 * create a new community item, and OnCreated, run by the Steam call result, stores the new id in
 * the file; with it, the stored id is reused. Both paths end in UpdateMod, which fills an update
 * handle and submits it, and OnSubmitted then writes the final result to the label.
 */
using System;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using Steamworks;
using System.IO;
using System.Linq;


[Bind(
  Bind.From.New,
  Bind.As.Single, true
)]
public class SteamWorkshopUploader
{
  [Inject, NotNull] private Localization localization;

  public void SubmitMod([NotNull] UserModInfoCollection selectedMod, [NotNull] GameObject labelResult)
  {
    // labelResult is checked first because every later branch, including the Steam-not-initialized
    // one, writes to it.
    if (labelResult == null) throw new ArgumentNullException(nameof(labelResult));

    Debug.Log("SteamUGC: SubmitMod");
    if (!SteamManager.Initialized)
    {
      labelResult.UIText(localization.Get("UI.Modding.State.SteamNotInitialized"));
      Debug.LogWarning("SteamUGC: Steam not initialized, aborting.");
      
      return;
    }
    
    Debug.Log($"SteamUGC: SteamUtils.GetAppID() = {SteamUtils.GetAppID()}");
    
    // FileID.txt links a local mod to its Workshop item, and whether it exists decides between
    // creating a new item and updating an existing one.
    var idfile = Path.Combine(selectedMod.Directory, "FileID.txt");
    if(!File.Exists(idfile))
    {
      var apiCall = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
      // The lambda carries selectedMod and labelResult into OnCreated, since the Steam result
      // callback only supplies the result struct and an I/O failure flag.
      var res = CallResult<CreateItemResult_t>.Create((t, b) => OnCreated(t, b, selectedMod, labelResult));

      labelResult.UIText(localization.Get("UI.Modding.State.Submitting"));
      res.Set(apiCall);
      
      return;
    }

    var id = File.ReadAllText(idfile); // Steam ID
    
    // ulong.Parse throws if the file holds anything other than an unsigned number, and the
    // exception leaves SubmitMod before the label is set to Updating.
    var modID = new PublishedFileId_t(ulong.Parse(id));

    Debug.Log($"SteamUGC: Reusing id {modID}");
    
    labelResult.UIText(localization.Get("UI.Modding.State.Updating"));
    
    UpdateMod(selectedMod, modID, false, labelResult);
  }

  private void OnCreated(CreateItemResult_t createItemResultT, bool biofailure, [NotNull] UserModInfoCollection selectedMod, [NotNull] GameObject labelResult)
  {
    Debug.Log($"SteamUGC: Created! {biofailure}");
    Debug.Log($"SteamUGC: createItemResultT.m_eResult = {createItemResultT.m_eResult}");
    Debug.Log($"SteamUGC: selectedMod = {selectedMod}");

    // Only k_EResultOK counts as success; any other code is shown through the CreationFailed text
    // with the result name as its argument, and no id file is written.
    var ok = createItemResultT.m_eResult == EResult.k_EResultOK;
    
    Debug.Log($"SteamUGC: ok = {ok}");

    if (!ok)
    {
      labelResult.UIText(localization.Get("UI.Modding.State.CreationFailed", createItemResultT.m_eResult.ToString()));
      
      return;
    }

    var modID = createItemResultT.m_nPublishedFileId;

    Debug.Log($"SteamUGC: modID = {modID}");
    
    Debug.Log("SteamUGC: WriteID.");
    // Because the id is written before the update runs, a later SubmitMod call takes the update
    // path even if this first submission fails.
    File.WriteAllText(Path.Combine(selectedMod.Directory, "FileID.txt"), modID.m_PublishedFileId.ToString());

    var userNeedsToAcceptWorkshopLegalAgreement = createItemResultT.m_bUserNeedsToAcceptWorkshopLegalAgreement;
    
    Debug.Log($"userNeedsToAcceptWorkshopLegalAgreement = {userNeedsToAcceptWorkshopLegalAgreement}");

    UpdateMod(selectedMod, modID, true, labelResult);
  }
  

  private void UpdateMod([NotNull] UserModInfoCollection selectedMod, PublishedFileId_t modID, bool updateBaseinfo, [NotNull] GameObject labelResult)
  {
    Debug.Log("SteamUGC: Start update.");
    var updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), modID);

    // updateBaseinfo is true only when called from OnCreated, so resubmitting an existing item
    // leaves the title and description on the Workshop unchanged.
    if (updateBaseinfo)
    {
      Debug.Log("SteamUGC: SetItemTitle.");
      SteamUGC.SetItemTitle(updateHandle, selectedMod.modinfo.ModName);

      Debug.Log("SteamUGC: SetItemDesc.");
      SteamUGC.SetItemDescription(updateHandle, "Test description");
    }

    Debug.Log("SteamUGC: SetItemVisibility.");
    SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);

    var presetSteamTags = new[]
    {
      "Item",
      "Animal",
      "Gameplay",
      "Workshop",
      "Building",
      "Vehicle",
      "Terrain",
      "Diorama",
      "Other",
      "Farming",
      "Bundle"
    };

    // Intersect keeps only the mod tags that match a preset exactly (case-sensitive) and drops
    // duplicates; for example, Tags Animal, Cute, Animal give the item just Animal.
    var included = selectedMod.modinfo.Tags.Intersect(presetSteamTags).ToList();
    
    Debug.Log("SteamUGC: SetItemTags " + included.Cat());
    SteamUGC.SetItemTags(updateHandle, included);

    Debug.Log("SteamUGC: SetItemContent.");
    // The whole mod folder becomes the item content, including FileID.txt and any errors.txt
    // inside it.
    SteamUGC.SetItemContent(updateHandle, selectedMod.Directory);

    var thumbnail = Path.Combine(selectedMod.Directory, "thumbnail.png");

    Debug.Log($"SteamUGC: Thumbnail = {thumbnail} exist = {File.Exists(thumbnail)}.");
    if (File.Exists(thumbnail))
    {
      SteamUGC.SetItemPreview(updateHandle, thumbnail);
    }

    Debug.Log("SteamUGC: Submit.");
    var apiCall = SteamUGC.SubmitItemUpdate(updateHandle, "Update");
    var res = CallResult<SubmitItemUpdateResult_t>.Create();
    // Unlike the CreateItem path, the handler is passed to Set here, with labelResult captured in
    // the lambda.
    res.Set(apiCall, (t, b) => OnSubmitted(t, b, labelResult));

    
    // The overlay opens right after the submit call, before OnSubmitted has reported the result.
    var url = $"steam://url/CommunityFilePage/{modID}";
    Debug.Log($"SteamUGC: url = " + url);
    SteamFriends.ActivateGameOverlayToWebPage(url);
  }

  private void OnSubmitted(SubmitItemUpdateResult_t param, bool biofailure, [NotNull] GameObject labelResult)
  {
    Debug.Log("SteamUGC: OnSubmitted");
    Debug.Log($"SteamUGC: m_eResult = {param.m_eResult}");
    Debug.Log($"SteamUGC: biofailure = {biofailure}");

    if (param.m_eResult == EResult.k_EResultOK)
    {
      labelResult.UIText(localization.Get("UI.Modding.State.UpdateSuccess"));
    }
    else
    {
      // A failed update reuses the CreationFailed text, passing the result name.
      labelResult.UIText(localization.Get("UI.Modding.State.CreationFailed", param.m_eResult.ToString()));
    }
  }
}
