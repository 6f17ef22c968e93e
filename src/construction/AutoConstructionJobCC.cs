/*
 * A construction job that joins a shared, injected list of automatic jobs on Start and leaves it
 * on destroy. CanBuild refreshes the job's ingredients from the recipe for its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class AutoConstructionJobCC : ConstructionJobCC
{
    [NotNull] [ItemNotNull] [Inject] private List<AutoConstructionJobCC> autoConstructionJobs;

    [NotNull] [Inject] private RecipieUtil recipieUtil;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        autoConstructionJobs = injectionFastPath.autoConstructionJobs;
        recipieUtil = injectionFastPath.recipieUtil;
    }

    protected override bool AddToConstructionJobList() => false;

    private void OnDestroy()
    {
        if (autoConstructionJobs.Contains(this))
        {
            autoConstructionJobs.Remove(this);
        }
    }

    /// <summary>
    /// The Contains check keeps the list free of duplicates if Start runs more than once.
    /// </summary>
    public override void Start()
    {
        if (!autoConstructionJobs.Contains(this))
        {
            autoConstructionJobs.Add(this);
        }

        base.Start();
    }

    public bool CanBuild()
    {
        // Stores the fetched ingredients as a side effect, and a null result means they are not
        // currently available.
        ingredients = recipieUtil.FetchIngredients(recipieUtil.BuiltFrom(type), null);

        return ingredients != null;
    }
}
