/// <summary>
/// Contract for objects that return the Tile they are tied to.
/// </summary>
public interface ITileNodeContainer
{
    Tile GetTile();
}
