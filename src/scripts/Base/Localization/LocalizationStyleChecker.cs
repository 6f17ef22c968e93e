/*
 * Checks the loaded localization dictionaries once, reporting each problem through repo.LogError
 * with its language rather than throwing. Init first runs style checks on every dictionary not
 * opted out, then checks that each object type needing localization has name and description
 * strings in each available language.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 3, true)]
public class LocalizationStyleChecker
{
    [Inject] [NotNull] private LocalizationRepo repo;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    /// <summary>
    /// Set before the checks run, so a second Init call does nothing.
    /// </summary>
    private bool inited;

    public void Init()
    {
        if (inited) return;
        inited = true;
        CheckStyle();
        FindMissings();
    }

    private void FindMissings()
    {
        foreach (var language in repo.AvailableLanguages)
        {
            var dict = repo.allDicts[language];
            foreach (var ot in objectTypeRepo.All.Where(e => e.NeedsLocalization))
            {
                // Each object type with NeedsLocalization needs two keys: "ObjectType.<name>" and
                // "ObjectType.<name>.Desc".
                if (!dict.ContainsKey("ObjectType." + ot.name))
                {
                    repo.LogError(language, "Missing string ObjectType." + ot.name);
                }

                if (!dict.ContainsKey("ObjectType." + ot.name + ".Desc"))
                {
                    repo.LogError(language, "Missing string ObjectType." + ot.name + ".Desc");
                }
            }
        }
    }

    private void CheckStyle()
    {
        // A dictionary holding the key "disableHyphenationCheck" skips every style check here,
        // including both length limits, not only the word check.
        foreach (var pair in repo.allDicts.Where(d => !d.Value.ContainsKey("disableHyphenationCheck")))
        {
            foreach (var entry in pair.Value)
            {
                var locale = pair.Key;
                if (entry.Value == null) throw new NullReferenceException("entry.Value");
                var len = entry.Value.Length;
                // Splits on spaces, hyphens and underscores, and drops any piece containing '#' or
                // '<'. For example, "Wasser-Aufbereitungsanlage" yields "Wasser" and
                // "Aufbereitungsanlage", and the latter is reported as 19/12.
                var words = from e1 in entry.Value.Split(' ').Where((e) => e != null)
                            from e2 in e1.Split('-').Where((e) => e != null)
                            from e3 in e2.Split('_').Where((e) => e != null)
                            where e3.IndexOf('#') == -1 && e3.IndexOf('<') == -1
                            select e3;
                if (words.Any())
                {
                    var longestWord =
                    words.Where((w) => w != null).OrderByDescending(w => w.Length).First().NN("?");
                    if (longestWord.Length > 12)
                    {
                        repo.LogError(locale, string.Format("Style: Excessive word length without hyphenation in {0}: {1} ({2}/12)", entry.Key, longestWord, longestWord.Length));
                    }
                }
                // A 30-character key name fails only the 25 limit below, while a 100-character
                // name fails both.
                if (entry.Key?.Contains("ObjectType") == true && len > 90)
                {
                    repo.LogError(locale, string.Format("Style: Excessive length for {0} ({1}/90)", entry.Key, len));
                }

                if (entry.Key?.Contains("ObjectType") == true && !entry.Key.Contains("Desc") && len > 25)
                {
                    repo.LogError(locale, string.Format("Style: Excessive length for {0} ({1}/25)", entry.Key, len));
                }
            }
        }
    }
}
