/*
 * When the player's LocalizationHelp setting is on, Export runs once through NextFrameManager5 and
 * writes one report per loaded language into pathLibrary.Directory. Each report first lists the
 * errors LocalizationRepo logged for that language, then every English key the language lacks,
 * sorted by key, as "key = English text" lines.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMenu, false)]
public class LocalizationMissingStringFinder
{
    [Inject] [NotNull] private PathLibrary pathLibrary;
    [Inject] [NotNull] private LocalizationRepo localizationRepo;
    [Inject] [NotNull] private LocalizationStyleChecker localizationStyleChecker;
    [Inject] [NotNull] private NextFrameManager5 nextFrameManager5;
    [Inject] [NotNull] private PlayerSettings playerSettings;

    [Inject]
    private void Init()
    {
        if (playerSettings.LocalizationHelp)
        {
            // Export is registered with nextFrameManager5 instead of running during injection, and
            // only when the setting is on.
            nextFrameManager5.Register(Export);
        }
    }

    private void Export()
    {
        // Runs before the errors dictionary is read below.
        localizationStyleChecker.Init();
        foreach (var entry in localizationRepo.allDicts)
        {
            if (entry.Key == null) throw new NullReferenceException("entry.Key");
            if (entry.Value == null) throw new NullReferenceException("entry.Value");
            string outp = "### Errors and warnings for " + entry.Key + "\n\n";
            if (localizationRepo.errors.ContainsKey(entry.Key))
            {
                foreach (string e in localizationRepo.errors[entry.Key].NN("errors"))
                {
                    outp += "# " + e + "\n";
                }
            }

            outp += "\n\n\n### Missing strings for " + entry.Key + "\n\n";


            bool missing = false;
            // English is the reference set, so the English dictionary itself never has missing
            // keys.
            foreach (var e in localizationRepo.allDicts["English"].NN("?")
                .Where(e => e.Key != null && !entry.Value.ContainsKey(e.Key))
                .OrderBy(e => e.Key))
            {
                outp += e.Key + " = " + e.Value + "\n";
                missing = true;
            }

            // A file is written only when at least one key is missing, so a language with logged
            // errors but no missing keys gets no file.
            if (missing)
            {
                Directory.CreateDirectory(pathLibrary.Directory);
                File.WriteAllText(Path.Combine(pathLibrary.Directory, "Missing_" + entry.Key + ".txt"), outp);
            }
        }
    }
}
