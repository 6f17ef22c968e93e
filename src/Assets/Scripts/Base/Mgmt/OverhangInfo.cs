/// <summary>
/// Data object for a disconnected ramp
/// </summary>
public struct OverhangInfo
{
    public ObjectType type;
    public TileInfo from;
    public TileInfo to;
}
