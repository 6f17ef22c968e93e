/*
 * Runs an actor's work as a coroutine loop. A queued task is taken first; otherwise the
 * profession's task generators are tried in order until one returns a task. That task's execution
 * is stepped once per frame, and skill XP is awarded when it finishes. Every task assigned through
 * this class has its resources reserved. On save, the current task, the queued task and the
 * preference are stored as JSON strings. On load, injection and the preference restore happen at
 * once, while tasks and the equipped tool are rebuilt in a later scheduled callback that
 * re-assigns them through SetTask and QueueTask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class ActorWorkSystem : ISerializationCallbackReceiver {
	/// <summary>
	/// Task being executed. Null tells the loop to find a new one. It is cleared after execution or
	/// Abort and is saved through _task.
	/// </summary>
	[NonSerialized] public Task task;
	/// <summary>
	/// Takes precedence over the generators the next time task is empty.
	/// </summary>
	[NonSerialized] public Task queuetask;
	public TaskType currentTask;
	[NonSerialized] [NotNull] public ActorCC actor;
	[NotNull] public ActorWorkPreference preference;
	[SerializeField]
	[NotNull] public ActorLevel levels;
	[NotNull] public ActorWorkSkillEvaluator skillEvaluator;

	[Inject]
	[NotNull]
	private InjectionFastPath injectionFastPath;

	[InjectOptional]
	[CanBeNull]
	private TaskTypeRepo taskCollection;

	[Inject]
	[NotNull]
	private Signal.ArrowUpdateRequest arrowUpdateRequest;

	[InjectOptional]
	[CanBeNull]
	private SelectionController selectionController;

	/// <summary>
	/// These string mirrors are written in OnBeforeSerialize and read back after deserialization.
	/// </summary>
	[SerializeField] private string _equippedToolOrWeapon;
	[SerializeField] private string _currentTask;
	[SerializeField] private string _task;
	[SerializeField] private string _queuetask;
	[SerializeField] private string _workPreference;
	/// <summary>
	/// Holds tasks rebuilt in OnDelayedDeserialize before they are assigned.
	/// </summary>
	private Task temptask;
	private Task tempqueuetask;
	/// <summary>
	/// Preference and skill evaluator are built through the container so they receive injections.
	/// The actor check uses Unity's bool conversion, so a destroyed actor also throws.
	/// </summary>
	public ActorWorkSystem([NotNull] ActorCC actor, [NotNull] ActorLevel levels, [NotNull] DiContainer diContainer) {
		if (!actor) {
			throw new System.ArgumentNullException("actor");
		}
		this.actor = actor;
		this.levels = levels ?? throw new System.ArgumentNullException("levels");
		preference = diContainer.InstantiateParams<ActorWorkPreference>(actor);
		skillEvaluator = diContainer.InstantiateParams<ActorWorkSkillEvaluator>(actor, levels);
	}

	/// <summary>
	/// Replaces any queued task and reserves the new one's resources at once, so they are held
	/// while it waits.
	/// </summary>
	public void QueueTask(Task qtask) {
		if (qtask == null) {
			throw new System.NullReferenceException("qtask");
		}
		queuetask = qtask;
		queuetask.ReserveResources();
	}

	internal void SetTask([NotNull] Task t) {
		task = t ?? throw new System.ArgumentNullException("t");
		task.ReserveResources();
	}

	/// <summary>
	/// The mood term is clamped to at least 0.5, so speed never falls below half of Speed times
	/// speedFactor. Example: Speed 2, speedFactor 1, SpeedMoodFactor 0.5 and modifier 0.4 give 2 ×
	/// 1 × 0.9 = 1.8.
	/// </summary>
	public float GetMovementSpeed() {
		return actor.type.Speed * actor.speedFactor * Mathf.Max(0.5f, 0.7f + actor.type.SpeedMoodFactor * actor.GetActorStateModifier());
	}

	/// <summary>
	/// The task undoes its work for the actor, then the field is cleared so the loop picks a new
	/// task.
	/// </summary>
	internal void Abort() {
		if (task != null) {
			task.Abort(actor);
			task = null;
		}
	}


	private void CheckLeaveHouse() {
		if (actor.house != null && !actor.CanAccess(actor.house)) {
			actor.house.RemoveInhabitant(actor);
		}
	}

	/// <summary>
	/// Keeps running while the actor exists, is alive and the handle is not cancelled.
	/// </summary>
	public IEnumerator TaskGeneratorLoop(bool immediately, [NotNull] ActorCC.ThreadHandle currentTaskLoop) {
		yield return null;
		// A non-immediate start waits about a quarter second, which cancellation cuts short.
		if (!immediately) {
			float waitUntil = Time.time + 0.25f;
			while (Time.time < waitUntil && !currentTaskLoop.cancelled) {
				yield return null;
			}
		}
		while ((bool)actor && (bool)actor.gameObject && !actor.dead && !currentTaskLoop.cancelled) {
			CheckLeaveHouse();
			if (task == null) {
				if (queuetask != null) {
					if (queuetask.actions == null) {
						throw new System.NullReferenceException("queuetask.actions");
					}
					task = queuetask;
					task.ReserveResources();
					queuetask = null;
				} else {
					// Each generator try costs one frame, because of the yield below. The search
					// stops at the first generator that yields a task.
					IEnumerator<TaskType> generators = actor.profession.GetBestTaskGenerator();
					while (actor != null && task == null && generators.MoveNext()) {
						if (currentTaskLoop.cancelled) {
							yield break;
						}
						TaskType generator = generators.Current;
						if (generator == null) {
							throw new System.NullReferenceException("generator");
						}
						// An exception in one generator is logged, and the next generator is
						// tried.
						try {
							float startTime = Time.time;
							// The generation time in milliseconds is recorded per generator name.
							int startTickCount = Environment.TickCount;
							Task generated = generator.Generator(actor);
							int endTickCount = Environment.TickCount;
							JobGenerationTimeTracker.Track(generator.name, endTickCount - startTickCount);
							if (generated != null) {
								generated.tasktype = generator;
								generated.ReserveResources();
								SetTask(generated);
							}
							float duration = Time.time - startTime;
							if (duration > 0.05f) {
								Debug.LogWarning($"Excessive time spent on job generation for {actor.name} {generator.name}: {duration}");
							}
						} catch (Exception ex) {
							Debug.LogError($"Error creating task {generator.name}: {ex}");
						}
						yield return null;
					}
				}
			}
			if (task != null) {
				actor.lastTaskWasIdleTask = task.tasktype?.idle ?? false;
				currentTask = task.tasktype;
				// Arrows are refreshed only while this actor is selected.
				if (selectionController != null && selectionController.SelectedActors.Contains(actor)) {
					arrowUpdateRequest.Fire();
				}
				// Tasks with a task group run with the evaluator's level, success and crit chances
				// for that group.
				if (task.tasktype != null && task.tasktype.taskGroup != null) {
					if (actor == null || actor.gameObject == null || task == null) {
						yield break;
					}
					IEnumerator executeAction = task.Execute(actor, skillEvaluator.GetTaskGroupLevel(task.tasktype.taskGroup), skillEvaluator.GetTaskGroupSuccessChance(task.tasktype.taskGroup), skillEvaluator.GetTaskGroupCritChance(task.tasktype.taskGroup));
					// One MoveNext per frame. An exception ends the task in the same way that
					// finishing does.
					while (!currentTaskLoop.cancelled) {
						try {
							if (!executeAction.MoveNext()) {
								break;
							}
						} catch (Exception ex2) {
							Debug.LogError($"Error in task execution for {(actor ? actor.GetName() : "?")}: {ex2}");
							break;
						}
						yield return null;
					}
					// XP is 0.125 × XPfactor, granted only if the task neither aborted nor was
					// cancelled. For example, XPfactor 2 gives 0.25.
					if (task != null && task.tasktype != null && !task.aborted && !currentTaskLoop.cancelled) {
						levels.AddTaskGroupLevelXP(task.tasktype.taskGroup, 0.125f * task.XPfactor);
					}
				} else {
					if (actor == null) {
						yield break;
					}
					// Tasks without a task group run at level 0, success 1 and crit 0, and run to
					// completion without a cancellation check.
					IEnumerator executeAction2 = task.Execute(actor, 0f, 1f, 0f);
					while (executeAction2.MoveNext()) {
						yield return null;
					}
				}
				task = null;
				// Skips the idle wait so the next task starts at once.
				continue;
			}
			// No task was found, so the loop waits half a second before searching again.
			float waitUntil2 = Time.time + 0.5f;
			while (Time.time < waitUntil2) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Re-links the non-serialized actor to this system and to its level and preference parts.
	/// </summary>
	public void Initialize([NotNull] ActorCC _actor) {
		if (_actor == null) {
			throw new System.ArgumentNullException("_actor");
		}
		actor = _actor;
		levels.Init(_actor);
		preference.Init(_actor);
	}

	/// <summary>
	/// Aborts only a task that contains a Sleep action.
	/// </summary>
	public void WakeUp() {
		if (task != null && task.actions.Any((AbstractAction a) => a is Sleep)) {
			Debug.Log("Waking up " + actor.GetName());
			Abort();
		}
	}

	public void OnBeforeSerialize() {
		SerializationUtil.MonoBehaviourToString(skillEvaluator.equippedToolOrWeapon, ref _equippedToolOrWeapon);
		_currentTask = currentTask?.name;
		_workPreference = JsonUtility.ToJson(preference);
		_task = JsonUtility.ToJson(task);
		_queuetask = JsonUtility.ToJson(queuetask);
	}

	/// <summary>
	/// currentTask is resolved by name only when the repo is present and knows that name; otherwise
	/// it keeps its value. Preference is overwritten in place and then re-injected.
	/// </summary>
	public void OnAfterDeserialize() {
		ExtInjection.Inject(this);
		if (taskCollection != null && !string.IsNullOrEmpty(_currentTask) && taskCollection.Contains(_currentTask)) {
			currentTask = taskCollection.Get(_currentTask);
		}
		if (preference == null) {
			throw new System.NullReferenceException("preference");
		}
		JsonUtility.FromJsonOverwrite(_workPreference, preference);
		if (preference == null) {
			throw new System.NullReferenceException("preference");
		}
		ExtInjection.Inject(preference);
		if (preference == null) {
			throw new System.NullReferenceException("preference");
		}
		DelayedDeserializationBehaviour.Schedule((System.Action)OnDelayedDeserialize);
	}

	/// <summary>
	/// Tasks are rebuilt, injected and their actions notified. Then the tool is re-equipped, and
	/// SetTask and QueueTask reserve resources again.
	/// </summary>
	private void OnDelayedDeserialize() {
		temptask = null;
		tempqueuetask = null;
		if (_task != null && _task != "") {
			temptask = JsonUtility.FromJson<Task>(_task);
			if (temptask != null) {
				temptask.InjectFrom(injectionFastPath);
				foreach (AbstractAction item in temptask.actions.NotNull<AbstractAction>()) {
					item.OnDelayedDeserialize();
				}
			}
		}
		if (_queuetask != null && _queuetask != "") {
			tempqueuetask = JsonUtility.FromJson<Task>(_queuetask);
			if (tempqueuetask != null) {
				tempqueuetask.InjectFrom(injectionFastPath);
				foreach (AbstractAction item2 in tempqueuetask.actions.NotNull<AbstractAction>()) {
					item2.OnDelayedDeserialize();
				}
			}
		}
		ToolCC component = null;
		SerializationUtil.StringToMonoBehaviour(_equippedToolOrWeapon, ref component);
		if ((bool)component) {
			component.Equip(actor);
		}
		if (temptask != null) {
			SetTask(temptask);
		}
		if (tempqueuetask != null) {
			QueueTask(tempqueuetask);
		}
	}
}
