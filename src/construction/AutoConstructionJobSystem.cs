/*
 * Once a second, builds the first automatic construction job that can currently be built, taking
 * it from the injected list that those jobs maintain.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false)]
public class AutoConstructionJobSystem : MonoBehaviour
{
    [NotNull] [ItemNotNull] [Inject] private List<AutoConstructionJobCC> autoConstructionJobs;

    [NotNull] [Inject] private EverySecondManager everySecondManager;

    private void Start() =>
        everySecondManager.Register(
                CheckAndBuild,
                gameObject,
                nameof(AutoConstructionJobSystem) + "." + nameof(CheckAndBuild)
            );

    private void CheckAndBuild()
    {
        // Destroyed entries are skipped, and at most one job is built per tick.
        var potential = autoConstructionJobs.FirstOrDefault(ac => ac != null && ac.CanBuild());

        potential?.Build();
    }
}
