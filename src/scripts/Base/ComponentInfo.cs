using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;

/// <summary>
/// E.g. a specific CreatureComponent, BuildingComponent, etc.
/// </summary>
[Serializable] public class ComponentInfo
{
    [NotNull]
    public string name;
    
    /// <summary>
    /// Which base object (a C# object) to instantiate.
    /// </summary>
    [CanBeNull]
    public virtual Type InstantiationType
    {
        get { return null; }
    }
    
    /// <summary>
    /// The system type (e.g. CreatureSystem) used by this component.
    /// </summary>
    [CanBeNull]
    public virtual Type SystemType
    {
        get { return null; }
    }
    
    /// <summary>
    /// Reflection-based list of fields defined by this object.
    /// </summary>
    [NotNull] [Documentation("Fields defined by object (internal only).", DocumentationAttribute.EInfoType.Unspecified)]
    public readonly List<FieldInfo> DefinedFields = new List<FieldInfo>();
}
