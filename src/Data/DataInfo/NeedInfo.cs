using System;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <item type="Class">
/// <description>
/// Need type. (e.g. food or drink)
/// </description>
/// <see cref="T:ComponentInfo"/>
/// <group>Data</group>
/// </item>
[Documentation("Need type. (e.g. food or drink)", DocumentationAttribute.EInfoType.Data)]
public class NeedType : ComponentInfo
{
    [Inject] [NotNull] private Zenject.Lazy<Localization> localization;

    /// <summary>
    /// The lookup key is built from the need name, so a need named "Food" reads "Need.Food" and
    /// "Need.Food.Desc". Localization is resolved on first access.
    /// </summary>
    [NotNull]
    public string localizedName => localization.Value.Get("Need." + name);

    [NotNull]
    public string localizedDesc => localization.Value.Get("Need." + name + ".Desc");


    /// <summary>Fulfillment level at the start of the game (0-100).</summary>
    [Documentation("Fulfillment level at the start of the game (0-100).", DocumentationAttribute.EInfoType.Unspecified)]
    public float StartFulfillment = 80;

    /// <summary>Level it which need is considered low (0-100).</summary>
    [Documentation("Level it which need is considered low (0-100).", DocumentationAttribute.EInfoType.Unspecified)]
    public float lowBelow;

    /// <summary>Level it which need is considered critical (0-100).</summary>
    [Documentation("Level it which need is considered critical (0-100).", DocumentationAttribute.EInfoType.Unspecified)]
    public float criticalBelow;

    /// <summary>Icon to use for need in UI.</summary>
    /// <group>Unspecified</group>
    [NotNull]
    [Documentation("Icon to use for need in UI.", DocumentationAttribute.EInfoType.Unspecified)]
    public string icon = "Close";

    /// <summary>Level change per minute.</summary>
    [Documentation("Level change per minute.", DocumentationAttribute.EInfoType.Unspecified)]
    public float changePerMinute;

    /// <summary>Need affects neutral animals.</summary>
    [Documentation("Need affects neutral animals.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AffectsNeutrals;

    /// <summary>Actions to perform when need is low.</summary>
    [Documentation("Actions to perform when need is low.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] ActionsToSolve;
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class NeedRepo
{
    [NotNull]
    [ItemNotNull]
    public NeedType[] Needs;

    [Inject]
    private NeedRepo([NotNull] DataRepo dataRepo)
    {
        // Needs from all loaded data containers, in container order. Null containers are skipped.
        Needs = dataRepo.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<NeedType>()).ToArray();
    }

    public void Mod([CanBeNull] NeedType needType, [CanBeNull] string name)
    {
        // A null need or a null name makes this a no-op.
        if (needType == null || name == null) return;
        UnityEngine.Debug.Log("Modding need " + name);
        // Only the first need with this name is matched. An unknown name throws.
        var needToReplace = Needs.FirstOrDefault(n => n.name == name);
        if (needToReplace == null) throw new NullReferenceException("needToReplace: " + name);
        // Except keeps only distinct elements, so duplicates collapse. The replacement is
        // appended, so the modded need moves to the end of Needs.
        var l = Needs.Except(new[] { needToReplace }).ToList();
        l.Add(needType);
        UnityEngine.Debug.Log($"needType.changePerMinute = {needType.changePerMinute}");
        Needs = l.ToArray();
    }
}
