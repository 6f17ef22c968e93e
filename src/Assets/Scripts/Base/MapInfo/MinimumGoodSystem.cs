/*
 * Keeps stock of each good listed in the map's MinimumGoodInfo entries at or above its minimum.
 * Init registers Check with EveryFifthSecondManager. Check compares each requirement with the
 * tagRepo count plus the ShipCC instance's cargo hold. When there is a shortfall, Spawn adds it
 * straight into the hold and fires a message event. Without a ship instance, nothing is added.
 */
using System;
using Zenject;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMain)]
public class MinimumGoodSystem
{
    [Inject]
    [NotNull]
    MapInfo mapInfo;
    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;
    [Inject]
    [NotNull]
    TagRepo tagRepo;
    [Inject]
    [NotNull]
    Localization localization;
    [Inject]
    [NotNull]
    Signal.EventHappened eventHappened;
    [Inject]
    void Init([NotNull] EveryFifthSecondManager fiveSeconds)
    {
        fiveSeconds.Register(Check, new GameObject("Dummy"), nameof(MinimumGoodSystem));
    }

    void Check()
    {
        foreach(var x in mapInfo.CIs<MinimumGoodInfo>())
        {
            // Goods is a comma-separated list of count*typeName pairs; for "3*Wood" with 1
            // counted, missing is 2 and two units are added.
            foreach(var requirement in x.Goods.NN("goods").Split(','))
            {
                int n = requirement.Split('*')[0].NN("0").ToInt();
                ObjectType type = objectTypeRepo.Get(requirement.Split('*')[1].NN("0"));
                int missing = n - Count(type);
                if (missing <= 0)
                    continue;
                Spawn(type, missing);
            }
        }
    }

    void Spawn([NotNull] ObjectType type, int missing)
    {
        ShipCC ship = ShipCC.instance;
        if(ship == null)
            return;
        eventHappened.Fire(new MessageInfo(localization.Get("Message.MinimumGood", type.localizedName), "Help",
            ship.gameObject, ship.GetTile(), MessageInfo.EJingle.Neutral, true));
        ship.cargoHold.Get(type).content += missing;
    }

    int Count([NotNull] ObjectType type)
    {
        if(ShipCC.instance == null)
            return 0;
        return tagRepo.CountItems(type) + ShipCC.instance.cargoHold.Get(type).content;
    }
}
