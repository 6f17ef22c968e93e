/*
 * Tracks a farm tile's water level, clamped to 0..1, and switches its voxel model between two
 * animation frames when the level crosses the dry threshold.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("A Farm land.", DocumentationAttribute.EInfoType.Scenery)]
public class FarmLandInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(FarmLandCC);
}

[Serializable]
public class FarmLandCC : WorldObjectController<FarmLandInfo>
{
	[SerializeField] public float water;
	
	[Zenject.Inject] [NotNull] private VoxelModel voxelModel;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		voxelModel = injectionFastPath.VoxelModel(this);
	}

	public float GetWater()
	{
		return water;
	}

	public bool NeedsWater => water < 0.25f;

	public bool CanBeWatered => water <= 0.5f;

	public void AddWater(float f)
	{
		// The frame is only set when the level crosses 0.25. For example, going from 0.2 to 0.3
		// flips the model to frame 1.
		var wasDry = NeedsWater;
		water = Mathf.Clamp01(water + f);
		if (NeedsWater != wasDry)
		{
			voxelModel.SetAnimationFrame(NeedsWater ? 0 : 1, objectType.modelInfo);
		}
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		AddWater(0);
	}
}
