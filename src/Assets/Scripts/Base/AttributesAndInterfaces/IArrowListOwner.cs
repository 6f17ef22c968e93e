using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// An object with a list to place arrow renderers in. If you are unsure, inherit from IArrowCreator instead.
/// </summary>
public interface IArrowListOwner
{
    [NotNull] List<ArrowRenderer> GetArrowList();
}
