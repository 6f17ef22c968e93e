/*
 * Contract for reading and renaming an object, with non-null names throughout.
 */
using JetBrains.Annotations;

public interface INameOwner
{
    [NotNull] string GetName();
    void UpdateName([NotNull] string newName);
}
