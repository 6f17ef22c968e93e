/*
 * Finds mod folders at startup and feeds their contents into the game's repositories. Init runs
 * FindMods and then LoadMods, unless the game is in demo mode or was started with the exact
 * argument disablemods. FindMods builds one entry per folder, and LoadMods walks those entries by
 * priority, loading each content subfolder through the generic helpers. Errors are stored on the
 * mod entry instead of stopping the whole load.
 */
using Zenject;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.CrashReportHandler;

[Bind(
  Bind.From.New,
  Bind.As.Single, false,
  null, null, 63, true
  )]
public class UserModRepo : List<UserModInfoCollection>
{
  [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
  [Inject, NotNull] private DioramaRepo dioramaRepo;
  [Inject, NotNull] private XMLReflectionReader reader;
  [Inject, NotNull] private PathLibrary pathLibrary;
  [Inject, NotNull] private DiContainer container;
  [Inject, NotNull] private DataRepo dataRepo;
  [Inject, NotNull] private MapModifierRepo mapModifierRepo;
  [Inject, NotNull] private ScenarioRepo scenarioRepo;
  [Inject, NotNull] private LocalizationRepo localization;
  [Inject, NotNull] private AudioClipRepo audioClipRepo;
  [Inject, NotNull] private NeedRepo needRepo;
  [Inject, NotNull] private TaskGroupRepo taskGroupRepo;
  [Inject, NotNull] private SteamWorkshopDownloader steamWorkshopDownloader;
  /// <summary>
  /// Holds the folder name of every mod that was found, set by FindMods whether or not the mod
  /// loads.
  /// </summary>
  public List<string> ActiveMods;


  [Inject]
  void Init()
  {
    if (DemoState.DEMO) return;

    if (Environment.GetCommandLineArgs().Contains("disablemods"))
    {
      return;
    }

    FindMods();
    LoadMods();
  }

  private void LoadMods()
  {
    CrashReportHandler.SetUserMetadata("ModsUsed", "No");

    // acm grows by each mod's ToString plus a space, so two mods give Mod A Mod B with a trailing
    // space, and it is pushed to the crash reporter on every pass.
    var acm = "";

    // Entries whose info failed to parse get a null key, which sorts ahead of any set priority,
    // and they still go through loading.
    foreach (var umic in this.OrderBy(e => e?.modinfo?.Priority))
    {
      if (umic == null) throw new NullReferenceException(nameof(umic));
      
      acm += umic + " ";
      
      try
      {
        CrashReportHandler.SetUserMetadata("ModsUsed", $"Yes");
        CrashReportHandler.SetUserMetadata("ModsInUse", acm);
      }
      catch (Exception e)
      {
        Debug.LogError($"Error setting crash reporter data: {e}");
      }
      
      Debug.Log("umic.Directory = " + umic.Directory);

      // One try covers all content kinds. An exception escaping a helper (LoadComponent and
      // LoadLocalizations have no catch of their own) skips the rest of that mod but not the other
      // mods.
      try
      {
        Debug.Log($"Loading mod {umic}");

        Load<ObjectType>(umic.Directory, umic, "objects", ot =>
        {
          if (ot == null) throw new NullReferenceException(nameof(ot));
          
          objectTypeRepo.Add(ot, true, umic.Directory);
          ot.mod = umic;
        });

        Load<AudioClipInfoCollection>(umic.Directory, umic, "audio", ot =>
        {
          audioClipRepo.AddToRepo(ot, true);
        });
        Load<DioramaInfo>(umic.Directory, umic, "dioramas", d => dioramaRepo.Add(d));
        Load<MapModifierInfo>(umic.Directory, umic, "mapmodifiers", d => mapModifierRepo.AddToRepo(d.NN("?")));

        Load<ScenarioInfoCollection>(umic.Directory, umic, "scenarios", d => scenarioRepo.Add(d.NN("?")));

        Load<DataInfo>(umic.Directory, umic, "data", dataRepo.Add);

        LoadComponent<NeedType>(umic.Directory, umic, "needs", (comp, name) => { needRepo.Mod(comp, name); });
        LoadComponent<TaskGroupInfo>(umic.Directory, umic, "taskgroups",
          (comp, name) => { taskGroupRepo.Mod(comp, name); });

        LoadLocalizations(umic.Directory, umic);
      }
      catch (Exception e)
      {
        Debug.LogError($"{e}");
        umic.LogError($"{e}");
      }
    }
    
    // Runs once, after every entry has been processed.
    dataRepo.ProcessAfterModsAreLoaded();
  }

  private void FindMods()
  {
    var paths = GetModDirectories();

    ActiveMods = paths.Select(d => Path.GetFileName(d.dir)).ToList();

    foreach (var dir in paths)
    {
      Debug.Log("dir.dir = " + dir.dir);

      // The entry is added and given its folder before parsing, so a mod with a missing or broken
      // ModInfo.xml still appears in the list. Its ErrorMessages is set directly, so no errors.txt
      // is written on this path.
      var info = container.Instantiate<UserModInfoCollection>();
      Add(info);
      info.Directory = dir.dir;

      try
      {
        var modFile = Path.Combine(dir.dir, "ModInfo.xml");

        if (!File.Exists(modFile)) throw new Exception("ModInfo.xml not found");

        var comps = reader.XMLToComponentList(modFile);

        // Localization components in ModInfo.xml are registered before Init, so they stay
        // registered even if Init rejects the mod.
        foreach (var localizationInfo in comps.OfType<LocalizationInfo>())
        {
          localization.ParseLocalizationInfo(localizationInfo, info);
        }
        
        info.Init(comps, dir.own);
      }
      catch (Exception e)
      {
        info.ErrorMessages = $"{e}";
      }
    }
  }

  [NotNull]
  private List<(string dir, bool own)> GetModDirectories()
  {
    var paths = new List<(string dir, bool own)>();
    
    if(Directory.Exists(pathLibrary.ModBase))
      paths.AddRange(Directory.GetDirectories(pathLibrary.ModBase).Select(e => (e, true)));

    Debug.Log($"Mods loaded (MyMods) = {paths.Count}");
    
    paths.AddRange(steamWorkshopDownloader.GetSteamWorkshopMods().Select(e => (e, false)));
    
    Debug.Log($"Mods loaded (MyMods+Steam) = {paths.Count}");
    
    return paths;
  }

  private void Load<T>([NotNull] string dir, [NotNull] UserModInfoCollection umic,
    [NotNull] string suffix,
    [NotNull] Action<T> OnFinish) where T : InfoCollection
  {
    var objectDir = Path.Combine(dir, suffix);
    
    if (Directory.Exists(objectDir))
    {
      foreach (var d in Directory.GetDirectories(objectDir))
      {
        // Each item is a folder holding an XML file of the same name, so objects/Cow is read from
        // objects/Cow/Cow.xml. The path without .xml and the folder name are passed when creating
        // T.
        var dirname = (d.Split(Path.DirectorySeparatorChar).Last().NN("dirname"));
        var dx = Path.Combine(d, dirname);
        try
        {
          var info = container.InstantiateParams<T>(dx, dirname);
          info.Init(reader.XMLToComponentList(dx + ".xml"));
          
          OnFinish(info);
          // The name is recorded only after OnFinish succeeds; a failing item is logged on the
          // mod, and the loop moves on to the next folder.
          umic.thingsAdded.Add(dirname);
        }
        catch (Exception e)
        {
          Debug.LogError("Error loading mod " + dx + ": " + e);
          umic.LogError("Error loading mod " + dx + ": " + e);
        }
      }
    }
  }

  private void LoadComponent<T>([NotNull] string dir, [NotNull] UserModInfoCollection umic,
    [NotNull] string suffix,
    [NotNull] Action<T, string> OnFinish) where T : ComponentInfo
  {
    var objectDir = Path.Combine(dir, suffix);
    
    Debug.Log("objectDir = " + objectDir);
    
    if (Directory.Exists(objectDir))
    {
      foreach (var d in Directory.GetDirectories(objectDir))
      {
        var dirname = (d.Split(Path.DirectorySeparatorChar).Last().NN("dirname"));
        var dx = Path.Combine(d, dirname);
        
        var lc = reader.XMLToComponentList(dx + ".xml");
        // Only the first component of the file is used. An empty file, or a first component of
        // another type, throws, which ends this mod's loading in LoadMods.
        var ty = lc.FirstOrDefault();

        if (ty is T comp)
        {
          comp.name = dirname;
          
          OnFinish(comp, dirname);
          umic.thingsAdded.Add(dirname);
        }
        else
        {
          throw new ArgumentException("Cannot parse " + dirname);
        }
      }
    }
  }
  
  private void LoadLocalizations([NotNull] string dir, [NotNull] UserModInfoCollection umic)
  {
    var objectDir = Path.Combine(dir, "localizations");
    
    Debug.Log("objectDir = " + objectDir);
    
    if (Directory.Exists(objectDir))
    {
      // Plain files are read here rather than subfolders, and thingsAdded records each file name
      // with its extension.
      foreach (var d in Directory.GetFiles(objectDir))
      {
        var dirname = (d.Split(Path.DirectorySeparatorChar).Last().NN("dirname"));

        Debug.Log("filerame = " + d);
        localization.AddLanguage(d);
        
        umic.thingsAdded.Add(dirname);
      }
    }
  }
}
