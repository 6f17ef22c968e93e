/*
 * Models one unit of work as an ordered queue of AbstractAction steps that an actor runs one after
 * another. A task is prepared with Init, which clears all state and takes a fresh id, plus the
 * chainable setters. Execute is then driven as a coroutine: it runs the head action to completion,
 * moves it to the finished list and re-reserves resources for the rest, or calls Abort when the
 * action was cancelled or the task aborted. Dependencies arrive through Zenject or through
 * InjectFrom, which also forwards them to every contained action. Unity serialization saves
 * pending actions as type names plus JSON and rebuilds them through the container on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

namespace Actions {
    [Serializable]
    public class Task : ISerializationCallbackReceiver {
        [NotNull]
        [Inject]
        private TaskTypeRepo taskCollection;
        [NotNull]
        [Inject]
        private DiContainer diContainer;
        [NotNull]
        [Inject]
        private TileEnumerator tileEnumerator;
        [NotNull]
        [Inject]
        private InjectionFastPath injectionFastPath;

        /// <summary>
        /// Pending steps; Execute always runs index 0 next. These are persisted through _actiontype
        /// and _actionrep rather than directly.
        /// </summary>
        [NonSerialized]
        [NotNull]
        [ItemNotNull]
        public readonly List<AbstractAction> actions = new List<AbstractAction>();
        /// <summary>
        /// Actions Execute has completed. They are not persisted and are cleared on load.
        /// </summary>
        [NonSerialized]
        [NotNull]
        [ItemNotNull]
        private readonly List<AbstractAction> finishedtasks = new List<AbstractAction>();
        /// <summary>
        /// Action Execute is currently running. Abort sets it to null, and Execute checks for that
        /// after each step.
        /// </summary>
        [NonSerialized]
        public AbstractAction activetask;
        [NonSerialized]
        public TaskType tasktype;
        [SerializeField]
        public bool aborted;
        /// <summary>
        /// Experience multiplier, default 1: SetExperienceFactorTier sets 2^(tier-1), and GivesNoXP
        /// sets 0.
        /// </summary>
        public float XPfactor = 1;
        /// <summary>
        /// Static counter shared by all Task instances; Init takes the next id from it.
        /// </summary>
        static int count;
        public int id;

        public string text1;
        public string text2;

        /// <summary>
        /// Task type name, written in OnBeforeSerialize and looked up in TaskTypeRepo on load.
        /// </summary>
        [SerializeField]
        private string _tasktype;
        /// <summary>
        /// Parallel to _actionrep: entry i is the class name of pending action i, and _actionrep
        /// holds that action's JSON.
        /// </summary>
        [SerializeField]
        private List<string> _actiontype;
        [SerializeField]
        private List<string> _actionrep;

        /// <summary>
        /// Throws when the fast path has no taskCollection. Pending, finished and active actions
        /// then all receive the same services.
        /// </summary>
        public void InjectFrom([NotNull] InjectionFastPath _injectionFastPath) {
            injectionFastPath = _injectionFastPath;
            taskCollection = injectionFastPath.taskCollection ?? throw new NullReferenceException(
                "taskCollection");
            diContainer = injectionFastPath.diContainer;
            tileEnumerator = injectionFastPath.tileEnumerator;
            foreach (var action in actions.NotNull())
                action.InjectFrom(injectionFastPath);
            foreach (var action in finishedtasks.NotNull())
                action.InjectFrom(injectionFastPath);
            activetask?.InjectFrom(injectionFastPath);
        }

        [NotNull]
        public Task SetTexts([CanBeNull] string _text1 = null, [CanBeNull] string _text2 = null) {
            text1 = _text1;
            text2 = _text2;
            return this;
        }
        /// <summary>
        /// Tier 1 gives 1, tier 3 gives 2² = 4, and tier 0 gives 0.5.
        /// </summary>
        [NotNull]
        public Task SetExperienceFactorTier(int tier) {
            XPfactor = Mathf.Pow(2, tier - 1);
            return this;
        }

        public override string ToString() {
            return actions.Select(a => a.ToString()).Cat(", ");
        }


        /// <summary>
        /// Resets every field so an instance can be reused. Each call consumes a new id, and the
        /// texts become empty strings rather than null.
        /// </summary>
        [NotNull]
        public Task Init([NotNull] params AbstractAction[] ats) {
            actions.Clear();
            finishedtasks.Clear();
            aborted = false;
            activetask = null;
            tasktype = null;
            XPfactor = 1;
            id = count++;
            text1 = text2 = "";
            foreach (var at in ats)
                actions.Add(at);
            return this;
        }

        [NotNull]
        public Task GivesNoXP() {
            XPfactor = 0;
            return this;
        }

        [NotNull]
        public Task SetXPFactor(float factor) {
            XPfactor = factor;
            return this;
        }


        public void Add([NotNull] AbstractAction init) {
            if (init == null) throw new ArgumentNullException(nameof(init));
            actions.Add(init);
        }

        /// <summary>
        /// Marks the task aborted, finishes every unfinished action in both lists, then cancels
        /// each pending action. If the actor is carrying something, it drops it on the nearest
        /// accessible free tile; when no tile is found, the carried item stays.
        /// </summary>
        public void Abort([NotNull] ActorCC actor) {
            aborted = true;
            AbortTasks();
            foreach (var action in actions)
                action.Cancel();
            if (actor != null) {
                var carryCC = actor.GetComponent<CarryCC>();
                if (carryCC != null && carryCC.carrying != null) {
                    var tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(actor);
                    if (tile != null) carryCC.Drop(tile);
                }
            }

            activetask = null;
        }

        /// <summary>
        /// Finish runs only on actions not yet finished, so no action is finished twice.
        /// </summary>
        private void AbortTasks() {
            foreach (var action in finishedtasks.Where(action => !action.finished)) {
                action.Finish();
            }

            foreach (var action in actions.Where(action => !action.finished)) {
                action.Finish();
            }
        }

        public void ReserveResources() {
            foreach (var action in actions)
                action.Reserve();
        }

        /// <summary>
        /// Each MoveNext of the inner action iterator costs one yielded frame, so every action runs
        /// frame by frame. Level, successChance and critChance are passed through unchanged to
        /// every action.
        /// </summary>
        [NotNull]
        public IEnumerator Execute(ActorCC actor, float level, float successChance, float critChance) {
            if (actor == null) throw new NullReferenceException("actor");
            if (actions == null) throw new NullReferenceException("actions");
            while (actions.Count > 0) {
                activetask = actions[0];
                if (activetask == null) throw new NullReferenceException("activetask");
                if (actor == null) break;

                actor.gameObject.GetComponent<AnimationCC>()?.SetAnimation(activetask.Animation);

                var taskExecute = activetask.TaskExecute(actor, level, successChance, critChance);

                while (taskExecute.MoveNext()) yield return null;

                // Abort sets activetask to null, so a null here means the task was aborted while
                // the action was running.
                if (activetask == null) {
                    Abort(actor);
                    break;
                }

                // Finish, record and dequeue in that order, so the next loop pass sees the
                // following action at index 0.
                activetask.Finish();
                finishedtasks.Add(activetask);
                actions.Remove(activetask);
                if (activetask == null || activetask.cancelled || aborted) {
                    Abort(actor);
                    break;
                }

                // Reservations are renewed for the remaining actions after every completed step.
                ReserveResources();
            }
        }

        /// <summary>
        /// Stores only the pending list. The active action is still in that list until it
        /// completes, so it is saved as pending; finished actions are not saved.
        /// </summary>
        public void OnBeforeSerialize() {
            _tasktype = tasktype?.name;
            _actiontype = new List<string>();
            _actionrep = new List<string>();
            foreach (var action in actions.ToList()) {
                _actiontype.Add(action.GetType().Name);
                _actionrep.Add(JsonUtility.ToJson(action));
            }
        }

        public void OnAfterDeserialize() {
            // Unity creates this object without Zenject, so dependencies come from the static fast
            // path before anything else is rebuilt.
            InjectFrom(ExtInjection.injectionFastPath);
            if (!string.IsNullOrEmpty(_tasktype)) tasktype = taskCollection.Get(_tasktype);
            finishedtasks.Clear();
            actions.Clear();
            if (_actiontype != null && _actionrep != null)
                for (var i = 0; i < _actiontype.Count; i++) {
                    // Types are resolved by name inside the Actions namespace. An unknown name
                    // throws instead of skipping the entry.
                    var _t = "Actions." + _actiontype[i];
                    var _type = Type.GetType(_t);
                    if (_type == null) throw new NullReferenceException("type " + _t);
                    // Creating the action through the container runs its injection first; the
                    // saved JSON then overwrites its serialized fields.
                    var _o = diContainer.Instantiate(_type) as AbstractAction;
                    if (_o == null) throw new NullReferenceException("o");
                    JsonUtility.FromJsonOverwrite(_actionrep[i], _o);
                    actions.Add(_o);
                }

            foreach (var action in actions.NotNull()) {
                action.InjectFrom(injectionFastPath);
                // Each restored action gets its OnDelayedDeserialize scheduled through
                // DelayedDeserializationBehaviour instead of being called right away.
                DelayedDeserializationBehaviour.Schedule(action.OnDelayedDeserialize);
            }
            foreach (var action in finishedtasks.NotNull())
                action.InjectFrom(injectionFastPath);
            activetask?.InjectFrom(injectionFastPath);
        }
    }
}
