/*
 * HouseInfo describes a dwelling's capacity, quality, entrance and who may live there, while
 * HouseCC keeps the list of its inhabitants. Adding or removing an actor updates both the list and
 * the actor's house field and fires houseInhabitantsChanged. Update drops destroyed actors from
 * the list, and the list is saved as strings and rebuilt in the delayed deserialization step.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

[Serializable]
[Documentation("A house where colonists or animals live in.", DocumentationAttribute.EInfoType.Building)]
public class HouseInfo : BuildingInfo
{
    [Documentation("How many actors can live here.")]
    public int HousingCapacity;

    [Documentation("Quality of the housing provided (1=low, 2=mid, 3=high).")] public int HousingQuality = 1;

    [Documentation("Sleeping here makes the actor disappear (to make it look like it entered this house).")]
    public bool DisappearWhileSleeping;

    [Documentation("Allow colonists to use this house.")]
    public bool AllowColonists = true;

    [Documentation("Allow animals to use this house.")]
    public bool AllowAnimals;

    [Documentation("Relative point at which colonists enter the house.")]
    public Vector3 Entrance = Vector3.zero;

    public override Type InstantiationType => typeof(HouseCC);
}

[Serializable]
public class HouseCC : BuildingCC<HouseInfo>
{
    [NotNull] public readonly List<ActorCC> inhabitants = new List<ActorCC>();
    [SerializeField] private List<string> _inhabitants;
    [NotNull] private HouseInhabitantsChanged houseInhabitantsChanged;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        houseInhabitantsChanged = injectionFastPath.houseInhabitantsChanged;
    }

    public static bool Free([NotNull] HouseCC house)
    {
        if (house == null) throw new ArgumentNullException(nameof(house));
        // E.g. with capacity 4, a house with 3 inhabitants is free and one with 4 is not.
        return house.inhabitants.Count < house.type.HousingCapacity;
    }


    public void AddInhabitant([NotNull] ActorCC a)
    {
        if (a == null) throw new ArgumentNullException(nameof(a));
        // An actor already housed anywhere is ignored, so it must be removed from its old house
        // before being added here.
        if (a.house != null || inhabitants.Contains(a)) return;
        a.house = this;
        inhabitants.Add(a);
        houseInhabitantsChanged.Fire();
    }

    public void RemoveInhabitant([NotNull] ActorCC a)
    {
        if (a == null) throw new ArgumentNullException(nameof(a));
        // The actor's house is cleared and the event fires even if the actor did not live here.
        a.house = null;
        inhabitants.Remove(a);
        houseInhabitantsChanged.Fire();
    }

    public Vector3 Entrance()
    {
        // The configured offset turns with the house, e.g. an entrance at (0,0,1) on a house
        // rotated 90° about Y lies one unit along +X from its position; a destroyed house yields
        // the origin.
        return this != null && transform != null
            ? transform.position + transform.rotation * type.Entrance
            : Vector3.zero;
    }

    private void Update()
    {
        for (var index = 0; index < inhabitants.Count; index++)
        {
            var inhabitant = inhabitants[index];
            // Unity reports destroyed actors as null; they are dropped here without firing the
            // change event.
            if (inhabitant == null)
                inhabitants.RemoveAt(index);
        }
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourListToString(inhabitants, ref _inhabitants);
    }

    public override void OnDelayedDeserialize()
    {
        // Inhabitants are rebuilt from the saved strings in this delayed step rather than in
        // OnAfterDeserialize.
        SerializationUtil.StringToMonoBehaviourList(_inhabitants, inhabitants);
    }
}
