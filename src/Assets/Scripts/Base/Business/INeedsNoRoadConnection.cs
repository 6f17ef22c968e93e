/// <summary>
/// A building that works without being connected to a road.
/// </summary>
public interface INeedsNoRoadConnection
{
}
