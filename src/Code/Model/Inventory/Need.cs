/*
 * Holds one need's fulfillment, from 0 to 100, and its NeedType; the type is saved by name and
 * resolved back through NeedRepo on load.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Serializable]
public class Need : ISerializationCallbackReceiver {
	[NotNull] public NeedType needtype;
	[Range(0, 100)]
	public float fulfillment;
	[Inject] [NotNull] private NeedRepo needRepo;

	[Inject]
	public Need([NotNull] NeedType _nt) {
		if(_nt == null) throw new ArgumentNullException(nameof(_nt));
		needtype = _nt;
		// Random.Range with ints excludes the upper bound, so fulfillment starts 0 to 9 above
		// StartFulfillment, capped at 100.
		fulfillment = Mathf.Min(100f, needtype.StartFulfillment + UnityEngine.Random.Range(0, 10));
	}

	[SerializeField] private string _needtype;

	public bool IsFulfilled => fulfillment >= needtype.lowBelow;
	public bool IsLow => fulfillment < needtype.lowBelow;
	public bool IsCritical => fulfillment < needtype.criticalBelow;

	public void Execute(float needFactor){
		// The per-minute rate is divided by 60, so a rate of -6 with factor 1 changes fulfillment
		// by -0.1 per call.
		fulfillment = Mathf.Clamp(fulfillment + needtype.changePerMinute * needFactor / 60f, 0, 100);
	}

	public void Fulfill(float amount = 100f){
		fulfillment = Mathf.Clamp(fulfillment + amount, 0, 100);
	}

	public void OnBeforeSerialize(){
		if(needtype == null) throw new NullReferenceException(nameof(needtype));
		_needtype = needtype.name;
	}

	public void OnAfterDeserialize(){
		// Injection must run first, because deserialization leaves needRepo unset; an unknown
		// saved name throws.
		this.Inject();
		if(needRepo == null) throw new NullReferenceException(nameof(needRepo));
		NeedType found = needRepo.Needs.FirstOrDefault(n => n != null && n.name == _needtype);
		if(found == null) throw new NullReferenceException($"Need not found: {_needtype}");
		needtype = found;
	}
}
