using System;
using JetBrains.Annotations;
using UnityEngine.UI;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class Localization
{
    [Inject]
    [NotNull] private LocalizationRepo repo;

    /// Localize a string key in the current language with the specified parameters.
    /// Parameter $1 in the string is replaced by par[0] etc.
    /// Falls back to the fallback language if the string is missing.
    [NotNull]
    public string Get([CanBeNull] string key, [NotNull] params string[] par)
    {
        if (par == null) throw new ArgumentNullException(nameof(par));
        // A null key gives "??null". A key missing from both dictionaries gives "?" followed by
        // the key.
        if (key == null) return "??null";
        if (repo.curDict.ContainsKey(key))
        {
            string s = repo.curDict[key];
            if (s == null) throw new ArgumentNullException(nameof(s));
            var curLang = ApplyHyphenation(s);
            // "$1" is replaced by par[0], "$2" by par[1], and so on.
            for (int i = 0; i < par.Length; i++)
            {
                curLang = curLang.Replace("$" + (i + 1), par.SafeGetByIndex(i));
            }

            return curLang;
        }

        // FallbackDict throws if the current language has no "fallback" entry or names an unloaded
        // language.
        if (repo.FallbackDict().ContainsKey(key))
        {
            string fb = repo.FallbackDict()[key];
            if (fb == null) throw new NullReferenceException("fb");
            var fbLang = ApplyHyphenation(fb);
            for (int i = 0; i < par.Length; i++)
            {
                fbLang = fbLang.Replace("$" + (i + 1), par.SafeGetByIndex(i));
            }

            return fbLang;
        }

        return "?" + key;
    }

    /// Replace escaped line breaks with <br> and underscores with soft hyphens.
    private string ApplyHyphenation(string s)
    {
        // "\\n" matches a literal backslash followed by n, as written in the text files, not a
        // real line break.
        return s.Replace("\\n", "<br>").Replace("_", "\u00AD");
    }

    /// Similar to Get(), but returns null if the translation is missing.
    [CanBeNull]
    public string SafeGet([NotNull] string key)
    {
        // Only the current language is checked, so a key present only in the fallback yields null.
        return !repo.curDict.ContainsKey(key) ? null : Get(key);
    }
}
