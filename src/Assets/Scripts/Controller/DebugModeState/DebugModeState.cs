/*
 * Converts implicitly to bool: true only when the player's Debug setting is on and DEMO is off.
 */
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class DebugModeState {
	[NotNull] [Inject] private PlayerSettings playerSettings;
	
	private bool Active => playerSettings.Debug && !DemoState.DEMO;

	public static implicit operator bool([NotNull] DebugModeState d) {
		return d.Active;
	}
}
