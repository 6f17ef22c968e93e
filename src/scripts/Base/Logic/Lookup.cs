/*
 * Caches generator results per key, so the generator runs only the first time Get sees a key.
 * Clear empties the cache so that later calls generate again.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

/// Auto generate lazy dictionary entries
public class LookupGenerator<K, V>
{
    [NotNull] private readonly Func<K, V> generator;
    [NotNull] private readonly Dictionary<K, V> dict = new();

    public LookupGenerator([NotNull] Func<K, V> generator)
    {
        this.generator = generator;
    }
    
    [NotNull]
    public V Get([NotNull] K key)
    {
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (!dict.ContainsKey(key)) dict.Add(key, generator.Invoke(key));
        var val = dict[key];
        // A null result stays cached, so every later Get for that key throws without calling the
        // generator again.
        if (val == null) throw new Exception($"Generator returned null for key {key}.");
        return val;
    }

    /// Reset dict
    public void Clear()
    {
        dict.Clear();
    }
}
