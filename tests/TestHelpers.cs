using JetBrains.Annotations;

// Imported by the train logistics tests with `using static Tests.Tests;`. Inside namespace Tests that name resolves
// to the namespace Tests.Tests first, so the class lives there; it holds nothing.
namespace Tests.Tests
{
    /// <summary>
    /// It must exist, though empty: removing it breaks every `using static Tests.Tests;` import.
    /// </summary>
    public static class Tests
    {
    }
}

namespace Tests
{
    /// <summary>
    /// Task groups that the tests give to the test settler Lef.
    /// </summary>
    public static class LefDefaultPreferences
    {
        /// <summary>Mining; only its name is read, the game's own task group is looked up by it.</summary>
        [NotNull] public static readonly TaskGroupInfo miningTaskGroup = new TaskGroupInfo { name = "Mining" };
    }
}
