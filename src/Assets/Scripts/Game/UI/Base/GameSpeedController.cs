/*
 * Turns a button into a game-speed preset. A click sets GameSpeed to the public speed, and the
 * button stays highlighted while Time.timeScale is within 0.01 of it. The highlight is refreshed
 * at setup, on each speed-change signal and every second.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class GameSpeedController : MonoBehaviour
{
	public float speed;
	[NotNull] private WelmeraButton button;
	[Inject] [NotNull] private Signal.GameSpeedChanged speedChange;
	[Inject] [NotNull] private GameSpeed gameSpeed;
	[Inject] [NotNull] private PlayerSettings settings;
	
	[Inject]
	private void Init([NotNull] EverySecondManager everySecondManager)
	{
		var _button = GetComponent<WelmeraButton>();
		if(_button == null)
			throw new ArgumentNullException("welmeraButton");
		button = _button;
		button.onClicked.AddListener(() => { gameSpeed.Set(speed); });
		UpdateSelectedState();
		speedChange.Listen(UpdateSelectedState);
		everySecondManager.Register(UpdateSelectedState, gameObject, "UpdateSpeedButtonState");
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		FocusState.Active = hasFocus;
		
		if (settings != null && gameSpeed != null && settings.PauseOnDefocus && !hasFocus && Time.timeScale > 0)
			gameSpeed.Pause();
	}

	private void UpdateSelectedState()
	{
		// Unity's overloaded this != null check makes late callbacks on a destroyed component do
		// nothing.
		if (this != null && button != null)
			button.SetButtonHighlighted(Math.Abs(Time.timeScale - speed) < 0.01f);
	}
}
