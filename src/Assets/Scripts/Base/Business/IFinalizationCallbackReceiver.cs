/// <summary>
/// A monobehaviour implementing a finalize function that should greatly improve the loading performance of the game.
/// </summary>
public interface IFinalizationCallbackReceiver
{
    /// <summary>
    /// This function is called once when all objects are loaded and after they and ran their Awake or OnDeserialize
    /// hooks.
    /// The call order is undefined, so don't rely on OnFinalize to be called after another MonoBehaviour's OnFinalize.
    /// No Coroutines are supported, as the function runs on the game's mainthread.
    /// For best performance, make OnFinalize execute fast and defer longer tasks to later triggers once the game is
    /// playable.
    /// The mouse may be unresponsive while this function is run.
    /// </summary>
    void OnFinalize();
}
