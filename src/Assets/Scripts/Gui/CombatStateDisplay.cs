/*
 * Shows a combat panel while a rally flag exists. Each combat-state change runs CheckShowPanel,
 * which builds the panel when a flag appears and destroys it once the flag is gone. The panel is
 * cloned from WinLossTracker's objective-group prefab and placed under it, then filled with eight
 * player slots, eight enemy slots and a cancel button. Each slot reads its icon and health through
 * callbacks indexed into the rally system's enemy claim, which refresh every second, and clicking
 * a slot makes the camera follow and select that unit. Container is the only state kept between
 * calls.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class CombatStateDisplay {
	/// <summary>
	/// Current panel instance, or null when none is shown; Unity's overloaded equality also treats
	/// a destroyed panel as null, which lets CheckShowPanel rebuild it later.
	/// </summary>
	private GameObject Container;

	[Inject, NotNull] private Localization     localization;
	[Inject, NotNull] private UIRepo           uiRepo;
	[Inject, NotNull] private CameraTarget     cameraTarget;
	[Inject, NotNull] private Signal.EverySecond   everySecond;
	[Inject, NotNull] private RallySystem          rallySystem;
	[Inject, NotNull] private Signal.CombatStateChanged combatStateChanged;
	[Inject, NotNull] private SelectionController      selectionController;

	[Inject]
	private void Init() {
		// Re-evaluates panel visibility on every combat-state change, so the panel tracks the
		// rally flag without polling.
		combatStateChanged.Listen(CheckShowPanel);
	}

	/// <summary>
	/// Also marked for injection, so it runs once at setup and shows the panel at once if a flag
	/// already exists.
	/// </summary>
	[Inject]
	public void CheckShowPanel() {
		if (this != null && Container != null) {
			if (rallySystem.rallyFlag == null) {
				UnityEngine.Object.Destroy(Container);
			}
		} else {
			if (rallySystem.rallyFlag != null) {
				CreatePanel();
			}
		}
	}

	private void CreatePanel() {
		var wlt = UnityEngine.Object.FindObjectOfType<WinLossTracker>().NN("WinLossTracker");
		Container = UnityEngine.Object.Instantiate(wlt!.prefabObjectiveGroup, wlt.transform).NN("waveGroup");
		Container.UIText(localization.Get("UI.CombatState.Title"));
		// The transform is used after the rows are added, to find and delete the prefab's Help and
		// IntroText children that this panel does not use.
		Transform groupTransform = Container!.transform.NN("?");
		var pad = Container.GetComponentNotNull<VerticalLayoutGroup>().padding;
		if (pad != null) {
			pad.bottom = -5;
		}

		// Rows are added in this order, so the vertical layout stacks players above enemies with
		// cancel last.
		AddButtonsPlayer();
		AddButtonsEnemies();
		AddButtonCancel();

		UnityEngine.Object.Destroy(groupTransform.Find("Help")       .NN("?").gameObject);
		UnityEngine.Object.Destroy(groupTransform.Find("IntroText").NN("?").gameObject);
		FitterRemover.Setup(Container.NN("?"));
		FitterRemover.Setup(wlt.gameObject);

	}

	private void AddButtonsPlayer() {
		if (Container == null) {
			throw new NullReferenceException("Container");
		}

		var containerPlayer = uiRepo.IconGridContainer(Container, 1, 8);
		containerPlayer.GetComponentNotNull<GridLayoutGroup>().padding.NN("?").left = -7;
		// Copying the loop counter into i gives each lambda its own index; capturing _i directly
		// would leave every slot reading index 8 after the loop ends.
		for(int _i = 0; _i < 8; _i++) {
			int     i = _i;
			// The icon refreshes every second, and the health bar refreshes every second and on
			// combat-state changes.
			uiRepo.ButtonIcon(containerPlayer)
				.UIIconTex(() => PlayerTex(i), everySecond)
				.UIProgressBar(() => PlayerHealth(i), everySecond, combatStateChanged)
				.UIDisableHighlight()
				.UIAction(()    => PlayerFocus(i));
		}
	}

	private void AddButtonsEnemies() {
		if (Container == null) {
			throw new NullReferenceException("Container");
		}

		var containerEnemy = uiRepo.IconGridContainer(Container, 1, 8);
		containerEnemy.GetComponentNotNull<GridLayoutGroup>().padding.NN("?").left = -7;
		for(int _i = 0; _i < 8; _i++) {
			int     i = _i;
			uiRepo.ButtonIcon(containerEnemy)
				.UIIconTex(() => EnemyTex(i), everySecond)
				.UIProgressBar(() => EnemyHealth(i), everySecond, combatStateChanged)
				.UIDisableHighlight()
				.UIAction(() => EnemyFocus(i));
		}
	}

	/// <summary>
	/// Cancel sits in its own grid container, so it lines up with the icon rows above it.
	/// </summary>
	private void AddButtonCancel() {
		if (Container == null) {
			throw new NullReferenceException("Container");
		}

		var containerLabel = uiRepo.IconGridContainer(Container, 1, 8);
		containerLabel.GetComponentNotNull<GridLayoutGroup>().padding.NN("?").left = -7;
		uiRepo.ButtonLabelIcon(containerLabel)
			.UIIcon("Close")
			.UIText(localization.Get("UI.CancelAttack"))
			.UIAction(AbortAttack);
	}

	/// <summary>
	/// Does nothing when there is no current claim.
	/// </summary>
	private void AbortAttack() {
		if (rallySystem.enemyClaim != null) {
			rallySystem.enemyClaim.UnAttack();
		}
	}

	/// <summary>
	/// Gives 0 for slots past the list's end, so with 3 attackers slots 3 to 7 show 0. A null
	/// colonist or a missing HitpointCC also gives 0.
	/// </summary>
	private float PlayerHealth(int i) {
		if (rallySystem.enemyClaim == null) return 0;
		if (rallySystem.enemyClaim.AttackingColonists.Count <= i) return 0;
		return rallySystem.enemyClaim.AttackingColonists[i]?.GetComponent<HitpointCC>()?.Health ?? 0;
	}

	[CanBeNull]
	private Texture2D PlayerTex(int i) {
		if (rallySystem.enemyClaim == null) return IconTextureBuffer.Get("Empty");
		if (rallySystem.enemyClaim.AttackingColonists.Count <= i) return IconTextureBuffer.Get("Empty");
		var attackingColonist = rallySystem.enemyClaim.AttackingColonists[i];
		return attackingColonist?.Meta().Icon;
	}

	private void PlayerFocus(int i) {
		if (rallySystem.enemyClaim == null) return;
		if (rallySystem.enemyClaim.AttackingColonists.Count <= i) return;
		var colonist = rallySystem.enemyClaim.AttackingColonists[i];
		if (colonist != null) {
			cameraTarget.Follow(colonist.gameObject);
			selectionController.SelectObject(colonist.gameObject);
		}
	}

	/// <summary>
	/// The enemy sequence is passed through NotNull() and enumerated twice per call, once to count
	/// it and once to reach index i.
	/// </summary>
	private float EnemyHealth(int i) {
		if (rallySystem.enemyClaim == null) return 0;
		if (rallySystem.enemyClaim.AttackingEnemies.NotNull().Count() <= i) return 0;
		return rallySystem.enemyClaim.AttackingEnemies.NotNull().ElementAt(i)?.GetComponent<HitpointCC>()?.Health ?? 0;
	}

	[CanBeNull]
	private Texture2D EnemyTex(int i) {
		if (rallySystem.enemyClaim == null) return IconTextureBuffer.Get("Empty");
		if (rallySystem.enemyClaim.AttackingEnemies.NotNull().Count() <= i) return IconTextureBuffer.Get("Empty");
		var attackingEnemy = rallySystem.enemyClaim.AttackingEnemies.NotNull().ElementAt(i);
		if (attackingEnemy != null && attackingEnemy.gameObject != null && attackingEnemy.gameObject.HasMeta()) {
			return attackingEnemy.Meta().Icon;
		} else {
			return IconTextureBuffer.Get("Empty");
		}
	}

	/// <summary>
	/// Uses the same bounds checks as EnemyHealth before it moves the camera and the selection.
	/// </summary>
	private void EnemyFocus(int i) {
		if (rallySystem.enemyClaim == null) return;
		if (rallySystem.enemyClaim.AttackingEnemies.NotNull().Count() <= i) return;
		var enemy = rallySystem.enemyClaim.AttackingEnemies.NotNull().ElementAt(i);
		if (enemy != null && enemy.gameObject != null) {
			cameraTarget.Follow(enemy.gameObject);
			selectionController.SelectObject(enemy.gameObject);
		}
	}
}
