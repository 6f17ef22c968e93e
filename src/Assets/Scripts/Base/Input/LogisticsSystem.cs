/*
 * Computes and caches every route from a client through chained logistics targets.
 * PathsStartingFrom builds the routes for a start node when first requested. They are dropped when
 * either the invalidate signal or the clear-world signal fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New , Bind.As.Single)]
public class LogisticsSystem {
	[NotNull]
	[Inject][ItemNotNull]
	private List<ILogisticsClient> logisticsClients;

	[NotNull]
	[Inject]
	private Signal.InvalidateLogisticsPaths invalidateLogisticsPaths;
	[NotNull]
	[Inject]
	private Signal.ClearWorldRequest clearWorldRequest;

	[ NotNull ]
	LookupGenerator<ILogisticsClient, List<LogisticsPath>> PathsStartingFrom;
	

	/// <summary>
	/// Yields each direct from→to link of every client, without following chains.
	/// </summary>
	[ NotNull ]
	public IEnumerable<Tuple<ILogisticsClient, ILogisticsClient>> GetLinks() {
		foreach (var from in logisticsClients) {
			foreach (var to in from.GetLogisticsTargets()) {
				yield return Tuple.Create(from,to);
			}
		}

	}
	[Inject]
	void Init() {
		PathsStartingFrom =
			new LookupGenerator<ILogisticsClient, List<LogisticsPath>>(_GetPathsStartingFrom);
				clearWorldRequest.Listen(ResetPaths);
		invalidateLogisticsPaths.Listen(ResetPaths);
	}

	void ResetPaths() {
		PathsStartingFrom.Clear();
	}

	[ NotNull ] [ItemNotNull]
	public List<LogisticsPath> GetPathsStartingFrom ([NotNull] ILogisticsClient from) {
		return
			PathsStartingFrom.Get(@from);
	}

	[ NotNull ]
	private  List<LogisticsPath> _GetPathsStartingFrom(ILogisticsClient from) {
		if (from == null) {
			throw new NullReferenceException ("from");
		}

		var paths = new List<LogisticsPath>();

		foreach (var pathinit in from.GetLogisticsTargets().NotNull()) {
			paths.Add(new LogisticsPath(from, pathinit));
		}

		// Each round extends all known routes by one hop. Generation stops when a round adds
		// nothing, or after 20 rounds at most, and logs an error if the last round still found
		// routes.
		for (var i = 0; i < 20; i++) {
			var subsequentpaths = FindSubsequentPaths(from,paths);

			if (subsequentpaths.Count == 0) {
				break;
			}

			if (i >= 19) {
				Debug.LogError("Exceeded 20 hops in path generation.");
			}

			paths.AddRange(subsequentpaths);
		}

		return paths;
	}

	[ NotNull ]
	static private List<LogisticsPath> FindSubsequentPaths ([NotNull] ILogisticsClient startNode, [ NotNull ] List<LogisticsPath> existing) {
		var newpaths = new List<LogisticsPath>();

		// Endpoints already reached are checked only against routes from earlier rounds. With
		// links A→B, A→C, B→D and C→D, one round adds both A,B,D and A,C,D.
		foreach (var path in existing) {
			if (path == null) {
				throw new NullReferenceException("path");
			}
			
			foreach (var pathoutput in path.To().GetLogisticsTargets()) {
				// the second test with w == node is not there to prevent standard recursive paths but to prevent logistic river death loops as those have a double endpoint

				if (pathoutput == null || pathoutput == startNode ||
				    existing.Any(p => p != null && p.To() == pathoutput)) {
					continue;
				}

				newpaths.Add(new LogisticsPath (path, pathoutput));
			}
		}

		return newpaths;
	}
}
