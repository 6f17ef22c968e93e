/*
 * Attribute that attaches a documentation text and a category to whatever it marks; the
 * constructor takes the text and an optional category, which defaults to Unspecified.
 */
using System;
using JetBrains.Annotations;

/// <summary>
///     Mark filed of ComponentInfo with this attribute and fill it!
/// </summary>
public class DocumentationAttribute : Attribute {
    public enum EInfoType {
        General,
        Building,
        Actor,
        ModDescription,
        Scenery,
        Vehicle,
        Items,
        MapModifier,
        Data,
        Terrain,
        Unspecified,
        Scenario,
    }

   public string info;
    public EInfoType infoType;
    /// <summary>
    /// Not set by the constructor; set it as a named argument where the attribute is used.
    /// </summary>
    public bool Unimplemented;

    public DocumentationAttribute([NotNull] string _info, EInfoType _infoType = EInfoType.Unspecified) {
        info     = _info;
        infoType = _infoType;
    }
}
