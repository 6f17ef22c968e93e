/// <summary>
/// A building being able to be disabled
/// </summary>
public interface IDisableableBuilding
{
    void ToggleBuildingEnabled();

    /// <summary>
    /// Returns true if the building is enabled
    /// </summary>
    bool IsBuildingEnabled();
}
