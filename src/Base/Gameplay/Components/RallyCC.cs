/// <summary>
/// Declares the rally flag building type and its controller, which adds nothing to the generic
/// building behaviour.
/// </summary>
[Documentation("Used for the rally flag", DocumentationAttribute.EInfoType.Scenery)]
public class RallyInfo : BuildingInfo {
    public override System.Type InstantiationType => typeof(RallyCC);
}

public class RallyCC : BuildingCC<RallyInfo> { }
