using System.Collections;

/// <summary>
/// A MonoBehaviour or other object able to load its parts in an asynchronous manner.
/// </summary>
public interface ILoader
{
    /// <summary>
    /// Specifies the order in which the loaders are executed. Must not be left at zero, as it would break internal
    /// ordering functionality.
    ///
    /// Executes in the game's main thread between rendering frames.
    /// </summary>
    /// <returns>
    /// A integer between 1 and 1000.
    /// </returns>
    int Priority();

    /// <summary>
    /// This function is executed after all objects with a lower priority execution function were executed.
    /// No "yield return UnityWebRequest" or "With Async..." are supported.
    ///
    /// This function is defined as a coroutine. The Unity yield operations are allowed, but not useful, as the
    /// function is run on the game's main thread. IEnumerator is chosen to better allow LINQ operations.
    /// </summary>
    /// <returns></returns>
    IEnumerator Execute();

    /// <summary>
    /// Phase name used for logging purposes
    /// </summary>
    /// <returns></returns>
    string PhaseName();

    bool IsLoaded();
}
