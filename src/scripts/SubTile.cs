/*
 * Wraps a required Tile together with a high or low flag; it converts back to its Tile explicitly
 * and prints as the tile followed by + or -.
 */
using System;
using JetBrains.Annotations;

public class SubTile
{
    [NotNull]
    public readonly Tile tile;

    public readonly bool high;

    public SubTile([NotNull] Tile tile, bool high)
    {
        this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
        this.high = high;
    }

    [NotNull]
    public static explicit operator Tile([NotNull] SubTile st) => st.tile;

    public override string ToString() => tile + (high ? "+" : "-");
}
