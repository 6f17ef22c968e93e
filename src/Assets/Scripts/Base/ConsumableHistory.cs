/*
 * Keeps the last five object types an actor consumed, oldest first, and scores items by where
 * their type sits. Serialization stores type names in _history and maps them back through the
 * injected repo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Bind(Bind.From.New)]
public class ConsumableHistory : List<ObjectType>, ISerializationCallbackReceiver {
	private const int historyLength = 5;
	[NotNull] private ObjectTypeRepo objectTypeRepo;
	[SerializeField] private string[] _history;

	public void InjectFrom([NotNull] InjectionFastPath injectionFastPath) {
		objectTypeRepo = injectionFastPath.objectTypeRepo;
	}

	private int Diversity => this.Distinct().Count();

	public void Consume([CanBeNull] GameObject go) {
		if (!go) {
			return;
		}
		// Drops the oldest entry so the list never exceeds five.
		if (base.Count >= historyLength) {
			RemoveAt(0);
		}
		Add(ExtMetaGameObject.GetObjectType(go));
	}

	public float GetValue([CanBeNull] GameObject go) {
		if (!go) {
			Debug.LogError("go is null");
			return 0f;
		}
		ObjectType objectType = ExtMetaGameObject.GetObjectType(go);
		if (!Contains(objectType)) {
			return 1f;
		}
		// IndexOf finds the first match: index 0 scores 0.8, and index 4 scores 0. A type not in
		// the list scores 1.
		return 0.8f - 0.2f * (float)IndexOf(objectType);
	}

	public bool LowDiversity() {
		// With fewer than three entries, neither diversity check is true.
		if (base.Count >= 3) {
			return Diversity <= 1;
		}
		return false;
	}

	public bool HighDiversity() {
		if (base.Count >= 3) {
			return Diversity >= 4;
		}
		return false;
	}

	public void OnBeforeSerialize() {
		// Null entries are skipped.
		_history = this.Where((ObjectType e) => e != null).Select((ObjectType e) => e.name).ToArray();
	}

	public void OnAfterDeserialize() {
		if (_history == null) {
			return;
		}
		string[] history = _history;
		foreach (string name in history) {
			// A name that fails lookup is logged and left out.
			try {
				Add(objectTypeRepo.Get(name));
			} catch (Exception ex) {
				Debug.LogError($"Error deserializing type {name}: {ex}");
			}
		}
	}
}
