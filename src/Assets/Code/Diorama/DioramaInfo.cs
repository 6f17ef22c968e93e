/*
 * Diorama data kept as an InfoCollection, adding nothing beyond the base constructor.
 */
using System;
using JetBrains.Annotations;

[Serializable]
public class DioramaInfo : InfoCollection
{
	public DioramaInfo([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
	{
	}
}
