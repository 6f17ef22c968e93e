/*
 * Owns a non-null ObjectTypeFilter, gives per-type text, and toggles requesting from the logistics
 * system.
 */
using JetBrains.Annotations;

public interface ITypeFilterOwner
{
    [NotNull] ObjectTypeFilter GetTypeFilter();

    string GetTypeFilterText(ObjectType type, int quality);
    bool CanRequestFromLogisticsSystem();
    bool RequestingFromLogisticsSystem();
    void ToggleRequestingFromLogisticsSystem();
}
