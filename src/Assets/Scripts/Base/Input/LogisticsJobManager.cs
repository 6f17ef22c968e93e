/*
 * Turns the logistics network into item transport jobs and keeps the set of active ones. A
 * coroutine registered at Start repeats about once a second. Each round it cancels jobs whose
 * links vanished, then uses GetJobs to match each client's provided items against LogisticsSystem
 * paths, then activates the candidates one per frame, at most one per item. RemoveActivatedJob
 * keeps ActivatedJobs and logisticsJobsForItems in step, but jobs loaded from a save are only in
 * the list. Workers take legs through RequestAvailableSegments and report finished legs through
 * FinalizeSegment.
 */
using System;
using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

/// <summary>
/// not to confuse with JobManager! jobmanager is responsible for jobs for people. this here is for logistics jobs: taking things from a to b
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class LogisticsJobManager : MonoBehaviour {
	[NotNull] [Inject]
	LogisticsSystem logisticsSystem;

	[NotNull] [Inject] [ItemNotNull]
	List<ILogisticsClient> logisticsClients;

	[ NotNull ] [ ItemNotNull ] public readonly List<LogisticsJob> ActivatedJobs = new List<LogisticsJob>();

	[NotNull] private Dictionary<GameObject, LogisticsJob> logisticsJobsForItems
		= new Dictionary<GameObject, LogisticsJob>();

	/// <summary>
	/// Yields once per client, so generation is spread over frames. An item can get one candidate
	/// job per path whose target wants it, added in path order.
	/// </summary>
	[NotNull]
	public IEnumerator GetJobs ( [NotNull] List<LogisticsJob> jobs) {
		var checkedTypes = new List<ObjectType>();

		foreach (var from in logisticsClients.ToList()) {
			if (from == null) {
				continue;
			}
			
			var tickcounta = Environment.TickCount;

			var paths = logisticsSystem.GetPathsStartingFrom(from)
				.Where(p => p.To().RequestingFromLogisticsSystem())
				// Ordered by target priority
				.OrderBy(p => p.To().GetPriority())

				// Shorter pahs preferred
				.ThenBy(p => p.Count)

				// Because objects shouldn't always use the same long pipe over and over
				.ThenBy(r=>UnityEngine.Random.value)

				.ToList();

			checkedTypes.Clear();
			
			foreach (var item in from.ProvidedItems().AvailableElements()) {
				if (item == null) {
					continue;
				}

				var objectType = item.GetObjectType();
				
				// Once no target wanted a type, this client's other items of that type are
				// skipped; checkedTypes is reset for each client.
				if(checkedTypes.Contains(objectType))
					continue;

					//  ##  Don't generate the same job twice
					if (logisticsJobsForItems.ContainsKey(item)) {
						continue;
					}

				// Stays 0 unless the type has tool info and the item carries a ToolCC.
				var toolquality = 0;

				var toolinfo = objectType.toolInfo;

				if (toolinfo != null) {
					var toolcomp = item.GetComponent<ToolCC>();

					if (toolcomp != null) {
						toolquality = toolcomp.Quality;
					}
				}

				var foundPath = false;
				
				foreach (var path in paths) {
					if (path.To().WantsToHave( objectType, toolquality, true)) {
						foundPath = true;
						
						jobs.Add(new LogisticsJob(path, item));
					}
				}

				if (!foundPath) {
					// no target wants this type, skip further items of it
					checkedTypes.Add(objectType);
				}

			}
			var tickcountb = Environment.TickCount;


			JobGenerationTimeTracker.Track("LogisticsJobManager.Generate",tickcountb - tickcounta);
			
			yield return null;
		}
	}

	[CanBeNull]
	[Pure]
	public LogisticsJob GetActiveJob([NotNull] GameObject item) {
		// the jobs restored from a save are in ActivatedJobs only
		return logisticsJobsForItems.SafeGetByKey(item) ?? GetJobForItem(item);
	}

	[NotNull]
	[ItemNotNull]
	public IEnumerable<LogisticsJobSegment> RequestAvailableSegments() {
		// Offers only the head segment of each active job, which is its current leg, and drops
		// reserved ones. The query runs when enumerated, so it reflects ActivatedJobs at that
		// moment.
		var list = ActivatedJobs
			.Select(LogisticsExt.NextSegment)
			.Where(LogisticsExt.SegmentAvailable);

		return list;
	}

	void Start() {
		
		WelmeraThreadDispatcher.Register(ActivateJobs());
	}
	
	IEnumerator ActivateJobs() {
		yield return null;
		
		// Unity's destroyed-object comparison ends the loop once this component is destroyed.
		while (this != null) {
			ClearInvalidJobs();
			yield return null;
			var jobs = new List<LogisticsJob>();


			var getJobs = GetJobs(jobs);

			while (getJobs.MoveNext()) {
				yield return null;
			}

			foreach (var job in jobs) {
				// While GenericRepeatManager is inactive, the candidate is dropped after a frame
				// rather than kept for later.
				if (GenericRepeatManager.active == false) {
					yield return null;

					continue;
				}
				
				yield return null;
				
				if(LogisticsExt.JobAvailable(job)) {
					// Only the first candidate for an item is activated, which by GetJobs'
					// ordering is the best-priority, shortest path. This check also keeps the
					// dictionary Add from meeting a duplicate key.
					if(ActivatedJobs.FirstOrDefault(j => j.item == job.item) == null) {
						logisticsJobsForItems.Add(job.item, job);
						ActivatedJobs.Add(job);
					}
				}
			}

			var time = Time.time + 1;

			while (Time.time < time) {
				yield return null;
			}
		}
	}

	void ClearInvalidJobs() {
		var tickcounta = Environment.TickCount;
		// A job is cancelled if any segment is null, has lost an endpoint, or its from no longer
		// lists its to as a target. ToList takes a snapshot because CancelJob removes from
		// ActivatedJobs.
		ActivatedJobs.Where(j =>
				j.elements.Any(e =>
					e == null ||
					e.to == null ||
					e.from == null ||
					!e.from.GetLogisticsTargets().Contains(e.to)))
			.ToList()
			.ForEach(CancelJob);
		var tickcountb = Environment.TickCount;
		
		
		JobGenerationTimeTracker.Track("LogisticsJobManager.ClearInvalid",tickcountb - tickcounta);
	}

	internal void FinalizeSegment([NotNull] GameObject item) {
		if (item == null) {
			Debug.LogError("item is null");

			return;
		}

		// SingleOrDefault relies on ActivateJobs allowing only one job per item.
		var job = ActivatedJobs.SingleOrDefault(j => j.item == item);

		if (job == null) {
			Debug.LogError("No job found for " + item.name);

			return;
		}

		// Ends the current leg, which frees the item and its tile, and removes it. With no legs
		// left the job is removed; otherwise the item is reserved again for the next leg.
		if (job.elements.Count > 0) {
			job.elements[0].NN("Current Segment").End();

			job.elements.RemoveAt(0);
		}

		if (job.elements.Count == 0) {
			RemoveActivatedJob(job);

			return;
		}

		job.Reserve(item);
	}

	void RemoveActivatedJob ( [NotNull] LogisticsJob job) {
		if (logisticsJobsForItems.ContainsKey(job.item)) {
			logisticsJobsForItems.Remove(job.item);
		}

		ActivatedJobs.Remove(job);
	}

	[CanBeNull]
	public LogisticsJob GetJobForItem([NotNull] GameObject go) {
		if (go == null) {
			return null;
		}

		return ActivatedJobs.FirstOrDefault(a => a.item == go);
	}

	/// <summary>
	/// Only activated jobs are removed; a null or unknown job just logs a warning.
	/// </summary>
	public void CancelJob ( [CanBeNull] LogisticsJob segmentJob) {
		if (segmentJob != null && ActivatedJobs.Contains(segmentJob)) {
			RemoveActivatedJob(segmentJob);

			return;
		}

		Debug.LogWarning("Job to cancel not activatad");
	}

	public void ProcessDestruction ( [NotNull] ILogisticsClient deleted) {
		// ToList is needed because CancelJob changes ActivatedJobs during the loop.
		foreach (var j in ActivatedJobs.Where(j => j.elements.Any(e => e == null || e.from == deleted || e.to == deleted))
			.ToList()) {
			CancelJob(j);
		}
	}
}
