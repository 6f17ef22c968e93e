/*
 * Holds one planned conveyor piece: its tile, the object type name to create there, its rotation
 * and whether it sits at the high level.
 */
using System;
using JetBrains.Annotations;

namespace BuildTools
{
	public class ConvPart : AbstractBuildPart
	{
		[NotNull]
		public Tile tile;

		[NotNull]
		public readonly string type;

		public bool high;

		public int rot;

		public ConvPart([NotNull] Tile tile, [NotNull] string type, int rot, bool high)
		{
			this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
			this.type = type ?? throw new ArgumentNullException(nameof(type));
			this.rot = rot;
			this.high = high;
		}

		public override Tile GetTile()
		{
			return tile;
		}

		public override bool GetHigh()
		{
			return high;
		}
	}
}
