/*
 * One data type covers three parts of a depot: the storage building and its entry and exit
 * hoppers. The Type string decides which component class the object gets.
 */
using System;
using JetBrains.Annotations;

/// <summary>
/// A depot: the storage building itself, or one of its entry and exit hoppers.
/// </summary>
[Serializable]
[Documentation("Depot behavior: a storage with a crane, or a hopper placed on a depot.", DocumentationAttribute.EInfoType.Building)]
public class DepotInfo : PickerInfo
{
    [NotNull]
    [Documentation("Part of the depot: Entry (hopper for incoming goods), Exit (hopper for outgoing goods) or Storage.")]
    public string Type = "Storage";

    public override Type InstantiationType
    {
        get
        {
            // The match is exact and case-sensitive: "Storage", "entry", a typo or any other value
            // all give DepotStorageCC.
            switch (Type)
            {
                case "Entry":
                    return typeof(EntryHopperCC);
                case "Exit":
                    return typeof(ExitHopperCC);
                default:
                    return typeof(DepotStorageCC);
            }
        }
    }
}
