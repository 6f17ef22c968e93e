/// <summary>
/// A building with an object type and a faction
/// </summary>
public interface IBuilding
{
    ObjectType GetObjectType();

    void SetFaction(Faction faction);
}
