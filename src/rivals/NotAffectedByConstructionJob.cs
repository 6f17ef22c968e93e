/*
 * Declares a marker attribute that carries no data and may only be applied to classes.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class NotAffectedByConstructionJob : Attribute
{
}
