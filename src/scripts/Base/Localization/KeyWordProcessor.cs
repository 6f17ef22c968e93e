using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class KeyWordProcessor
{
    /// Current keyword set as [(keyword, translation, description)]
    private List<(string, string, string)> KeywordSetRaw;

    /// Current keyword set as [(keyword, translation, description)] including lowercase variants.
    private List<(string, string, string)> KeywordSet;

    /// Reset the keyword set, but otherwise keep internal data structures
    /// allocated to avoid reallocating them every time a keyword processor
    /// is called
    public void Reset()
    {
        // Both caches are rebuilt lazily on the next GetKeywordSet call, so call this whenever
        // curDict changes (e.g. on a language switch); otherwise the old language's keywords stay
        // in use.
        KeywordSet = null;
        KeywordSetRaw = null;
    }

    
    [Inject] [NotNull] private LocalizationRepo repo;

    /// Remove ##-words from a description string.
    [NotNull]
    public string StripKeywords([NotNull] string desc)
    {
        foreach (var kwd in GetKeywordSet())
        {
            // Every occurrence is replaced, and a null translation removes the keyword entirely.
            if (!desc.Contains(kwd.Item1)) continue;
            desc = desc.Replace(kwd.Item1, kwd.Item2 ?? "");
        }

        return desc;
    }
    
    /// Replace keywords with their translations wrapped in pre and post.
    /// The descriptions of all keywords found are returned in the hints out parameter.
    [NotNull]
    public string Process([CanBeNull] string text, out List<string> hints, [NotNull] string pre = "", [NotNull] string post = "")
    {
        hints = new List<string>();
        
        // hints is assigned first so the out parameter is never null, even for null text.
        if (text == null) return "";
        if (pre == null) throw new ArgumentNullException(nameof(pre));
        if (post == null) throw new ArgumentNullException(nameof(post));
        
        var seps = "\"().,:; ".ToCharArray();
        foreach (var kwd in GetKeywordSet())
        {
            if (!text.Contains(kwd.Item1)) continue;
            // The hint is the text glued to the first occurrence, up to the next separator or the
            // end of the text. For example, in "##fireball, x" the hint is "ball".
            int kwdLoc = text.IndexOf(kwd.Item1, StringComparison.Ordinal);
            int afterKwd = kwdLoc + kwd.Item1.Length;
            int nextSep =
                seps.Select(c => text.IndexOf(c, afterKwd)).Where(e => e != -1).Concat(new[] {text.Length})
                    .OrderBy(e => e).FirstOrDefault();
            string hint = text.Substring(afterKwd, nextSep - afterKwd);
            // Every occurrence with that same suffix is wrapped. Occurrences with a different
            // suffix stay untouched by this keyword.
            text = text.Replace(kwd.Item1 + hint, pre + kwd.Item2 + hint + post);
            // The lowercase and capitalized variants share one description, so deduplication keeps
            // it to a single hint.
            if (!hints.Contains(kwd.Item3)) hints.Add(kwd.Item3);
        }

        return text;
    }

    /// Retrieve current keyword set, with uppercase and lowercase.
    [NotNull]
    public List<(string, string, string)> GetKeywordSet()
    {
        // Raw entries come first, then a variant rebuilt as "##" plus the rest passed through
        // Capitalize. Null or empty translations are kept unchanged.
        return KeywordSet ??= GetKeywordSetRaw().Concat(GetKeywordSetRaw().Select((e) => (
            "##" + e.Item1.Substring(2).Capitalize(),
            string.IsNullOrEmpty(e.Item2) ? e.Item2 : e.Item2.Capitalize(),
            e.Item3
        ))).ToList();
    }

    /// Retrieve keyword set without modifications.
    [NotNull]
    private IEnumerable<(string, string, string)> GetKeywordSetRaw()
    {
        // A "##" key only counts if a matching "<key>.Desc" entry exists, e.g. "##fire" needs
        // "##fire.Desc". Underscores become soft hyphens.
        return KeywordSetRaw ??= repo.curDict
            .Where(e => e.Key != null && e.Key.StartsWith("##") && repo.curDict.ContainsKey(e.Key + ".Desc"))
            .Select(e => (e.Key, e.Value?.Replace("_", "\u00AD"), repo.curDict[e.Key + ".Desc"]?.Replace("_", "\u00AD") ))
            .ToList();
    }
}
