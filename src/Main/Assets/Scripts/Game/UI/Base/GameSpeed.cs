/*
 * Wraps Time.timeScale so every change fires the speed-changed signal. Pausing stores the previous
 * nonzero scale in togglespeed so that Toggle can restore it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class GameSpeed
{
	[NotNull] private readonly Signal.GameSpeedChanged speedChange;
	private float togglespeed;

	public GameSpeed([NotNull] Signal.GameSpeedChanged speedChange)
	{
		this.speedChange = speedChange;
	}
	
	public void Pause()
	{
		// Pausing an already paused game keeps the stored speed: at speed 2, Pause then Pause
		// leaves togglespeed at 2.
		if (Math.Abs(Time.timeScale) > 0.01f)
		{
			togglespeed = Time.timeScale;
			Time.timeScale = 0;
		}

		speedChange.Fire();
	}

	public void Toggle()
	{
		if (Math.Abs(Time.timeScale) < 0.01f)
		{
			Time.timeScale = togglespeed;
		}
		else
		{
			togglespeed = Time.timeScale;
			Time.timeScale = 0;
		}

		speedChange.Fire();
	}

	public void Set(float speed)
	{
		Time.timeScale = speed;
		speedChange.Fire();
	}
}
