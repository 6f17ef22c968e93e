/*
 * Builds a cargo summary panel. Each Initialise call replaces any previous panel with a new prefab
 * copy anchored bottom-left, adds a title, then fills a 3 by 6 grid with one button per distinct
 * cargo entry, labelled with its count.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class WorldMapCargoPanel : MonoBehaviour {

	[Zenject.Inject][NotNull]private GlobalInfo globalInfo;
	[Zenject.Inject][NotNull]private UIRepo uiRepo;
	private GameObject currentPanel;

	public void Initialise() {
		// Removing the old panel stops repeated calls from stacking copies.
		if (currentPanel != null) {
			Destroy(currentPanel);
		}

		currentPanel =
			Instantiate(
				    Resources.Load<GameObject>("ui/InfoBasePanel"), this.transform.NN().parent)
			    .NN("?");
		currentPanel.name = "Cargo panel";
		RectTransform transform = currentPanel.GetComponentNotNull<RectTransform>();
		transform.anchorMin = Vector2.zero;
		transform.anchorMax = Vector2.zero;
		transform.pivot     = new Vector2(0,0);
		transform.position  = Vector3.zero;
		
		uiRepo.Title(currentPanel).UIText("Cargo");

		var cargo = globalInfo.GetCargo();
		// Counts each distinct entry, so cargo A, A, B gives A: 2 and B: 1.
		var cargo_amount = cargo.Distinct().ToDictionary(t => t, t => cargo.Count(x => x == t));

		UnityEngine.Debug.Log($"cargo_amount.Count() = {cargo_amount.Count()}");
		
		var container = uiRepo.IconGridContainer(currentPanel, 3, 6);
		foreach (var a in cargo_amount) {
			// Entries whose first item is null get no button.
			if (a.Key.Item1 == null) {
				continue;
			}
			uiRepo.ButtonObjectType(container, a.Key.Item1, a.Key.Item2).UIText(a.Value.ToString());	
		}
		
		currentPanel.AddComponent<FitterRemover>();
	}
}
