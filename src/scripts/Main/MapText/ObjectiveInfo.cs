/*
 * Map data for one objective. Type selects the class that ObjectiveFactory creates, GroupID ties
 * the objective to a group, and the other fields are read differently by each objective type.
 */
using JetBrains.Annotations;

[DocumentationAttribute("An objective to be used for an objective group.", DocumentationAttribute.EInfoType.MapModifier)]
public class ObjectiveInfo : ComponentInfo {
    [NotNull]
    [CheckInjection]
    [DocumentationAttribute("Type of this objective. ", DocumentationAttribute.EInfoType.Unspecified)]
    public string Type;
    
    [NotNull]
    [CheckInjection]
    [DocumentationAttribute("ID of the group it belongs to.", DocumentationAttribute.EInfoType.Unspecified)]
    public string GroupID;

    [DocumentationAttribute("Depending on objective: object type", DocumentationAttribute.EInfoType.Unspecified)]
    public string ObjectType;
    /// <summary>
    /// Depending on objective: task group
    /// </summary>
    [DocumentationAttribute("Depending on objective: task group", DocumentationAttribute.EInfoType.Unspecified)]
    public string TaskGroup;
    [DocumentationAttribute("Depending on objective: object ID", DocumentationAttribute.EInfoType.Unspecified)]
    public string ObjectID;
    [DocumentationAttribute("Depending on objective: object 2 ID", DocumentationAttribute.EInfoType.Unspecified)]
    public string Object2ID;
    [DocumentationAttribute("Depending on objective: target", DocumentationAttribute.EInfoType.Unspecified)]
    public int Target;
}
