/*
 * Shows how many warning flag spawners are active with a live game object, refreshes that count on
 * each spawn or removal signal, and lets the player step the camera through those flags.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class WarningCountUpdater : MonoBehaviour
{
	[Inject] [NotNull] WarningFlagSpawnerList spawnerList;
	[Inject] [NotNull] CameraTarget           cameraTarget;
	[Inject] [NotNull] SelectionController    selectionController;

	string GetText()
	{
		return spawnerList.Count(s => s != null && s.active && s.gameObject != null).ToString();
	}
	
	[Inject]
	void Init([NotNull] Signal.WarningFlagSpawnedOrRemoved warningFlagSpawnedOrRemoved)
	{
		var text = GetComponentInChildren<TextMeshProUGUI>();
		if (text == null) throw new ArgumentNullException(nameof(text));
		
		text.text = GetText();
		
		warningFlagSpawnedOrRemoved.Listen(
			() =>
			{
				// The listener can outlive this component, so a destroyed updater or text is
				// skipped.
				if (this != null && text != null)
					text.text = GetText();
			});
	}
	
	public void Cycle()
	{
		var all = spawnerList.Where(s => s != null && s.active).Select(s => s.gameObject).Where(e => e != null);
		if (all.Any())
		{
			// Only the camera target picks which flag is next; its result, if not null, becomes
			// the selection.
			var go = cameraTarget.FollowNext(all);
			if (go != null)
				selectionController.SelectObject(go);
		}
	}
}
