/*
 * Pairs a world position with its track component. The component reference is written as a string
 * before Unity serializes, and is resolved back only later, through a scheduled delayed callback
 * after deserialization.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class TrackPoint : ISerializationCallbackReceiver
{
	public TrackPoint(Vector3 pos, [NotNull] TrackCC trackController)
	{
		this.pos = pos;
		this.trackController = trackController;
		if (trackController == null)
		{
			throw new ArgumentNullException(nameof(trackController));
		}
	}

	[NotNull]
	public TrackCC trackController;
	public Vector3 pos;

	[SerializeField]
	string _trackController;

	public void OnBeforeSerialize()
	{
		SerializationUtil.MonoBehaviourToString(trackController, ref _trackController);
	}

	public void OnAfterDeserialize()
	{
		DelayedDeserializationBehaviour.Schedule(()=>SerializationUtil.StringToMonoBehaviour(_trackController, ref trackController));
	}

	/// <summary>
	/// Lets a track point stand in wherever a Vector3 is expected.
	/// </summary>
	public static implicit operator Vector3([NotNull] TrackPoint tp)
	{
		return tp.pos;
	}
}
