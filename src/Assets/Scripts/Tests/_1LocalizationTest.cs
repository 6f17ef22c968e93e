/*
 * Checks localization through injected services. The repo must list English, the keyword processor
 * must turn "##" markers into text, and a keyword whose value is empty must vanish from the
 * output.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using ModestTree;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;

#pragma warning disable 618

namespace Tests
{
    [TestFixture]
    public class _1LocalizationTest : AbstractMapBasedTest
    {
        [Inject, NotNull] LocalizationRepo   localizationRepo;
        [Inject, NotNull] PlayerSettings     settings;
        [Inject, NotNull] KeyWordProcessor   keyWordProcessor;

        [UnityTest] public IEnumerator _1RunTestLocalizationPresent()
        {
            AssertThat(localizationRepo.AvailableLanguages.Count > 0);
            AssertThat(localizationRepo.AvailableLanguages.Contains("English"));
            yield return null;
        }

        [UnityTest] public IEnumerator _2TestKeywords()
        {
            // The language is set first so that keyword lookups resolve against the English
            // entries.
            settings.Language.Set("English");

            // The marker is dropped and any text before it is kept: "##mine" gives "mine" and
            // "bla##mine" gives "blamine".
            var r = keyWordProcessor.Process("##mine", out _);
            AssertEq(r, "mine");
            r = keyWordProcessor.Process("bla##mine", out _);
            AssertEq(r, "blamine");
            r = keyWordProcessor.Process("##minebla", out _);
            AssertEq(r, "minebla");
            // The two extra arguments wrap the result, so "##minebla" becomes "xmineblay". A
            // ".bla" suffix stays outside the wrapping, which gives "xmineblay.bla".
            r = keyWordProcessor.Process("##minebla", out _,
                "x","y");
            AssertEq(r, "xmineblay");
            r = keyWordProcessor.Process("##minebla.bla", out _,
                "x","y");
            AssertEq(r, "xmineblay.bla");
            yield return null;
        }

        [UnityTest] public IEnumerator _3TestEmptyKeyword()
        {
            settings.Language.Set("English");
            // Adds a "##blank" entry with an empty value plus its ".Desc" entry, then resets the
            // processor before the lookup that depends on them.
            localizationRepo.ParseLocalizationInfo(new LocalizationInfo {Language = "English", Content = "##blank=\n##blank.Desc=d"});
            keyWordProcessor.Reset();
            // An empty value removes the keyword entirely, so "a##blank" becomes "a".
            AssertEq(keyWordProcessor.Process("a##blank", out _), "a");
            yield return null;
        }
    }
}
