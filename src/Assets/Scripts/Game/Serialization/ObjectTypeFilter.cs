/*
 * Holds a set of accepted (object type, quality) pairs that decides which goods a container takes.
 * The pairs are flattened into parallel lists of type names and qualities before saving. After
 * loading, the types are looked up again by name in the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

#nullable enable

[Bind(Bind.From.New, Bind.As.Transient, true)]
[Serializable]
public class ObjectTypeFilter : ISerializationCallbackReceiver
{

	[Inject] private ObjectTypeRepo objectTypeRepo = default!;
	[Inject] private ItemTypes itemTypes = default!;

	public void InjectFrom(InjectionFastPath injectionFastPath)
	{
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		itemTypes = injectionFastPath.itemTypes;
	}

	public List<(ObjectType type, int quality)> acceptedtypes = new();

	public bool AcceptsItem(GameObject item)
	{
		return AcceptsType(item.GetObjectType(), item.GetObjectQuality());
	}

	public bool AcceptsType(ObjectType type, int quality = 0)
	{
		if (type is null) throw new ArgumentNullException(nameof(type));
		// The match is exact on the pair, so accepting (type, 0) does not accept (type, 1).
		return acceptedtypes.Contains((type, quality));
	}

	public bool AcceptsType((ObjectType type, int quality) x)
	{
		return acceptedtypes.Contains((x.type, x.quality));
	}

	public void SetAllToAccepted()
	{
		acceptedtypes.Clear();
		if (itemTypes.Contains(null))
			throw new Exception("Assertion failed: itemTypes.Contains(null");
		foreach (var ic in itemTypes)
		{
			// Every item type gets quality 0. Tool types also get qualities 1 and 2, so each tool
			// type adds three entries.
			acceptedtypes.Add((ic, 0));
			if (ic.toolInfo != null)
			{
				acceptedtypes.Add((ic, 1));
				acceptedtypes.Add((ic, 2));
			}
		}
	}

	public void SetAllToRefused()
	{
		acceptedtypes.Clear();
	}

	public void ToggleType(ObjectType t, int quality)
	{
		if (t is null) throw new ArgumentNullException(nameof(t));
		if (acceptedtypes.Contains((t, quality)))
		{
			acceptedtypes.Remove((t, quality));
		}
		else
		{
			acceptedtypes.Add((t, quality));
		}
	}
	
	public void AddType(ObjectType objectType, int quality = 0)
	{
		if (objectType is null) throw new ArgumentNullException(nameof(objectType));
		
		acceptedtypes.SafeAdd((objectType, quality));
	}

	#region Saving
	[SerializeField] private List<string>? _acceptedtypes = null;
	[SerializeField] private List<int>? _acceptedqualities = null;

	public void OnBeforeSerialize()
	{
		if (acceptedtypes is null)
		{
			throw new NullReferenceException(nameof(acceptedtypes));
		}
		
		// Entries with a null type are dropped from both lists alike, keeping index i of the names
		// paired with index i of the qualities.
		_acceptedtypes = acceptedtypes.Where(t => t.type != null).Select(t => t.type.name).ToList();
		_acceptedqualities = acceptedtypes.Where(t => t.type != null).Select(t => t.quality).ToList();

		if (_acceptedqualities.Count != _acceptedtypes.Count)
		{
			throw new Exception($"unequal array sizes {_acceptedqualities.Count} != {_acceptedtypes.Count}");
		}
	}

	public void OnAfterDeserialize()
	{
		// Dependencies are injected first because the repository is needed to resolve the saved
		// names.
		this.Inject();
		
		acceptedtypes.Clear();
		if (_acceptedtypes != null && _acceptedqualities != null)
		{
			acceptedtypes.Clear();
			if (_acceptedqualities.Count != _acceptedtypes.Count)
			{
				Debug.LogError($"unequal array sizes {_acceptedqualities.Count} != {_acceptedtypes.Count}");
				// If the counts differ, nothing is restored and the filter stays empty.
				return;
			}
			for (var i = 0; i < _acceptedtypes.Count; i++)
			{
				if (_acceptedtypes[i] == null!)
				{
					Debug.LogError($"_acceptedtypes[i]");
					// Stops at the first null name, keeping the entries read before it.
					return;
				}
				try
				{
					acceptedtypes.Add((objectTypeRepo.Get(_acceptedtypes[i]), _acceptedqualities[i]));
				}
				catch (Exception e)
				{
					// A name the repository fails to resolve is logged and skipped; later entries
					// still load.
					Debug.LogError($"Error deserializing type: {e}");
				}
			}
		}
		#endregion
	}
}
