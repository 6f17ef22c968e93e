/// <summary>
/// Two serializable settings classes hold tuning values for growing plants and for cargo ships,
/// with descriptive attributes on each class and field. InstantiationType names the controller
/// class that uses each set of settings. Fields with initializers start at those defaults. The rest
/// start at the C# default of zero, false or null.
/// </summary>
[System.Serializable]
[DocumentationAttribute("Thing that grows over time.", DocumentationAttribute.EInfoType.Scenery)]
public class PlantInfo : ComponentInfo {
    [DocumentationAttribute("Can be grown in farm.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsCrop;
    [DocumentationAttribute("Can be grown in grove.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsTree;
    [DocumentationAttribute("Growth rate at night time.", DocumentationAttribute.EInfoType.Unspecified)]
    public float GrowthRateNight;
    [DocumentationAttribute("Only grows on specific ground tile. Leave empty for no restriction.", DocumentationAttribute.EInfoType.Unspecified)]
    public string GrowsOnTile;
    [DocumentationAttribute("Only grows in specified autofarm/grove. Leave empty for no restriction.", DocumentationAttribute.EInfoType.Unspecified)]
    public string OnlyGrowIn;

    public override System.Type InstantiationType {
        get {
            return typeof(PlantCC);
        }
    }

    /// <summary>
    /// PlantCC scales its five-second tick by 5 / GrowTime, so at a rate of 1 a plant reaches full
    /// growth in roughly GrowTime seconds, give or take the tick's random jitter.
    /// </summary>
    [DocumentationAttribute("Tile until fully grown.", DocumentationAttribute.EInfoType.Unspecified)]
    public float GrowTime = 60f;
    [DocumentationAttribute("Growth rate at day time.", DocumentationAttribute.EInfoType.Unspecified)]
    public float GrowthRateDay = 1f;
    [DocumentationAttribute("Factor of water usage. 1 = water once per plant.", DocumentationAttribute.EInfoType.Unspecified)]
    public float WaterUsage = 1f;
}

[System.Serializable]
[DocumentationAttribute("Cargo ship behavior.", DocumentationAttribute.EInfoType.Vehicle)]
public class CargoShipInfo : ComponentInfo {
    public override System.Type InstantiationType {
        get {
            return typeof(CargoShipCC);
        }
    }

    [DocumentationAttribute("Speed of the ship.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Speed = 1f;
    [DocumentationAttribute("Relative height of the cargo.", DocumentationAttribute.EInfoType.Unspecified)]
    public float CargoHeight = 0.6666667f;
}
