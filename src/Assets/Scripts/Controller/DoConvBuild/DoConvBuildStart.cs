using System.Linq;
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable once CheckNamespace
public class DoConvBuildStart : AbstractDoBuilderStart<DoConvBuildExecute, ConvPart, ConvNode> {
	[CheckInjection] [NotNull] private ObjectType convType;

	[Inject]
	private void Init() {
		convType = objectTypeRepo.Get("ConveyorBeltStraight");
		InjectionChecker.CheckInjection(this);
	}

	protected override bool CanBuild(Tile posrot) {
		//Conveyors can be placed if they actually want, they simply become invalid then
		if (!buildabilityChecker.CanBuild(convType, posrot, rotation, true, true))
			return posrot.stuffOnTile.Any(s => s.GetComponent<ConveyorBeltCC>());
		return true;
	}
}
