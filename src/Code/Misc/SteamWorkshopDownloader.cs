/*
 * Collects the install folders of the Workshop items that the current Steam user subscribes to, so
 * the mod repository can load them. When Steam is not initialized it logs a warning and returns an
 * empty list, so callers never get null.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using Steamworks;

[Bind(
  Bind.From.New,
  Bind.As.Single, true
  )]
public class SteamWorkshopDownloader
{
  [NotNull] public List<string> GetSteamWorkshopMods()
  {
    var directories = new List<string>();

    if (!SteamManager.Initialized)
    {
      Debug.LogWarning("Steam not initialized, leaving.");
      return directories;
    }

    // The id buffer and the count passed to GetSubscribedItems are both 100, so at most 100
    // subscriptions are read.
    PublishedFileId_t[] ids = new PublishedFileId_t[100];
    uint num = SteamUGC.GetSubscribedItems(ids, 100);
    for (var m = 0; m < num; m++)
    {
      var itemState = SteamUGC.GetItemState(ids[m]);
      
      Debug.Log($"SteamUGC: ItemState {m} = {itemState}");
      
      var isInstalled = itemState & 4U;
      
      Debug.Log($"SteamUGC: installed = {isInstalled}");
      

      
      SteamUGC.GetItemInstallInfo(ids[m], out ulong punSizeOnDisk, out string folder, 1024U, out uint timeStamp);

      Debug.Log($"punSizeOnDisk = {punSizeOnDisk}");
      Debug.Log("folder = " + folder);
      Debug.Log($"timestamp = {timeStamp}");
      
      directories.Add(folder);
    }

    return directories;
  }
}
