/*
 * Saves and restores the logistics job manager's activated jobs as one JSON string per job.
 * Serialize overwrites activeJobs and returns the same object. Deserialize clears the manager's
 * list first, re-adds each job that parses and has an item, and finishes in a single enumerator
 * step.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class SerializedLogisticsSystem
{
	[Inject] [NotNull] private LogisticsJobManager logisticsJobManager;

	public string[] activeJobs;

	public SerializedLogisticsSystem Serialize()
	{
		activeJobs = logisticsJobManager.ActivatedJobs.Select(JsonUtility.ToJson).ToArray();
		return this;
	}

	public IEnumerator Deserialize()
	{
		logisticsJobManager.ActivatedJobs.Clear();
		if (activeJobs != null)
		{
			foreach (var activeJob in activeJobs)
			{
				try
				{
					var job = JsonUtility.FromJson<LogisticsJob>(activeJob);
					// A null parse result is raised so it is logged like any other parse error.
					if (job == null) throw new NullReferenceException("job");
					// Jobs without an item are dropped without a log entry.
					if (job.item != null)
					{
						logisticsJobManager.ActivatedJobs.Add(job);
					}
				}
				catch (Exception e)
				{
					// One bad entry is logged and skipped without stopping the remaining jobs.
					Debug.LogError($"Error deserializing job: {e}");
				}
			}
		}

		yield break;
	}
}
