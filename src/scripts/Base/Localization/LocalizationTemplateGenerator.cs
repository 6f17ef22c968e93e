/*
 * When LocalizationHelp is on, Export runs through NextFrameManager5 and writes a translation
 * template: a few header comment lines about hyphenation checking, then every English entry sorted
 * by key as "key = value" lines, saved to pathLibrary.TemplateFile.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMenu, false)]
public class LocalizationTemplateGenerator
{
    [Inject] [NotNull] private PathLibrary pathLibrary;
    [Inject] [NotNull] private LocalizationRepo localizationRepo;
    [Inject] [NotNull] private NextFrameManager5 nextFrameManager5;
    [Inject] [NotNull] private PlayerSettings playerSettings;

    [Inject]
    private void Init()
    {
        if (playerSettings.LocalizationHelp)
        {
            nextFrameManager5.Register(Export);
        }
    }

    private void Export()
    {
        var outp = "# Localization template\n\n";

        outp += "# Comment the following line out to disable hyphenation checking:\n";
        outp += "# disableHyphenationCheck = true\n\n";

        outp += "# Change the following two lines:\n";
        foreach (var e in localizationRepo.allDicts["English"].NN("?").OrderBy(e => e.Key))
        {
            outp += e.Key + " = " + e.Value + "\n";
        }

        // Creates pathLibrary.Directory first, because File.WriteAllText does not create missing
        // directories.
        Directory.CreateDirectory(pathLibrary.Directory);

        File.WriteAllText(pathLibrary.TemplateFile, outp);
    }
}
