/// <summary>
/// The side an object belongs to.
/// </summary>
[System.Serializable]
public enum Faction
{
    Player,
    Enemy,
    Neutral,
}
