/// <summary>
/// Returns grass floor for every coordinate, giving a uniform test map.
/// </summary>
public class TestMapGenerator : AbstractMapGenerator
{
    public override string GetTerrainType(int x, int y)
    {
        return "Floor_Grass";
    }
}
