/*
 * Turns two tile tests into a color for each tile and hands that function to the base class's
 * Activate. The buildable test is checked first, so a tile passing both tests shows Buildable; a
 * null tile, or one failing both, gets UnBuildable.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "ui/BuildableOverlay", null, Bind.SceneMain)]
public class BuildableOverlay : AbstractOverlay {
	public Color Buildable = new Color(0, 0, 1, 1);
	public Color ExtendableBuildable = new Color(0, 0.5f, 0, 0.5f);
	public Color WarnBuildable = new Color(0.75f, 0.75f, 0, 0.5f);
	public Color UnBuildable = new Color(0.5f, 0, 0, 0.5f);

	public void Activate([NotNull] Func<Tile, bool> buildableFunction, [CanBeNull] Func<Tile, bool> _RangeFunction) {
		Activate(t => TileToColor(t, buildableFunction, _RangeFunction));
	}

	private Color TileToColor([CanBeNull] Tile t, [NotNull] Func<Tile, bool> buildableFunction,
		[CanBeNull] Func<Tile, bool> rangeFunction) {
		if (t == null) return UnBuildable;
		if (buildableFunction(t)) return Buildable;
		// A null range function drops this middle case.
		if (rangeFunction != null && rangeFunction(t)) return ExtendableBuildable;
		return UnBuildable;
	}
}
