/*
 * Saves the watchdog's objective groups and objectives as two info lists, plus the names of
 * unlocked buttons. On load it rebuilds the objectives and re-enables those buttons.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Serializable]
public class SerializedObjectives {
    
    public System.Collections.Generic.List<ObjectiveGroupInfo> objectiveGroupInfos;
    public System.Collections.Generic.List<ObjectiveInfo> objectiveInfos;
    public System.Collections.Generic.List<string> unlockedButtons;

    [InjectOptional] private WelmeraButtonLockerHighlighter lockerHighlighter;
    [Inject][NotNull] private ObjectiveWatchdog watchdog;
    

    [NotNull]
    public SerializedObjectives Serialize() {
        
        // Group infos and objective infos are collected separately, with null groups and null
        // objectives skipped, and the watchdog rebuilds them from both lists together.
        objectiveGroupInfos = watchdog.objectiveGroups
            .Where(e => e != null)
            .Select(og => og.info)
            .ToList();
        objectiveInfos = watchdog.objectiveGroups
            .Where(e => e != null)
            .SelectMany(og => og.objectives)
            .Where(e => e != null)
            .Select(o => o.info)
            .ToList();

        unlockedButtons = watchdog.UnlockedButtons;

        return this;
    }

    [NotNull]
    public IEnumerator Deserialize() {
        this.Inject();
        
        if (objectiveInfos != null && objectiveGroupInfos != null)
            watchdog.InstantiateGroupsAndObjectives(objectiveGroupInfos, objectiveInfos);
        
        // Buttons are re-enabled only when the optional highlighter was injected.
        if (unlockedButtons != null && lockerHighlighter != null) {
            foreach (var unlockedButton in unlockedButtons) {
                lockerHighlighter.SetButtonEnabled(unlockedButton, true);
            }
        }
        
        yield return null;
    }
}
