/*
 * Component info that marks an item as wind-affected; WindSystem is the system type it names.
 */
using System;

[Serializable]
[Documentation("Add to make item affected by wind.", DocumentationAttribute.EInfoType.Scenery)]
public class WindInfo : ComponentInfo
{
	public override Type SystemType => typeof(WindSystem);
}
