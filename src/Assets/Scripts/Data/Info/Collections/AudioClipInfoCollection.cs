/*
 * Subclasses InfoCollection without adding behavior; its constructor passes both strings straight
 * to the base constructor.
 */
using JetBrains.Annotations;
using UnityEngine;

public class AudioClipInfoCollection : InfoCollection
{
    public AudioClipInfoCollection(
            [NotNull] string basefilename,
            [NotNull] string name)
        : base(
                basefilename,
                name)
    {
    }
}
