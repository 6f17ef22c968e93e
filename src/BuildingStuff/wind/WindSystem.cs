/*
 * Sways visible wind-affected objects by tilting them around x and z each frame with a damped
 * spring driven by Perlin noise. Once a second it drops clients that are no longer visible. It
 * also adds visible entities that are not yet tracked, recording each one's yaw so the sway keeps
 * it. Rain strengthens the push.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.ScenesWithObjects, false)]
public class WindSystem : AbstractSystem<WindInfo>
{
	public float Strength = 2.5f;

	public float RevertStrength = 0.75f;

	public float Dampening = 0.5f;

	public float Randomness = 0.5f;

	public float factorx = 1f;

	public float factorz = -4f;

	public float timescale = 0.4f;

	public float positionscale = 3f;

	[CanBeNull]
	[InjectOptional]
	private WeatherController weatherController;

	[Inject]
	[NotNull]
	private EverySecondManager everySecondManager;

	[NotNull]
	private List<WindClient> visibleTransforms = new List<WindClient>();

	/// <summary>
	/// Samples Perlin noise at the object's ground position, scrolled along x over time, so objects
	/// close together sway alike.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private float GetWind([NotNull] in Transform objectTransform)
	{
		if (objectTransform == null)
		{
			throw new ArgumentNullException("objectTransform");
		}
		return Mathf.PerlinNoise(objectTransform.position.x * positionscale + Time.time * timescale, objectTransform.position.z * positionscale);
	}

	private void Start()
	{
		everySecondManager.Register(UpdateVisibleTransforms, base.gameObject, "WindSystem");
	}

	private void UpdateVisibleTransforms()
	{
		List<WindClient> invisible = (from t in visibleTransforms
			where t != null && t.transform != null && !t.transform.IsVisible()
			select t).ToList();
		visibleTransforms.RemoveAll(invisible);
		foreach (Entity<WindInfo> entity in entities)
		{
			Transform windControllerTransform = entity.transform;
			if (!(windControllerTransform != null) || !windControllerTransform.IsVisible() || visibleTransforms.Any((WindClient t) => t != null && t.transform == windControllerTransform))
			{
				continue;
			}
			visibleTransforms.Add(new WindClient
			{
				transform = windControllerTransform,
				rotationY = windControllerTransform.eulerAngles.y
			});
		}
	}

	private void Update()
	{
		// Rain scales the push: rain 0.5 gives 1 + 3 × 0.5 = 2.5, and with no rain value the
		// factor is 1.
		float num = 1f + 3f * (weatherController.Real()?.rain ?? 0f);
		foreach (WindClient item in visibleTransforms)
		{
			if (item == null || item.transform == null)
			{
				continue;
			}
			float wind = GetWind(item.transform);
			// Squaring the noise keeps weak gusts small; for example, noise 0.5 yields 0.25 of
			// Strength.
			float num2 = Time.deltaTime * Strength * wind * wind;
			// With Randomness 0.5 each push varies between 0.5 and 1 times. factorz -4 pushes the
			// second axis four times as hard with the opposite sign.
			item.speed.x += num * factorx * (1f - Randomness + Randomness * UnityEngine.Random.value) * num2;
			item.speed.y += num * factorz * (1f - Randomness + Randomness * UnityEngine.Random.value) * num2;
			// Springs back toward upright in proportion to the tilt, then damps the speed, then
			// integrates the tilt.
			item.speed -= Time.deltaTime * RevertStrength * item.current;
			item.speed *= 1f - Time.deltaTime * Dampening;
			item.current += item.speed * Time.deltaTime;
			if (item.transform != null)
			{
				// Tilts on x and z while keeping the yaw that was recorded when the client was
				// added.
				item.transform.localRotation = Quaternion.Euler(item.current.x, item.rotationY, item.current.y);
			}
		}
	}
}
