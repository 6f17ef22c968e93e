/*
 * Shows the player's fighter count in a child text that refreshes every second. It shows the total
 * alone when every fighter is at full health, and healthy/total otherwise. Cycle moves the camera
 * to the next fighter and selects it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class FighterReadyCountUpdater : MonoBehaviour {
	[Inject]
	[NotNull]
	private FactionUtil factionUtil;

	[Inject]
	[NotNull]
	private CameraTarget cameraTarget;

	[Inject]
	[NotNull]
	private SelectionController selectionController;

	/// <summary>
	/// Runs at injection and registers the refresh against this game object. It throws if there is
	/// no text child.
	/// </summary>
	[Inject]
	private void Init([NotNull] EverySecondManager ehs) {
		TextMeshProUGUI textComponent = GetComponentInChildren<TextMeshProUGUI>();
		if (textComponent == null) {
			throw new System.ArgumentNullException("text");
		}
		ehs.Register(delegate {
			textComponent.text = GetString();
		}, base.gameObject, "FighterReadyCountUpdater");
	}

	/// <summary>
	/// Does nothing when there are no fighters, and selects only if the camera returned an object.
	/// </summary>
	public void Cycle() {
		IEnumerable<GameObject> source = from e in factionUtil.All(Faction.Player).Where((ActorCC a) => a != null && a.workSystem.preference.IsFighter).Select((ActorCC e) => e.gameObject)
			where e != null
			select e;
		if (source.Any()) {
			GameObject gameObject = cameraTarget.FollowNext(source);
			if ((bool)gameObject) {
				selectionController.SelectObject(gameObject);
			}
		}
	}

	private int AllFighters => factionUtil.All(Faction.Player).Count((ActorCC a) => a != null && a.workSystem.preference.IsFighter);

	private int HealthyFighters => factionUtil.All(Faction.Player).Count((ActorCC a) => a != null && a.workSystem.preference.IsFighter && a.FullHealthy);

	private string GetString() {
		int healthyFighters = HealthyFighters;
		int allFighters = AllFighters;
		// Example: 5 of 5 healthy shows "5", and 3 of 5 shows "3/5".
		if (healthyFighters == allFighters) {
			return $"{allFighters}";
		}
		return $"{healthyFighters}/{allFighters}";
	}
}
