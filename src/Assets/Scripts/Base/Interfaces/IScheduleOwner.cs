using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// Implemented by objects containing schedules which can be played manually using vehicles.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IScheduleOwner<T> where T : MetaWorldObjectController
{
    /// <summary>
    /// Returns the list of schedule objects, asserting that it is never null.
    /// </summary>
    [NotNull]
    List<T> GetSchedule();

    /// <summary>
    /// Optionally return the target its currently approaching. Return null if it currently has no target.
    /// </summary>
    [CanBeNull]
    T GetCurrentTarget();
}
