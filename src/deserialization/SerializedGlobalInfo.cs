/*
 * Moves GlobalInfo's game type, money, tutorial number, won flag, colonists and cargo into
 * serializable fields and back. Both methods call Inject themselves before touching the injected
 * repos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class SerializedGlobalInfo : ISerializationCallbackReceiver {

    [Inject][NotNull] private GlobalInfo globalInfo;
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;

    public List<SerializableActorData> colonists;
    public GlobalInfo.GameType gameType;
    public int tutorialNum;
    public int money;
    /// <summary>
    /// -1 stays in place when Serialize has not run.
    /// </summary>
    public int moneyOnMapstart = -1;
    public bool mapWon;

    public List<string> _cargotypes;  // <ObjectType, int>
    public List<int> _cargoqualities;

    [NotNull]
    public SerializedGlobalInfo Serialize() {
        this.Inject();

        if (globalInfo == null) throw new NullReferenceException(nameof(globalInfo));
        if (objectTypeRepo == null) throw new NullReferenceException(nameof(objectTypeRepo));

        // Each cargo entry is split into the ObjectType name and an int, stored in two parallel
        // lists. For example, a cargo of (A, 3) and (B, 1) becomes types [A, B] and qualities [3,
        // 1].
        var cargo = globalInfo
            .GetCargo()
            .Select(e => new ValueTuple<string, int>(e.Item1.name, e.Item2))
            .ToList();
        if (cargo == null) throw new NullReferenceException(nameof(cargo));
        _cargotypes = cargo.Select(e => e.Item1).ToList();
        _cargoqualities = cargo.Select(e => e.Item2).ToList();

        var serializableActorDatas = globalInfo.GetColonists();
        if (serializableActorDatas == null) throw new NullReferenceException(nameof(serializableActorDatas));
        colonists = serializableActorDatas.ToList();
        gameType = globalInfo.gameType;
        money = globalInfo.Money;
        moneyOnMapstart = globalInfo.MoneyOnMapStart;
        tutorialNum = globalInfo.tutorialNum;
        mapWon = globalInfo.won;

        return this;
    }
    public void Deserialize () {
        this.Inject();

        globalInfo.gameType = gameType;
        globalInfo.tutorialNum = tutorialNum;
        globalInfo.Money = money;
        globalInfo.MoneyOnMapStart = moneyOnMapstart;
        globalInfo.won = mapWon;

        if (_cargotypes != null && _cargoqualities != null) {
            // Clears and refills the collection returned by GetCargo. Each type name is resolved
            // through objectTypeRepo.SafeGet, and _cargoqualities must have at least as many
            // entries as _cargotypes.
            globalInfo.GetCargo().Clear();
            for (var i = 0; i < _cargotypes.Count; i++) {
                var cargotype = objectTypeRepo.SafeGet(_cargotypes.ElementAt(i));
                var cargoquality = _cargoqualities.ElementAt(i);
                globalInfo.GetCargo().Add(new ValueTuple<ObjectType, int>(cargotype, cargoquality));
            }
        }

        // Saved colonists replace the live list only when present, so a save without them keeps
        // the current data.
        if (colonists != null)
            globalInfo.colonistData = colonists;
    }

    // not needed
    public void OnBeforeSerialize() { }

    // not needed
    public void OnAfterDeserialize() { }
}
