/// <summary>
/// A component whose object keeps its own transparency while it is under construction.
/// </summary>
public interface IDontTouchTransparencyOnBuild
{
}
