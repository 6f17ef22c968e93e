/*
 * Builds the list of tips once, when the container creates the single instance. GetRandomTip then
 * picks one of them at random, or returns a placeholder text when no tip keys were found.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New,Bind.As.Single)]
public class TipOfTheDayGenerator
{
    [NotNull]
    public readonly List<string> AllTips;
    
    private TipOfTheDayGenerator([NotNull]Localization localization)
    {
        // Keys TipOfTheDay.1 to TipOfTheDay.100 are probed, and null results are dropped, so gaps
        // are allowed: keys 1, 2 and 5 give three tips, each with the localized header in front.
        AllTips = Enumerable.Range(1, 100)
            .Select(i => localization.SafeGet("TipOfTheDay." + i))
            .Where(e => e != null)
            .Select(e => localization.Get("TipOfTheDay.Header") + " " + e)
            .ToList();

    }

    public string GetRandomTip()
    {
        if (!AllTips.Any())
        {
            return "(To tips specified)";
        }
        return AllTips.Random();
    }
}
