/*
 * Drives a workshop's production visuals. Init binds the AbstractWorkshopCC,
 * StartProductionEffects turns on animation, glow, lights and particles, and StopProductionEffects
 * turns them off. Animation runs in one of two modes: mode 0 follows production progress through
 * SetProductionProgress, and in mode 1 the external Update call fires clockSignal every interval
 * seconds so that Cycle steps one frame. SetProductionProgress and Cycle read ws.type without a
 * null check, so Init must come first.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using Object = UnityEngine.Object;

public class WorkshopEffects
{
	[CanBeNull] public ClockSignal clockSignal = new ClockSignal();
	[Inject, NotNull] private PlayerSettings settings;

	[NotNull] private AbstractWorkshopCC ws;
	[CanBeNull] public Light[] lighteffects;
	[CanBeNull] public ParticleSystem[] particleeffects;
	[CanBeNull] public AnimationCC animationeffect;
	[CanBeNull] public GameObject flickergo;
	/// <summary>
	/// interval is the number of seconds between clock ticks, nextTime is the Time.time of the next
	/// tick, and i counts the ticks passed to listeners.
	/// </summary>
	private float interval = 1f, nextTime;
	private int i;
	public bool active;

	[NotNull] internal WorkshopEffects Init([NotNull] AbstractWorkshopCC abstractWorkshopCC)
	{
		if (abstractWorkshopCC == null) throw new ArgumentNullException(nameof(abstractWorkshopCC));

		ws = abstractWorkshopCC;
		return this;
	}

	
	internal void SetProductionProgress(float v)
	{
		if (animationeffect != null && ws.type.AnimationMode == 0)
			animationeffect.SetProgress(v);
	}

	private void Cycle(long tick)
	{
		if (animationeffect != null && ws.type.AnimationMode == 1)
			animationeffect.SetToNextFrame();
	}

	public void Update()
	{
		if (!active || !(Time.time > nextTime) || clockSignal == null) return;
		// nextTime advances by interval instead of jumping to Time.time, so after a long frame the
		// missed ticks are fired one per Update until the clock catches up.
		nextTime += interval;
		clockSignal.Invoke(i++);
	}

	public void StartProductionEffects()
	{
		if (ws == null || ws.gameObject == null)
			return;
		active = true;
		animationeffect = ws.GetComponent<AnimationCC>();
		if (animationeffect != null)
		{
			// Normal speed is 4 animation cycles per second.
			interval = (1f / 4f) / animationeffect.type.AnimationSpeed;
			nextTime = Time.time;
			// Removing the listener before adding it keeps a single subscription when production
			// is started repeatedly.
			clockSignal?.RemoveListener(Cycle);
			clockSignal?.AddListener(Cycle);
		}

		// The glow is created once and then reused. When settings.Lights is off,
		// CreateFlickerEffect creates nothing and flickergo stays null.
		if (flickergo == null)
			CreateFlickerEffect();

		if (flickergo != null)
			flickergo.SetActive(true);

		// Collected again on each start. Because the glow is parented to ws, its light is included
		// here.
		lighteffects = ws.GetComponentsInChildren<Light>();
		particleeffects = ws.GetComponentsInChildren<ParticleSystem>();

		StartLightAndParticles();
	}

	private void StartLightAndParticles()
	{
		if (lighteffects != null)
			foreach (var item in lighteffects.NotNull())
				item.SetEnabled(true);
		if (particleeffects != null)
			foreach (var p in particleeffects.NotNull())
				p.Play();
	}

	private void CreateFlickerEffect()
	{
		if (!settings.Lights) return;
		if (ws == null) throw new NullReferenceException(nameof(ws));
		if (ws.transform == null) throw new NullReferenceException("ws.transform");
		flickergo = Object.Instantiate(Resources.Load<GameObject>("effects/GlowEffect/GlowEffect"), ws.transform, false);
		var lightComponent = flickergo.GetComponent<Light>();
		if (lightComponent != null)
		{
			lightComponent.color = new Color(1f, 1f, .8f);
			lightComponent.range = 4f;
			lightComponent.intensity = 2.5f;
		}

		var flickerComponent = flickergo.GetComponent<Flicker>();
		if (flickerComponent != null)
		{
			flickerComponent.amplitude = 2f;
			flickerComponent.adaptrate = .035f;
		}
	}

	public void StopProductionEffects()
	{
		if (ws == null || ws.gameObject == null)
			return;
		active = false;

		lighteffects = ws.GetComponentsInChildren<Light>();
		particleeffects = ws.GetComponentsInChildren<ParticleSystem>();
		if (lighteffects != null)
			foreach (var item in lighteffects)
				if (item != null)
					item.SetEnabled(false);
		if (particleeffects != null)
			foreach (var p in particleeffects)
				if (p != null)
					p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

		// Resets progress-driven animation to 0. Removing Cycle below stops frame stepping.
		if (animationeffect != null)
			animationeffect.SetProgress(0);
		clockSignal?.RemoveListener(Cycle);
		if (flickergo != null)
			flickergo.SetActive(false);
	}
}
