/*
 * Works out a status for a logistics client as a pair: a warning flag and a localization key.
 * Warning runs its checks in a fixed priority order. It starts with a missing client, then a
 * request loop, then stockpile-zone problems. After that it looks at combinations of whether the
 * client can provide, is linked and requesting, and actually supplies or wants items.
 * CanProvideRequest derives those capability flags from the client's targets and the injected
 * system's links, while the static Loop check looks only at the clients themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind]
public class LogisticsSystemStatusUtil : List<ILogisticsClient>
{
	[Inject] [NotNull] private LogisticsSystem logisticsSystem;

	private ValueTuple<bool, bool, bool> CanProvideRequest([NotNull] ILogisticsClient c)
	{
		var canProvide = c.GetLogisticsTargets().Count > 0;
		// A client counts as linked when any non-null link in the logistics system has it as its
		// second element.
		var linked = logisticsSystem.GetLinks().Any(l => l != null && l.Item2 == c);
		// Requesting only counts once linked, so an unlinked client that requests still gets
		// canRequest false.
		var canRequest = linked && c.RequestingFromLogisticsSystem();
		return new ValueTuple<bool, bool, bool>(canProvide, canRequest, linked);
	}

	/// <summary>
	/// The first matching check wins. MustBeConnected only matters in the final fall-through, where
	/// it becomes the warning flag for NotConnected. A null client always gives NotConnected
	/// without a warning.
	/// </summary>
	public ValueTuple<bool, string> Warning([CanBeNull] ILogisticsClient c, bool MustBeConnected = false)
	{
		if (c.IsNull())
			return new ValueTuple<bool, string>(false, "Logistics.Status.NotConnected");
		if (Loop(c))
			return new ValueTuple<bool, string>(true, "Logistics.Status.Loop");
		if (c is StockpileZoneCC spzc)
		{
			if (spzc.Split)
				return new ValueTuple<bool, string>(true, "Status.ZoneSplit");
			if (!spzc.typeFilter.acceptedtypes.Any())
				return new ValueTuple<bool, string>(true, "Status.NothingAccepted");
		}
		var canProvideRequest = CanProvideRequest(c);
		var canProvide = canProvideRequest.Item1;
		var canRequest = canProvideRequest.Item2;
		var linked = canProvideRequest.Item3;
		var supply = canProvide && c.ProvidedItems().Any();
		var request = canRequest && c.WantsToHaveAnything();
		// A client that is linked but neither requests nor has targets is flagged as not set up.
		if (linked && !canRequest && !canProvide)
			return new ValueTuple<bool, string>(true, "Logistics.Status.CanRequestButNotSetup");
		// A client that requests but has no targets and wants nothing gets the same not-set-up
		// warning.
		if (canRequest && !canProvide && !c.WantsToHaveAnything())
			return new ValueTuple<bool, string>(true, "Logistics.Status.CanRequestButNotSetup");
		if (supply && request)
			return new ValueTuple<bool, string>(false, "Logistics.Status.SupplyRequest");
		if (supply)
			return new ValueTuple<bool, string>(false, "Logistics.Status.Supply");
		if (request)
			return new ValueTuple<bool, string>(false, "Logistics.Status.Request");
		if (canProvide && canRequest)
			return new ValueTuple<bool, string>(false, "Logistics.Status.CanSupplyRequest");
		if (canProvide)
			return new ValueTuple<bool, string>(false, "Logistics.Status.CanSupply");
		if (canRequest)
			return new ValueTuple<bool, string>(false, "Logistics.Status.CanRequest");

		return new ValueTuple<bool, string>(MustBeConnected, "Logistics.Status.NotConnected");
	}

	private static bool Loop([NotNull] ILogisticsClient c)
	{
		// Only a requesting client can be part of a loop.
		if (!c.RequestingFromLogisticsSystem())
			return false;
		// A loop needs a target that lists this client back as its own target, also requests, and
		// shares at least one requested type. For example, A targets B, B targets A, and both
		// request wood: the result is true.
		foreach (var target in c.GetLogisticsTargets()
			.Where(t => t.IsNotNull() && t.GetLogisticsTargets().Contains(c) && t.RequestingFromLogisticsSystem()))
		{
			var sharedTypes = target.RequestedTypes().Intersect(c.RequestedTypes());
			if (sharedTypes.Any())
				return true;
		}

		return false;
	}
}
