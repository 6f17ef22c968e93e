using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>The loadouts to choose from when starting a campaign, as the data (base game and mods) defines them.</summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class CampaignLoadoutRepo
{
    [Inject]
    [NotNull]
    private DataRepo dataRepo;

    [NotNull]
    [ItemNotNull]
    public IEnumerable<CampaignLoadoutInfo> Loadouts =>
        dataRepo.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<CampaignLoadoutInfo>());
}
