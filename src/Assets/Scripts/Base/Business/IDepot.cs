/// <summary>
/// A depot building (a component) that hoppers on its tiles register to.
/// </summary>
public interface IDepot
{
}
