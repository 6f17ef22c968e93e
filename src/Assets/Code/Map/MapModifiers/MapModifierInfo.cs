/*
 * Defines a serializable, documented map modifier type whose constructor only passes its filename
 * and name to InfoCollection.
 */
using JetBrains.Annotations;
using System;

[Serializable]
[Documentation("A map modifier (abstract).", DocumentationAttribute.EInfoType.MapModifier)]
public class MapModifierInfo : InfoCollection
{
	public MapModifierInfo([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
	{
	}
}
