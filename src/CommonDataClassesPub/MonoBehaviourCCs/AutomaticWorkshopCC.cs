/*
 * Runs a workshop's automatic production in a coroutine that never ends and polls about once a
 * second. A run needs the building to be enabled, not under construction, and to have empty output
 * boxes. It then uses the first recipe whose ingredients can be fetched. During a run it reserves
 * itself, plays effects and a box-closing animation, and waits the recipe's buildtime. If the
 * animation has several frames, it steps through them while waiting. It then executes the
 * production, frees itself and reopens the boxes. The job field is non-null only during a run, and
 * CurrentCompletion and the status string read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class AutomaticWorkshopCC: AbstractWorkshopCC, IProductionStatus, IWarningFlagTarget, IDisableableBuilding {
	/// <summary>
	/// Seconds between box animation frames, so closing takes four steps (about 0.6 s).
	/// </summary>
	private const float BoxOpenCloseDelay = 0.15f;

	[Inject, NotNull] private RecipieUtil recipieUtil;

	private float  productionStartTime;
	public  Recipe job;
	public  bool   BuildingEnabled = true;

	public override void InjectFrom(InjectionFastPath injectionFastPath) {
		base.InjectFrom(injectionFastPath);
		// Sets recipieUtil on this path too, which keeps the null check in FindJob from throwing.
		recipieUtil = injectionFastPath.recipieUtil;
	}

	public void ToggleBuildingEnabled() {
		BuildingEnabled = !BuildingEnabled;
	}

	public bool IsBuildingEnabled() {
		return BuildingEnabled;
	}

	public Recipe CurrentRecipe => job;

	public float CurrentCompletion {
		get {
			// A buildtime of 0 would divide by zero. Otherwise, with a buildtime of 10 and a start
			// 4.7 s ago, this returns 4 / 10 = 0.4.
			if (job == null || job.buildtime == 0) {
				return 0f;
			}
			return (float) ProductionTime / (job?.buildtime ?? 1);
		}
	}

	/// <summary>
	/// Whole seconds since the run started, rounded down.
	/// </summary>
	private int ProductionTime => Mathf.FloorToInt(Time.time - productionStartTime);

	public override void Start() {
		base.Start();
		WelmeraThreadDispatcher.Register(ProductionExecutor());
	}

	private IEnumerator ProductionExecutor() {
		yield return null;
		yield return null;
		yield return null;
		// Three frames pass first; if the object was destroyed meanwhile, the coroutine ends.
		if (this == null) {
			yield break;
		}

		var animationController = GetComponent<AnimationCC>();
		while (true) {
			if (this != null && enabled && !gameObject.HasComponent<ConstructionJobCC>()) {
				job = null;
				// Short-circuiting means FindJob only runs once the building is enabled and its
				// outputs are clear.
				if (BuildingEnabled && OutputBoxesEmpty() && FindJob(out List<GameObject> inputs)) {
					if (job == null) {
						throw new NullReferenceException("job");
					}

					this.Reserve(this);
					effects.StartProductionEffects();
					WelmeraThreadDispatcher.Register(CloseBoxes());
					productionStartTime = Time.time;
					if (animationController != null && type.AnimationMode == default && animationController.FrameCount > 1) {
						// Buildtime is split evenly over frames, e.g. 6 s over 3 frames shows each
						// frame for 2 s.
						for (int i = 0; i < animationController.FrameCount; i++) {
							animationController.SetFrameManual(i);
							float waitUntil = Time.time + (float) job!.buildtime / animationController.FrameCount;
							while (Time.time < waitUntil) {
								yield return null;
							}
						}
					} else {
						float waitUntil = Time.time + job!.buildtime;
						while (Time.time < waitUntil) {
							yield return null;
						}
					}

					// Consumes the inputs gathered by FindJob and ignores the produced objects.
					ExecuteProduction(null, job!, inputs, null, out List<GameObject> _);
					effects.StopProductionEffects();
					this.Free(this);
					WelmeraThreadDispatcher.Register(OpenBoxes());
				}
			}

			// Cleared after every pass so status reads idle between runs.
			job = null;
			float waitUntilNextCheck = Time.time + 1f;
			while (Time.time < waitUntilNextCheck) {
				yield return null;
			}
		}
	}

	public bool OutputBoxesEmpty() {
		// Null entries in outputBoxes are ignored; a box counts as full if its tile holds any
		// item.
		return outputBoxes.None(ob => ob != null && TileManager.GetNotNull(ob).itemsOnTile.Any());
	}

	private IEnumerator CloseBoxes() {
		for (int i = 1; i < 5; i++) {
			if (this == null || transform == null) {
				yield break;
			}

			foreach (var inputBox in inputBoxes) {
				inputBox.GetComponent<AnimationCC>()?.SetFrameManual(i);
			}
			foreach (var outputBox in outputBoxes) {
				outputBox.GetComponent<AnimationCC>()?.SetFrameManual(i);
			}

			float waitUntil = Time.time + BoxOpenCloseDelay;
			while (Time.time < waitUntil) {
				yield return null;
			}
		}
	}

	private IEnumerator OpenBoxes() {
		// Plays the closing frames backwards and ends on frame 0.
		for (int i = 4; i >= 0; i--) {
			if (this == null || transform == null) {
				yield break;
			}

			foreach (var inputBox in inputBoxes) {
				inputBox.GetComponent<AnimationCC>()?.SetFrameManual(i);
			}
			foreach (var outputBox in outputBoxes) {
				outputBox.GetComponent<AnimationCC>()?.SetFrameManual(i);
			}

			float waitUntil = Time.time + BoxOpenCloseDelay;
			while (Time.time < waitUntil) {
				yield return null;
			}
		}
	}

	public bool FindJob(out List<GameObject> inputs) {
		inputs = new List<GameObject>();
		if (type == null) {
			throw new NullReferenceException("type");
		}
		if (recipieUtil == null) {
			throw new NullReferenceException("recipieUtil");
		}

		// Recipes are tried in order, and the first with fetchable ingredients wins.
		foreach (var recipe in type.recipes) {
			var ingredients = recipieUtil.FetchIngredientsIT(recipe.inputs, InputPositions);
			if (ingredients != null) {
				inputs.AddRange(ingredients);
				job = recipe;
				return true;
			}
		}
		return false;
	}

	public string GetProductionStatusString() {
		if (job == null) {
			return "Workshop.Status.Idle";
		}
		return "Workshop.Status.Busy";
	}

	/// <summary>
	/// Never raises a warning.
	/// </summary>
	public override (bool, string) Warning() {
		return (false, "");
	}
}
