/*
 * Holds a global demo flag that is off until code sets it.
 */
#region using

using JetBrains.Annotations;

#endregion

public static class DemoState
{
    public static bool DEMO = false;
}
