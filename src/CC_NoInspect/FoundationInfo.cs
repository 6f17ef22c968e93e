/*
 * Component info with no members, documented as making tiles buildable.
 */
using System;

[Serializable]
[Documentation("Info for foundations (make a tile buildable).", DocumentationAttribute.EInfoType.Building)]
public class FoundationInfo : ComponentInfo {
}
