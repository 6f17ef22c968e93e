/*
 * Builds the map's objective groups from info data, fills each group with its objectives, and
 * starts groups one at a time as their conditions are met. CreateObjectivesForMap or
 * CreateObjectivesForInfoCollection must run first: it records startTime and fills
 * objectiveGroups. After that, a once-per-second poll picks the first inactive group that may
 * start, unlocks its buttons, fires the start signal and builds its UI. Starting a group resets
 * lastmessage, so groups are spaced at least MinimumTimeBetweenObjectives seconds apart.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.Linq;
using UnityEngine.Analytics;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ObjectiveWatchdog
{
    [NotNull]
    public readonly List<ObjectiveGroup> objectiveGroups = new List<ObjectiveGroup>();

    [NotNull]
    public readonly List<string> UnlockedButtons = new List<string>();

    /// <summary>
    /// Seconds that must pass after the last group start, or after a StartDelay call, before
    /// another group may start.
    /// </summary>
    const int MinimumTimeBetweenObjectives = 3;
    float lastmessage;

    float startTime;

    [Inject]
    [NotNull]
    MapInfo mapInfo;

    [Inject]
    [NotNull]
    ObjectiveFactory objectiveFactory;

    [Inject]
    [NotNull]
    Signal.StartObjectiveGroup startObjectiveGroup;

    [Inject(Optional = true)]
    WelmeraButtonLockerHighlighter lockerHighlighter;

    [Inject(Optional = true)]
    WorldController worldController;

    [Inject(Optional = true)]
    WinLossTracker ui;

    /// <summary>
    /// Polling is registered only when a WorldController was injected; without one, groups are
    /// never started automatically.
    /// </summary>
    [Inject]
    void Init([NotNull] EverySecondManager everySecondManager)
    {
        if (worldController != null)
        {
            everySecondManager.Register(CheckForStartableObjectiveGroup, null, nameof(CheckForStartableObjectiveGroup));
        }
    }

    internal void StartDelay()
    {
        lastmessage = Time.time;
    }

    public void CreateObjectivesForMap()
    {
        CreateObjectivesForInfoCollection(mapInfo);
    }

    public void CreateObjectivesForInfoCollection([NotNull] InfoCollection infoCollection)
    {
        IEnumerable<ObjectiveGroupInfo> objectiveGroupInfos = infoCollection.CIs<ObjectiveGroupInfo>();
        IEnumerable<ObjectiveInfo> objectiveInfos = infoCollection.CIs<ObjectiveInfo>();
        startTime = Time.time;
        TrackTutorialStart(objectiveGroupInfos);
        InstantiateGroupsAndObjectives(objectiveGroupInfos, objectiveInfos);
    }

    /// <summary>
    /// Reports the lowest TutorialNum other than -1. If there is none, FirstOrDefault gives 0 and
    /// no event is sent; for example, nums {-1, 3, 2} report "2".
    /// </summary>
    void TrackTutorialStart([NotNull] IEnumerable<ObjectiveGroupInfo> objectiveGroupInfos)
    {
        int tutorialNum = objectiveGroupInfos.Where(e => e != null).Select(i => i.TutorialNum).Where(i => i != -1)
            .OrderBy(i => i).FirstOrDefault();
        if (tutorialNum != 0)
        {
            AnalyticsEvent.TutorialStart(tutorialNum.ToString());
        }
    }

    public void InstantiateGroupsAndObjectives([NotNull] IEnumerable<ObjectiveGroupInfo> objectiveGroupInfos, [NotNull] IEnumerable<ObjectiveInfo> objectiveInfos)
    {
        if(objectiveGroupInfos == null)
            throw new ArgumentNullException(nameof(objectiveGroupInfos));
        if(objectiveInfos == null)
            throw new ArgumentNullException(nameof(objectiveInfos));
        // Replaces any previous groups, so calling this again rebuilds from scratch.
        objectiveGroups.Clear();
        foreach(ObjectiveGroup ogi in objectiveGroupInfos.Where(e => e != null).Select(ogi => new ObjectiveGroup(ogi)))
            objectiveGroups.Add(ogi);
        // Each objective must match exactly one group by GroupID, otherwise this throws; for
        // example, an objective with GroupID "a" and two groups with id "a" fails.
        foreach(Objectives.AbstractObjective o in objectiveInfos.Select(objectiveFactory.Create).NotNull())
        {
            var og = objectiveGroups.Where(g => g != null && g.info.GroupID == o.info.GroupID).ToList();
            if(!og.Any())
                throw new Exception("No group with id " + o.info.GroupID + ".");
            if(og.Count() > 1)
                throw new Exception("Multiple groups with id " + o.info.GroupID + ".");
            og.FirstOrDefault()?.objectives.Add(o);
        }
    }

    /// <summary>
    /// At most one group starts per tick, the first in list order that passes CanStart.
    /// </summary>
    void CheckForStartableObjectiveGroup()
    {
        ObjectiveGroup objectiveGroup = objectiveGroups.Where(ObjectiveGroup.IsNotActive).Where(CanStart)
            .FirstOrDefault();
        if(objectiveGroup != null)
            StartObjectiveGroup(objectiveGroup);
    }

    /// <summary>
    /// StartDelay comes first, so the 3-second gap counts from this start. Buttons are unlocked
    /// before the signal fires, and the group is marked active only after listeners have run.
    /// </summary>
    void StartObjectiveGroup([NotNull] ObjectiveGroup og)
    {
        StartDelay();
        UnlockButtonsForObjectiveGroup(og);
        startObjectiveGroup.Fire(og);
        og.active = true;
        if(ui != null)
            ui.CreateUIForObjectiveGroup(og);
    }

    bool CanStart([NotNull] ObjectiveGroup og)
    {
        // A WaitFor id that matches no group does not block. SingleOrDefault throws if two groups
        // share that id.
        if(!string.IsNullOrEmpty(og.info.WaitFor))
        {
            ObjectiveGroup objectiveGroup =
                objectiveGroups.SingleOrDefault(g => g != null && g.info.GroupID == og.info.WaitFor);
            if(objectiveGroup != null && !objectiveGroup.complete)
                return false;
        }

        // WaitForSeconds counts from startTime, the moment objectives were created; 0 means no
        // wait.
        if(og.info.WaitForSeconds != 0 && Time.time - startTime < og.info.WaitForSeconds)
            return false;

        if(Time.time < lastmessage + MinimumTimeBetweenObjectives)
            return false;

        return true;
    }

    void UnlockButtonsForObjectiveGroup([NotNull] ObjectiveGroup og)
    {
        if(og.info == null)
            throw new NullReferenceException("og.info");
        // Buttons are recorded in UnlockedButtons only when a highlighter exists to enable them.
        if(og.info.UnlockButtons != null && lockerHighlighter != null)
        {
            UnlockedButtons.AddRange(og.info.UnlockButtons);
            foreach(string b in og.info.UnlockButtons)
                lockerHighlighter.SetButtonEnabled(b, true);
        }
    }

    /// <summary>
    /// A map with no groups counts as won. Any null entry makes the result false.
    /// </summary>
    public bool IsWon()
    {
        if(objectiveGroups.Any())
            return objectiveGroups.All(og => og != null && og.complete);
        else
            return true;
    }

    /// <summary>
    /// A removed group no longer counts toward IsWon, so a finished group that is removed cannot
    /// block a win.
    /// </summary>
    internal void OnGroupDone([NotNull] ObjectiveGroup objectiveGroup)
    {
        objectiveGroups.Remove(objectiveGroup);
    }

    public void Clear()
    {
        objectiveGroups.Clear();
    }
}
