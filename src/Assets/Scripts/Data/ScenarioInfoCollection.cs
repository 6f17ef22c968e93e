/*
 * Declares an InfoCollection subtype that adds nothing beyond forwarding its constructor
 * arguments.
 */
using JetBrains.Annotations;

public class ScenarioInfoCollection : InfoCollection
{
    /// <summary>
    /// NotNull only marks the arguments for static analysis and does not check them at runtime.
    /// </summary>
    public ScenarioInfoCollection([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name) { }
}
