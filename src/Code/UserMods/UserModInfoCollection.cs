/*
 * Holds what is known about one mod folder: its parsed info and authors, whether it is a local own
 * mod, what it added, and the error text gathered while loading it.
 */
using System.Collections.Generic;
using Steamworks;
using System.Linq;
using System;
using JetBrains.Annotations;
using System.IO;

// This class is forward to the mods, is this is a SteamWorkshop downloaded mod or an user mod
public class UserModInfoCollection
{
  [CanBeNull] public UserModInfo modinfo;
  [CanBeNull] public List<UserModAuthor> authors;
  [NotNull] public List<string> thingsAdded = new List<string>();
  public bool own;
  [CheckInjection, NotNull] public string Directory;
  [CanBeNull] public string ErrorMessages;

  /// <summary>
  /// own is assigned before validation, so it stays set even when Init throws because the list
  /// holds zero or several UserModInfo entries.
  /// </summary>
  public void Init([NotNull] IEnumerable<ComponentInfo> comps, bool _own)
  {
    own = _own;

    var m = comps.OfType<UserModInfo>();
    var userModInfos = m as UserModInfo[] ?? m.ToArray();
    if (userModInfos.Count() != 1)
    {
      throw new ArgumentException("Modinfo requires exactly one UserModInfo");
    }

    modinfo = userModInfos.Single().NN("ModInfo");

    authors = comps.OfType<UserModAuthor>().ToList();

    InjectionChecker.CheckInjection(this);
  }
  
  public override string ToString()
  {
    return "Mod " + (modinfo?.name ?? Directory);
  }

  public void LogError([NotNull] string message)
  {
    if (message == null) throw new ArgumentNullException(nameof(message));

    // Messages are separated by three newlines, and for own mods the whole accumulated text is
    // rewritten to errors.txt in the mod folder on every call.
    if (ErrorMessages == null)
    {
      ErrorMessages = message;
    }
    else
    {
      ErrorMessages += "\n\n\n" + message;
    }
    
    if (own)
    {
      File.WriteAllText(Path.Combine(Directory, "errors.txt"), ErrorMessages);      
    }
  }

  public string StatusIcon()
  {
    // Any recorded error, however it was set, switches the icon from Check to Close.
    if (ErrorMessages == null) return "Check";

    return "Close";
  }
}
