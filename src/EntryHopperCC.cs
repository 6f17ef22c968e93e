/// <summary>
/// A hopper with no behavior beyond the shared depot and farm registration.
/// </summary>
public class EntryHopperCC : AbstractHopper
{
}
