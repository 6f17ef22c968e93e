using System;

/// <summary>
/// Marks a field that must be set once the object is injected or loaded; checked by InjectionChecker.CheckInjection.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class CheckInjectionAttribute : Attribute
{
}
