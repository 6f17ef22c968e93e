/*
 * Tracks an actor's skill levels per task group and per workshop type as floats capped at
 * MAXLEVEL, and creates each entry on first read. AddTaskGroupLevelXP and AddWorkshopLevelXP read
 * the current level, add a share that shrinks as the whole level rises, store the result and call
 * LevelupDisplay when the whole number changes. Init must supply the actor first. Unity
 * serialization flattens both dictionaries into parallel key and value lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
[Serializable]
public class ActorLevel : ISerializationCallbackReceiver
{
    [NotNull] public Dictionary<string, float> workshop = new Dictionary<string, float>();

    [NotNull] public Dictionary<TaskGroupInfo, float> taskgroup = new Dictionary<TaskGroupInfo, float>();

    private ActorCC actor;
    private const int MAXLEVEL = 10;

    [Inject] [NotNull] private PopupFactory popupFactory;

    [Inject] [NotNull] private Signal.EventHappened eventHappened;

    [Inject] [NotNull] private Signal.VictoryEvent victoryEvent;

    [Inject] [NotNull] private Localization localization;

    [Inject] [NotNull] private TaskGroupRepo taskGroupRepo;

    /// <summary>
    /// Raises only the starting values of levels created afterwards; existing entries keep theirs.
    /// </summary>
    private float add;

    public void AddToAllLevels(float ociAddXpLevels)
    {
        this.add += ociAddXpLevels;
    }

    public void Init([NotNull] ActorCC _actor)
    {
        if (_actor == null)
        {
            throw new ArgumentNullException("_actor");
        }

        this.actor = _actor;
    }

    public float GetTaskGroupLevelBaseUnprocessed([CanBeNull] TaskGroupInfo tg)
    {
        if (tg == null)
        {
            return 0;
        }

        // Reading a missing level also stores it: player actors start between 0 and 4 plus add,
        // and others start at 0, as does any actor before Init has run.
        if (taskgroup.ContainsKey(tg) == false)
        {
            if (this.actor != null && this.actor.faction == Faction.Player)
            {
                taskgroup.Add(tg, UnityEngine.Random.value * 4 + add);
            }
            else
            {
                taskgroup.Add(tg, 0);
            }
        }

        return taskgroup[tg];
    }

    public float GetTaskGroupLevelBase([NotNull] TaskGroupInfo tg)
    {
        // Floors the level and raises 1.4 to it: 2.7 gives 1.4^2 = 1.96, and level 0 gives 1.
        return Mathf.Pow(1.4f, Mathf.Floor(this.GetTaskGroupLevelBaseUnprocessed(tg)));
    }

    public float GetWorkshopLevelBase([NotNull] ObjectType wt)
    {
        // A new entry starts between 1 and 3.5 plus add for every faction, keyed by the type's
        // name.
        return workshop.GetOrCreate(wt.name, 1 + UnityEngine.Random.value * 2.5f + add);
    }

    public void AddTaskGroupLevelXP([NotNull] TaskGroupInfo tg, float amount = 0.25f)
    {
        if (tg.IsNull() || this.actor.IsNull())
        {
            return;
        }

        if (this.actor.type.GainsExperience == false)
        {
            return;
        }

        if (this.actor.faction != Faction.Player)
        {
            return;
        }

        float l1 = this.GetTaskGroupLevelBaseUnprocessed(tg);

        if (l1 < MAXLEVEL)
        {
            // The divisor is 3 + 2^floor(l1): at 2.5 it is 7, so the default 0.25 with factor 1
            // adds about 0.036, while at level 0 it adds 0.0625.
            int x = 3 + (int) Mathf.Pow(2, Mathf.FloorToInt (l1));

            l1 += amount * tg.ExperienceFactor / x;

            if (l1 > MAXLEVEL)
            {
                l1 = MAXLEVEL;
            }

            // taskgroup still holds the old level here because AddReplace comes after this check;
            // storing first would hide every level-up.
            if (this.actor != null &&
               this.actor.transform != null &&
               Mathf.FloorToInt(taskgroup[tg]) != Mathf.FloorToInt(l1))
            {
                LevelupDisplay(l1, tg.LocalizedName);
            }
        }

        // A level already at or above MAXLEVEL skips the gain and is passed back unchanged.
        taskgroup.AddReplace(tg, l1);
    }

    /// <summary>
    /// Shows a level-up thought bubble if the actor has a spawner, sends the localized message
    /// through both signals and spawns a yellow popup with the floored level.
    /// </summary>
    private void LevelupDisplay(float level, [CanBeNull] string tgLocalizedName)
    {
        if (this.actor != null && this.actor.gameObject != null)
        {
            ThoughtBubbleSpawnerCC tbs = this.actor.gameObject.GetComponent<ThoughtBubbleSpawnerCC>();
            if (tbs != null)
            {
                tbs.EnQueue("levelup");
            }

            string msg = localization.Get("Message.LevelUp",
                this.actor.GetName() ?? "",
                Mathf.RoundToInt(level).ToString(),
                tgLocalizedName ?? "");

            eventHappened.Fire(new MessageInfo(msg, "star", this.actor.gameObject, this.actor.GetTile ()));
            victoryEvent.Fire("levelup", msg);

            popupFactory.Create(this.actor.SafePosition(), Color.yellow, tgLocalizedName + "\nLVL↑ " + Mathf.FloorToInt(level));
        }
    }

    public void AddWorkshopLevelXP(ObjectType wt, float amount = 0.25f)
    {
        if (wt == null)
        {
            throw new NullReferenceException("wt");
        }

        if (this.actor == null)
        {
            throw new NullReferenceException("actor");
        }

        if (this.actor.faction != Faction.Player)
        {
            return;
        }

        // Unlike task-group experience, there is no GainsExperience check and no experience
        // factor, and the gain is applied even at MAXLEVEL, where the clamp below holds the value.
        float l1 = this.GetWorkshopLevelBase(wt);

        int x = 3 + (int) Mathf.Pow(2, Mathf.FloorToInt(l1));
        l1 += amount / x;

        if (l1 > MAXLEVEL)
        {
            l1 = MAXLEVEL;
        }

        if (Mathf.FloorToInt(workshop[wt.name]) != Mathf.FloorToInt(l1))
        {
            if (this.actor != null &&
                this.actor.transform != null)
            {
                LevelupDisplay(l1, wt.localizedName);
            }
        }

        workshop.AddReplace(wt.name, l1);
    }

    [SerializeField] private List<string> _taskgrouplevelK;
    [SerializeField] private List<float> _taskgrouplevelV;

    [SerializeField] private List<string> _workshoplevelK;
    [SerializeField] private List<float> _workshoplevelV;

    public void OnBeforeSerialize()
    {
        // Both lists use the same null filter, so keys and values stay index-aligned; task groups
        // are stored by name.
        this._taskgrouplevelK = taskgroup.Where(e => e.Key != null).Select(e => e.Key.name).ToList();
        this._taskgrouplevelV = taskgroup.Where(e => e.Key != null).Select(e => e.Value).ToList();

        this._workshoplevelK = workshop.Where(e => e.Key != null).Select(e => e.Key).ToList();
        this._workshoplevelV = workshop.Where(e => e.Key != null).Select(e => e.Value).ToList();
    }

    public void OnAfterDeserialize()
    {
        // Names resolve through the injected taskGroupRepo; a null name throws, and the value list
        // must be at least as long as the key list.
        taskgroup = new Dictionary<TaskGroupInfo, float>();
        if (this._taskgrouplevelK != null && this._taskgrouplevelV != null)
        {
            for (int i = 0; i < _taskgrouplevelK.Count; i++)
            {
                string e = this._taskgrouplevelK.ElementAt(i);
                if (e == null)
                {
                    throw new NullReferenceException("e");
                }

                taskgroup.Add(taskGroupRepo.Get(e), this._taskgrouplevelV.ElementAt(i));
            }
        }

        workshop = new Dictionary<string, float>();
        if (this._workshoplevelK != null && this._workshoplevelV != null)
        {
            for (int i = 0; i < _workshoplevelK.Count; i++)
            {
                string e = this._workshoplevelK.ElementAt(i);
                if (e == null)
                {
                    throw new ArgumentNullException("e");
                }

                workshop.Add(e, this._workshoplevelV.ElementAt(i));
            }
        }
    }
}
