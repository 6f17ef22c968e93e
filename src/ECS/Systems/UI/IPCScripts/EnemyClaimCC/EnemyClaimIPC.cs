/*
 * Drives the info panel for a selected enemy claim. The panel holds twelve enemy slots, twelve
 * colonist fighter slots, a strength comparison and an attack toggle. Initialize stores the claim
 * in a static field that every getter reads, including the static ones. It then fires the death,
 * taming and priority signals so the bound widgets refresh at once. Each widget is bound to a
 * getter and re-evaluated on the once-per-second tick or on the signals listed beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using UnityEngine.Events;

public class EnemyClaimIPC : AbstractIPC
{
	/// <summary>
	/// Static, so it is shared by every panel instance and is readable from the static getters;
	/// when it is null, the getters return "?", zero, false, null or the Empty icon.
	/// </summary>
	[CanBeNull]
	private static EnemyClaimCC selectedClaim;

	#region  Dependency Injection
	[Inject, NotNull]
	private CameraTarget cameraTarget;
	[Inject, NotNull]
	private RallySystem rallySystem;
	[Inject, NotNull, ItemNotNull]
	private List<EnemyClaimCC> enemyclaims;
	[Inject, NotNull]
	private SelectionController selectionController;
	[Inject, NotNull]
	private Signal.ActorDied actorDied;
	[Inject, NotNull]
	private Signal.TaskPriorityChanged taskPriorityChanged;
	[Inject, NotNull]
	private Signal.TamingStateChanged tamingStateChanged;
	[Inject, NotNull]
	private Signal.CombatStateChanged combatStateChanged;
	[Inject, NotNull]
	private Signal.SoundEvent soundEvent;
	#endregion

	public override void Initialize([CanBeNull] object o)
	{
		// An argument that is not a claim yields null here rather than an exception.
		selectedClaim = o as EnemyClaimCC;
		actorDied.Fire();
		tamingStateChanged.Fire();
		taskPriorityChanged.Fire();
	}

	public override void UpdateUI()
	{
		PanelEnemies();
		PanelColonists();
		PanelAttack();
	}

	private void PanelAttack()
	{
		// The strength text and colour are re-read every second and whenever a priority, taming or
		// death signal fires.
		uiRepo.Label(gameObject)
			.UIText(RelativeStrength, everySecond, taskPriorityChanged, tamingStateChanged, actorDied)
			.UIColorText(RelativeStrengthColor, everySecond, taskPriorityChanged, tamingStateChanged, actorDied)
			.UITooltip("UI.AttackCamp");

		uiRepo.ButtonLabelIcon(gameObject)
			.UIText(localization.Get("UI.AttackCamp"))
			.UIIcon("Fight")
			.UITooltip("UI.AttackCamp")
			.UIEnabled(() => AttackEnabled(), everySecond, combatStateChanged)
			.UIAction(Attack);
	}

	/// <summary>
	/// Divides the summed enemy strength by the summed colonist fighter strength and picks a
	/// bucket: below 0.4 Inferior, below 0.75 Low, below 1.25 Equal, below 2 Hard, otherwise
	/// Overwhelming. For example, 30 enemy against 40 colonist gives exactly 0.75, which misses Low
	/// and lands in Equal.
	/// </summary>
	private string RelativeStrength()
	{
		if(selectedClaim != null)
		{
			float enemyStrength = selectedClaim.ValidEnemiesToDefeat.Select(ActorToStrength).Sum();
			float colonistStrength = selectedClaim.AvailableColonistFighters.Select(ActorToStrength).Sum();

			// With zero colonist strength the float division gives infinity, or NaN when both sums
			// are zero; both fail every comparison below and fall through to Overwhelming.
			float ratio = enemyStrength / colonistStrength;

			if(ratio < 0.4)
			{
				return localization.Get("UI.RelativeStrength.Inferior");
			}
			if(ratio < 0.75)
			{
				return localization.Get("UI.RelativeStrength.Low");
			}
			if(ratio < 1.25)
			{
				return localization.Get("UI.RelativeStrength.Equal");
			}
			if(ratio < 2)
			{
				return localization.Get("UI.RelativeStrength.Hard");
			}
			return localization.Get("UI.RelativeStrength.Overwhelming");
		}
		return "?";
	}

	/// <summary>
	/// Null entries count as zero so that sums over lists with gaps still work; otherwise the
	/// estimate is built from the actor's attack damage and the hitpoints on its HitpointCC.
	/// </summary>
	private float ActorToStrength([CanBeNull] ActorCC a)
	{
		if(a == null)
		{
			return 0;
		}
		return EnemyCampSpawner.EstimatedStrength(a.AttackDamage, a.gameObject.GetComponentNotNull<HitpointCC>().hitpoints);
	}

	/// <summary>
	/// Uses the claim's damage totals, not the strength sums behind the text: a ratio below 0.75
	/// gives easy, below 1.25 normal, otherwise hard, and no claim gives normal.
	/// </summary>
	private Color RelativeStrengthColor()
	{
		if(selectedClaim != null)
		{
			float ratio = selectedClaim.DamageEnemies / selectedClaim.DamageColonists;

			if(ratio < 0.4)
			{
				return UIRepo.ColorDiffEasy;
			}

			if(ratio < 0.75)
			{
				return UIRepo.ColorDiffEasy;
			}

			if(ratio < 1.25)
			{
				return UIRepo.ColorDiffNormal;
			}

			return UIRepo.ColorDiffHard;
		}

		return UIRepo.ColorDiffNormal;
	}

	private bool AttackEnabled()
	{
		return rallySystem.rallyFlag == null;
	}

	private void Attack()
	{
		if(AttackEnabled())
		{
			// True when the selected claim was already attacking before the loop below stands
			// every claim down.
			var wasNotAlreadyAttacking = selectedClaim != null && selectedClaim.attacking;

			// Every claim is told to stand down first, so the selected claim is the only one this
			// call can set attacking.
			foreach(var c in enemyclaims)
			{
				c.UnAttack();
			}
			
			// A second press on an attacking claim therefore leaves all claims stood down, while a
			// press on a different claim moves the attack to it.
			if(selectedClaim != null && !wasNotAlreadyAttacking)
			{
				selectedClaim.Attack();
			}
			
			// The sound plays on every enabled press, whether the press started or stopped an
			// attack.
			soundEvent.Fire("PlaceZone", null);
		}
	}

	private void PanelEnemies()
	{
		// The same getter is bound twice, once to the tick and once to deaths, so a kill updates
		// the total without waiting for the next second.
		uiRepo.Label(gameObject)
			.UIText(EnemyStrengthTotalText, everySecond)
			.UIText(EnemyStrengthTotalText, actorDied);

		GameObject iconContainer = uiRepo.IconGridContainer(gameObject, 1, 6);
		// Twelve fixed slots; slots past the enemy count show the Empty icon and zero health, and
		// GetEnemyColor disables them.
		for(int _i = 0; _i < 12; _i++)
		{
			// The copy is needed because the lambdas capture it; capturing _i would share one loop
			// variable, and every slot would read index 12 once the loop ends.
			int i = _i;
			uiRepo.LabelIcon(iconContainer)
				.UIIcon(GetEnemyIcon(i))
				.UIIconTex(() => GetEnemyIcon(i), tamingStateChanged, actorDied)
				.UIEnabled(() => GetEnemyColor(i), tamingStateChanged, actorDied)
				.UIProgressBar(() => GetEnemyHealth(i), everySecond, actorDied, infoPanelNewSelection)
				.UIAction(() => FollowEnemy(i))
				.UITooltip(()=> EnemyTooltip(i), TooltipPosition, TooltipPivot, TooltipAnchor);
		}

		uiRepo.HR(gameObject);
	}

	[CanBeNull]
	private string EnemyStrengthTotalText()
	{
		if(selectedClaim != null)
		{
			// Nulls are skipped before summing, and the total is rounded for display, so 12.6
			// shows as 13.
			float enemyStrength = selectedClaim.ValidEnemiesToDefeat.Where(e => e != null).Select(ActorToStrength).Sum();
			return localization.Get("UI.Recruit.Defeat", Mathf.RoundToInt(enemyStrength).ToString());
		}
		return "?";
	}

	private void FollowEnemy(int i)
	{
		// A missing claim or an empty slot gives null, and the camera and selection stay
		// unchanged.
		var selection = selectedClaim.Real()?.ValidEnemiesToDefeat.SafeGetByIndex(i)?.gameObject;
		if(selection != null)
		{
			cameraTarget.Follow(selection);
			selectionController.SelectObject(selection);
		}
	}

	[CanBeNull]
	private static Texture2D GetEnemyIcon(int i)
	{
		if(selectedClaim == null)
		{
			return IconTextureBuffer.Get("Empty");
		}
		ActorCC e = selectedClaim.ValidEnemiesToDefeat.NotNull().SafeGetByIndex(i);
		// An enemy whose GameObject is gone, or that has no meta, shows the Empty icon instead.
		if(e == null || e.gameObject == null)
		{
			return IconTextureBuffer.Get("Empty");
		}
		if(!e.gameObject.HasMeta())
		{
			return IconTextureBuffer.Get("Empty");
		}
		return e.Meta().Icon;
	}

	private static float GetEnemyHealth(int i)
	{
		if(selectedClaim == null)
		{
			return 0;
		}

		ActorCC selectedObject = selectedClaim.ValidEnemiesToDefeat.NotNull().SafeGetByIndex(i);

		if(selectedObject == null)
		{
			return 0;
		}

		// An actor without a HitpointCC shows an empty health bar.
		HitpointCC hc = selectedObject.GetComponent<HitpointCC>();
		if(hc != null)
		{
			return hc.Health;
		}

		return 0;
	}

	[CanBeNull]
	private static ToolTipInfo EnemyTooltip(int i)
	{
		if(selectedClaim == null)
		{
			return null;
		}

		ActorCC selectedObject = selectedClaim.ValidEnemiesToDefeat.NotNull().SafeGetByIndex(i);

		if(selectedObject == null)
		{
			return null;
		}

		return new ToolTipInfo(selectedObject.GetObjectType());
	}

	/// <summary>
	/// A slot is enabled only while the claim has more than i enemies; with 3 enemies, slots 0 to 2
	/// are enabled and 3 to 11 are not.
	/// </summary>
	private static bool GetEnemyColor(int i)
	{
		var claim = selectedClaim.Real();
		if(claim is null)
		{
			return false;
		}
		return claim.ValidEnemiesToDefeat.Count() > i;
	}

	private void PanelColonists()
	{
		uiRepo.Label(gameObject)
			.UIText(ColonistStrengthTotalText, everySecond, actorDied);

		GameObject iconContainer = uiRepo.IconGridContainer(gameObject, 1, 6);
		// Colonist slots refresh their icon and enabled state on taming and priority signals
		// rather than on deaths, while health still follows the tick and deaths.
		for(int _i = 0; _i < 12; _i++)
		{
			int i = _i;
			uiRepo.LabelIcon(iconContainer)
				.UIIcon(GetColonistIcon(i))
				.UIIconTex(() => GetColonistIcon(i), tamingStateChanged, taskPriorityChanged)
				.UIEnabled(() => GetColonistColor(i), tamingStateChanged, taskPriorityChanged)
				.UIProgressBar(() => GetColonistHealth(i), everySecond, actorDied, infoPanelNewSelection)
				.UIAction(() => FollowColonist(i));
		}

		uiRepo.HR(gameObject);
	}

	[CanBeNull]
	private string ColonistStrengthTotalText()
	{
		if(selectedClaim != null)
		{
			// The strength of the available fighters is summed with nulls skipped, then rounded
			// for display.
			float enemyStrength = selectedClaim.AvailableColonistFighters.Where(e => e != null).Select(ActorToStrength).Sum();
			return localization.Get("UI.Colonists", Mathf.RoundToInt(enemyStrength).ToString());
		}
		return "?";
	}

	private void FollowColonist(int i)
	{
		// With no claim there is nothing to follow.
		if(selectedClaim == null)
		{
			return;
		}
		var selection = selectedClaim.AvailableColonistFighters.SafeGetByIndex(i)?.gameObject;
		if(selection != null)
		{
			cameraTarget.Follow(selection);
			selectionController.SelectObject(selection);
		}
	}

	[CanBeNull]
	private static Texture2D GetColonistIcon(int i)
	{
		if(selectedClaim == null)
		{
			return IconTextureBuffer.Get("Empty");
		}

		var e = selectedClaim.AvailableColonistFighters.SafeGetByIndex(i)?.gameObject;
		if(e == null)
		{
			return IconTextureBuffer.Get("Empty");
		}

		return e.Meta().Icon;
	}

	private bool GetColonistColor(int i)
	{
		 var claim = selectedClaim.Real();
		if(claim is null)
		{
			return false;
		}

		// Same rule as the enemy slots, applied to the available colonist fighters.
		return claim.AvailableColonistFighters.Count() > i;
	}

	private static float GetColonistHealth(int i)
	{
		if(selectedClaim == null)
		{
			return 0;
		}
		var selectedObject = selectedClaim.AvailableColonistFighters.SafeGetByIndex(i)?.gameObject;

		if(selectedObject == null)
		{
			return 0;
		}

		HitpointCC hc = selectedObject.GetComponent<HitpointCC>();
		if(hc != null)
		{
			return hc.Health;
		}

		return 0;
	}

}
