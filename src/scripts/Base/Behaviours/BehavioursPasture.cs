using System;
using System.Collections.Generic;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class BehavioursPasture
{
	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<PastureZoneCC> pastureZones;

	[Inject]
	[NotNull]
	private List<PastureAnimalCC> pastureAnimals;

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private TaskFactory taskFactory;
}
