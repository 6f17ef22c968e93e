/// <summary>
/// A component that is registered in the DynamicObjectRepo while its object exists, so that it can be injected as a
/// list of all such components.
/// </summary>
public interface IDynamicRepo
{
}
