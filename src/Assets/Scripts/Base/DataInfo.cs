/*
 * Subclass of InfoCollection that adds nothing and forwards both non-null constructor strings to
 * the base.
 */
using JetBrains.Annotations;
using UnityEngine;

public class DataInfo : InfoCollection {
    public DataInfo ([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name) { }
}
