/*
 * Builds a construction job. TaskExecute consumes the job's ingredients, then runs rounds of five
 * steps; each step fires a smoke cloud and a sound, advances the voxel build progress and waits.
 * After each round a success roll either ends the loop and calls Build, or fires a fail event and
 * repeats the round. If the actor disappears partway, the ingredients are restored. The job is
 * saved through its GameObject; on load the ConstructionJobCC is found or created and initialised
 * from the object's recipe info.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using Signal;

using UnityEngine;

using Zenject;

namespace Actions {
    [System.Serializable]
    public class Construct : AbstractAction, ISerializationCallbackReceiver {
        public ConstructionJobCC task;

        [Inject] [NotNull] private UniversalVoxelModelUpdater voxelModel;
        [Inject] [NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;
        [Inject] [NotNull] private FailEvent failEvent;
        [Inject] [NotNull] private DiContainer diContainer;

        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            soundEvent = injectionFastPath.soundEvent;
            failEvent = injectionFastPath.failEvent;
            voxelModel = injectionFastPath.voxelModelUpdater;
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
            diContainer = injectionFastPath.diContainer;
        }

        /// <summary>
        /// The base time is 10 seconds, split into five steps; EffectiveDuration(level) scales it.
        /// </summary>
        public override float Duration => 2f * 5;
        public override string Animation => "Work";
        public override GameObject GizmoObject => task == null ? null : task.gameObject;

        public Construct Init([NotNull] ConstructionJobCC _task) {
            if (_task == null) throw new ArgumentNullException(nameof(_task));
            task = _task;
            return this;
        }

        /// <summary>
        /// Reserves the job and each non-null ingredient, so other tasks cannot take them while
        /// building.
        /// </summary>
        public override void RequestResources(List<object> Resources) {
            if (task == null) return;
            Resources.Add(task);
            if (task.ingredients != null) {
                foreach (var ing in task.ingredients.NotNull()) {
                    Resources.Add(ing);
                }
            }
        }

        public override IEnumerator TaskExecute(
            ActorCC actor, 
            float level, 
            float successChance, 
            float critChance
        ) {
            if (task == null) yield break;
            // Ingredients are consumed once before the loop, so a failed round repeats the work
            // without taking them again.
            task.ConsumeIngredients();
            while (true) {
                for (var i = 0; i < 5; i++) {
                    if (task == null) yield break;
                    if (actor == null) { 
                        task.RestoreIngredients();
                        yield break; // Actor null, maybe died during Half-Work
                    }
                    if (task == null) throw new NullReferenceException(nameof(task));
                    if (actor == null) throw new NullReferenceException(nameof(actor));
                    smokeCloudEvent.Fire(
                        task.gameObject.GetTile(), 
                        0, 
                        "MineCloud"
                    );
                    soundEvent.Fire("Construct", actor.gameObject);
                    // Progress goes 0, 0.2, 0.4, 0.6, 0.8 across the five steps.
                    voxelModel.SetBuildProgress(task.gameObject, i / 5f, task.gameObject.Meta().prefabNum);
                    // Each step waits one fifth of the level-adjusted duration.
                    var waitUntil = Time.time + EffectiveDuration(level) / 5;
                    while (Time.time < waitUntil) {
                        yield return null;
                    }
                }
                if (task == null || actor == null) {
                    // Ingredients are returned only if the job still exists to take them.
                    if (task != null) task.RestoreIngredients();
                    yield break; // Actor null, maybe died
                }
                // Example: with successChance 0.6, each round finishes the build 60% of the time;
                // otherwise another full five steps follow.
                if (UnityEngine.Random.value < successChance) break;
                failEvent.Fire(actor);
            }

            if (task != null) {
                task.Build();
            }
        }

        [SerializeField] private string _taskobject;
        public void OnBeforeSerialize() {
            // Cleared first, so a missing job saves as null instead of keeping an old string.
            _taskobject = null;
            if (task != null) SerializationUtil.GameObjectToString(task.gameObject, ref _taskobject);
        }

        public override void OnDelayedDeserialize() {
            if (!string.IsNullOrEmpty(_taskobject)) {
                GameObject go = null;
                SerializationUtil.StringToGameObject(_taskobject, ref go);
                ModestTree.Assert.IsNotNull(go, nameof(go));
                if (go != null) {
                    task = go.GetComponent<ConstructionJobCC>();
                    // When the GameObject has no job component, one is created through the DI
                    // container so its injections run, then it is initialised from the object's
                    // recipe info and type.
                    if (task == null) {
                        task = diContainer.InstantiateComponent<ConstructionJobCC>(go);
                        var type = go.GetObjectType();
                        if (type.recipeInfo == null) throw new NullReferenceException("type.recipeInfo");
                        task.Init(type.recipeInfo, type);
                    }
                    ModestTree.Assert.IsNotNull(task, nameof(task));
                }
            }
        }
    }
}
