/*
 * Rewrites shorthand tokens in a string into TextMeshPro sprite tags. Parse first replaces the
 * fixed tokens in ALL, then wraps each sprite name known to SpriteSheetUpdater as #name#.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, scene: Bind.NoTestScene)]
public class IconParser
{
    [NotNull]
    private readonly Dictionary<string, string> ALL =
        new Dictionary<string, string> {
            { "#unhappy", "<sprite name=\"Happy\" color=\"#ff8888\">" },
            { "#happy", "<sprite name=\"Happy\" color=\"#88ff88\">" },
            { "#stats", "<sprite name=\"Stats\" color=\"#999999\">" },
            { "#person", "<sprite name=\"People\" color=\"#999999\">" },
            { "#product", "<sprite name=\"Product\" color=\"#ffff88\">" }
        };

    [Inject, NotNull] private SpriteSheetUpdater spriteSheetUpdater;

    [CanBeNull]
    public string Parse([CanBeNull] string text)
    {
        if (text == null) {
            return null;
        }
        foreach (var pair in ALL) {
            text = text.Replace(pair.Key, pair.Value);
        }
        // Replace is case-sensitive, and a dynamic token needs a # on both sides. For example, a
        // sprite named "Wood" turns "#Wood#" into a white sprite tag but leaves a bare "Wood"
        // unchanged. The Contains check only skips names that do not appear in the text.
        foreach (string n in spriteSheetUpdater.names) {
            if (text.Contains(n)) {
                var key = "#" + n + "#";
                var value = "<sprite name=\"" + n + "\" color=\"#ffffff\">";
                text = text.Replace(key, value);
            }
        }
        return text;
    }
}
