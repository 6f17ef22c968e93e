#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

#endregion

/// <summary>
/// Reports fields marked with [CheckInjection] that were left empty by the injection, the inspector or the XML reader.
/// </summary>
public static class InjectionChecker
{
    [NotNull]
    private static readonly Dictionary<Type, FieldInfo[]> checkedFields = new Dictionary<Type, FieldInfo[]>();

    /// <summary>
    /// Logs an error for every [CheckInjection] field of the object (including inherited private ones) that is null.
    /// A destroyed Unity object counts as null.
    /// </summary>
    /// <param name="o">Object to check</param>
    /// <param name="ctx">Optional context for the error message (e.g. the file the object was read from)</param>
    public static void CheckInjection([NotNull] this object o, [CanBeNull] string ctx = null)
    {
        if (o == null)
        {
            throw new ArgumentNullException(nameof(o));
        }

        foreach (var field in GetCheckedFields(o.GetType()))
        {
            var value = field.GetValue(o);
            if (value == null || value is UnityEngine.Object uo && uo == null)
            {
                UnityEngine.Debug.LogError(string.IsNullOrEmpty(ctx)
                    ? $"Not set: {o.GetType().Name}.{field.Name}"
                    : $"Not set: {o.GetType().Name}.{field.Name} ({ctx})");
            }
        }
    }

    [NotNull]
    private static FieldInfo[] GetCheckedFields([NotNull] Type type)
    {
        if (!checkedFields.TryGetValue(type, out var fields))
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                          BindingFlags.DeclaredOnly)
                               .Where(f => f.IsDefined(typeof(CheckInjectionAttribute), true)));
            }

            fields = list.ToArray();
            checkedFields.Add(type, fields);
        }

        return fields;
    }
}
