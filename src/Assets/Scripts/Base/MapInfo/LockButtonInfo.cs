/*
 * A serializable map modifier naming the buttons to lock; its identifier array starts empty rather
 * than null, as NotNull requires.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Locks buttons and their hotkeys until an objective unlocks them (tutorials).", DocumentationAttribute.EInfoType.MapModifier)]
public class LockButtonInfo : ComponentInfo
{
    [NotNull, ItemNotNull]
    [Documentation("Comma-separated identifiers of the buttons to lock (e.g. Mine).")]
    public string[] Identifiers = new string[0];
}
