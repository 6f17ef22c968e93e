/*
 * A serializable data component that names a language and holds lines of key=value strings for it.
 * Either field may be null.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Adds or extends the strings of a language (in an object, a data file or a mod's ModInfo.xml).", DocumentationAttribute.EInfoType.General)]
public class LocalizationInfo : ComponentInfo
{
    [CanBeNull]
    [Documentation("Language to add the strings to, named like its file in Localization (e.g. English).")]
    public string Language;

    [CanBeNull]
    [Documentation("Strings, one key=value a line.")]
    public string Content;
}
