/*
 * Resets the player's money to the amount stored at map start, and marks crash reports as coming
 * from a restarted map.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, scene: Bind.SceneMain)]
public class MapRestarter
{
	[Inject][NotNull] private GlobalInfo globalInfo;

	public void Process()
	{
		CrashReportHandler.SetUserMetadata("RestartedMap", "yes");
		// When the stored amount is -1, money is left unchanged.
		if (globalInfo.MoneyOnMapStart != -1)
			globalInfo.Money = globalInfo.MoneyOnMapStart;
	}
}
