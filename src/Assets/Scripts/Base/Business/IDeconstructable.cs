using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// An object that can be deconstructed by pressing del
/// </summary>
public interface IDeconstructable
{
    [CanBeNull] GameObject DeconstuctableObject();

    void BeginDeconstruction();
}
