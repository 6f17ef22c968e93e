/*
 * Loads every .txt language file under StreamingAssets/Localization into per-language dictionaries
 * of key to text, keeps the list of loaded languages and collects per-language errors. Zenject
 * runs LoadFromFiles during injection; it reads the files and then applies the language from
 * PlayerSettings, guessing one from the system language when the setting is empty or not loaded.
 * Applying a different language schedules a refresh of all TextLocalizer components through
 * NextFrameManager5. curDict and FallbackDict resolve the active and fallback dictionaries from
 * the current setting, and ParseLocalizationInfo adds mod entries without replacing existing keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

/// The localization repository holds all language strings
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class LocalizationRepo
{
    /// All available dictionaries from language to key to value, where key is the string identifier and value is the localized string
    [NotNull]
    public readonly Dictionary<string, Dictionary<string, string>> allDicts = new();

    /// Translation errors
    [NotNull]
    public readonly Dictionary<string, List<string>> errors = new();

    /// Languages that have been loaded.
    [NotNull]
    public List<string> AvailableLanguages = new();

    /// The last language applied.
    public string appliedLanguage = "";
    /// <summary>
    /// Injected, but ApplyLanguage(PlayerSettings) replaces it with the instance it is given;
    /// curDict and the refresh check read the language from whichever is held.
    /// </summary>
    [Inject] [NotNull] private PlayerSettings settings;
    [Inject] [NotNull] private NextFrameManager5 nextFrameManager5;

    /// AddLanguage is given a txt file with an entries of the form "key=value".
    /// Whitespace around key and value is trimmed.
    /// Lines without "=" are ignored.
    public void AddLanguage(string path)
    {
        // The file name without extension is the language name, so German.txt fills the "German"
        // dictionary.
        if (Path.GetFileNameWithoutExtension(path) is not string name) throw new NullReferenceException("name");

        // An existing dictionary is reused, so several files with the same name merge into one
        // language.
        var dict = allDicts.SafeGetByKey(name);
        if (dict == null)
        {
            dict = new Dictionary<string, string>();
            allDicts.Add(name, dict);
        }

        try
        {
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                try
                {
                    if (!line.Contains("=")) continue;
                    // For the line "title = Hello" the trimmed key is "title" and the value is
                    // "Hello".
                    var parts = line.Split("=".ToCharArray());
                    if (parts[0]?.Trim() is not string key) throw new NullReferenceException("key");
                    if (parts[1]?.Trim() is not string val) throw new NullReferenceException("val");

                    // Keys longer than 60 characters are dropped without an error entry.
                    if (key.Length > 60) continue;
                    // The first value for a key wins; later ones are recorded in this language's
                    // errors instead of overwriting it.
                    if (dict.ContainsKey(key))
                        LogError(name, "Error: Duplicate entries for key " + key);
                    else
                        dict.Add(key, val);
                }
                catch (Exception e)
                {
                    // A bad line is logged and skipped, so the rest of the file still loads.
                    Debug.LogError($"Error reading localization {name}: line {line}, {e}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error reading localization {name}: {e}");
        }

        // Reached even when reading the file failed, so the language is listed with whatever
        // entries were read.
        AvailableLanguages.Add(name);
    }

    /// Log a localization error or warning
    public void LogError([NotNull] string dict, [NotNull] string message)
    {
        // Null arguments are ignored instead of throwing.
        if (dict == null || message == null) return;

        // The message list for a language is created on its first error.
        if (!errors.ContainsKey(dict))
        {
            errors.Add(dict, new List<string>());
        }

        errors[dict].Add(message);
    }


    /// Apply a language from the player settings
    public void ApplyLanguage([NotNull] PlayerSettings s)
    {
        settings = s;

        // Only a missing or unloaded setting triggers a guess; system languages without a case
        // below get English.
        if (s.Language.valueString == null || !AvailableLanguages.Contains(s.Language.valueString))
        {
            var lang = "English";
            Debug.Log($"Guessing language for {Application.systemLanguage}");
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Dutch:
                    lang = "Dutch";
                    break;
                case SystemLanguage.German:
                    lang = "German";
                    break;
                case SystemLanguage.French:
                    lang = "Francais";
                    break;
                case SystemLanguage.Hungarian:
                    lang = "Hungarian";
                    break;
                case SystemLanguage.Japanese:
                    lang = "Japanese";
                    break;
                case SystemLanguage.Portuguese:
                    lang = "Portuguese";
                    break;
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.Chinese:
                    lang = "SimplifiedChinese";
                    break;
                case SystemLanguage.ChineseTraditional:
                    lang = "TraditionalChinese";
                    break;
            }

            // The guess is written back into the player setting, so later calls see it as the
            // chosen language.
            s.Language.Set(lang);
        }

        if (s.Language.valueString == null) throw new NullReferenceException("s.Language.valueString");
        ApplyLanguage();
    }

    /// Apply language settings and refresh all translatable text objects.
    private void ApplyLanguage()
    {
        // Only a change from the last applied language schedules a refresh; applying the same
        // language again does nothing.
        if (appliedLanguage != settings.Language.valueString)
        {
            appliedLanguage = settings.Language.valueString;
            // The refresh reruns OnEnable on every TextLocalizer found, which sets its text again
            // through Localization.Get with the new language.
            nextFrameManager5.Register(() =>
            {
                foreach (var textLocalizer in Object.FindObjectsOfType<TextLocalizer>().NN("foot"))
                {
                    if (textLocalizer != null)
                    {
                        textLocalizer.OnEnable();
                    }
                }
            });
        }
    }

    /// Current language dictionary
    [NotNull]
    public Dictionary<string, string> curDict
    {
        get
        {
            if (settings.Language.valueString == null)
                throw new NullReferenceException("settings.Language.valueString");
            // The indexer throws KeyNotFoundException when the setting names a language that has
            // no loaded dictionary.
            var allDict = allDicts[settings.Language.valueString];
            if (allDict == null) throw new ArgumentNullException(nameof(allDict));
            return allDict;
        }
    }

    /// Reload all language files.
    public void Reload()
    {
        // Clearing first also drops entries added earlier by ParseLocalizationInfo, since only
        // files are read again.
        allDicts.Clear();
        AvailableLanguages.Clear();
        LoadFromFiles();
        Debug.Log($"AvailableLanguages.Count() = {AvailableLanguages.Count}");
        Debug.Log("settings.Language.valueString = " + settings.Language.valueString);
        // Reads the "language" entry of the current dictionary, which throws if that key is
        // missing.
        Debug.Log("curDict[Language] = " + curDict["language"]);
    }

    /// Load all language files.
    [Inject]
    public void LoadFromFiles()
    {
        // Marked [Inject], so Zenject calls it after field injection, and settings is already set
        // when ApplyLanguage runs at the end.
        if (Application.streamingAssetsPath is not string p) throw new ArgumentNullException("streamingAssetsPath");
        // Only files directly inside each subdirectory of Localization are read; files in
        // Localization itself or nested deeper are skipped.
        foreach (var f in Directory.GetDirectories(Path.Combine(p, "Localization")).SelectMany(Directory.GetFiles))
        {
            if (Path.GetExtension(f) is not string extension) throw new ArgumentNullException(nameof(extension));
            // The extension test ignores case, so .TXT files load too.
            if (extension.ToLower() != ".txt") continue;
            AddLanguage(f);
        }

        ApplyLanguage(settings);
    }

    /// Parse localization info from mods
    public void ParseLocalizationInfo([NotNull] LocalizationInfo li, [CanBeNull] UserModInfoCollection umic = null)
    {
        if (li == null) throw new NullReferenceException("li");
        // Mod content without text or language is ignored.
        if (li.Content == null || li.Language == null) return;
        foreach (var line in li.Content.Split("\n".ToCharArray()))
        {
            try
            {
                if (line.Trim() == "") continue;
                var b = line.Split("=".ToCharArray());
                if (b[0] is not string s1) throw new NullReferenceException("s1");
                if (b[1] is not string s2) throw new NullReferenceException("s2");
                // Keys and values are trimmed the same way as in AddLanguage before being stored.
                if (li.Language != null) Put(li.Language, s1.Trim(), s2.Trim());
            }
            catch (Exception e)
            {
                // Errors go to the mod's log when a collection is given and always to the Unity
                // console.
                if (umic != null) umic.LogError("Error parsing localization line " + line + " - " + e.Message);

                Debug.LogError("Error parsing localization line " + line + " - " + e.Message);
            }
        }
    }

    /// Insert a new entry into a language.
    private void Put([NotNull] string language, [NotNull] string key, [NotNull] string value)
    {
        if (language == null) throw new ArgumentNullException(nameof(language));
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (value == null) throw new ArgumentNullException(nameof(value));
        var dict = allDicts.SafeGetByKey(language);
        // The language must already be loaded from files; otherwise this throws, and
        // ParseLocalizationInfo catches and logs it for that line.
        if (dict == null) throw new NullReferenceException($"dict language not found {language}");

        // Existing keys are kept, so entries from this path can add strings but never replace ones
        // already loaded.
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, value);
        }
    }

    /// Get the fallback language dictionary
    [NotNull]
    public Dictionary<string, string> FallbackDict()
    {
        if (curDict == null) throw new NullReferenceException(nameof(curDict));
        // The fallback is named by the current dictionary's "fallback" entry: a German file with
        // "fallback = English" resolves to allDicts["English"].
        if (!curDict.ContainsKey("fallback")) throw new Exception("No fallback dictionary specified.");
        var fb = curDict["fallback"];
        if (fb == null) throw new NullReferenceException(nameof(fb));
        if (!allDicts.ContainsKey(fb)) throw new Exception("Fallback dictionary " + fb + " not found.");
        var dict = allDicts[fb];
        if (dict == null) throw new NullReferenceException(nameof(dict));
        return dict;
    }
}
