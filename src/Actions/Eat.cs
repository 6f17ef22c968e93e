/*
 * Consumes a food or drink item. After waiting Duration seconds, if the item has meta info with
 * item info, it fulfils the actor's Drink and/or Food need by 100 and records what was consumed.
 * The item is destroyed in every case that reaches that point. An item that counts as both drink
 * and food fulfils both needs, and an item without meta only logs a warning but is still
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Signal;

using UnityEngine;

using Zenject;

namespace Actions {
    [Serializable]
    public class Eat : AbstractAction, ISerializationCallbackReceiver {
        public GameObject food;
        [Inject, NotNull] private ObjectDestroyer objectDestroyer;

        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            objectDestroyer = injectionFastPath.objectDestroyer;
        }

        public override float Duration => 2;
        public override string Animation => "Idle";
        public override Vector3 GizmoPosition => 
            this == null || food == null || food.transform == null
                ? Vector3.zero :
                food.transform.position;

        public Eat Init([NotNull] GameObject __food) {
            if (__food == null) throw new ArgumentNullException(nameof(__food));
            food = __food;
            return this;
        }

        public override void RequestResources(List<object> Resources) {
            Resources.Add(food);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
            var waitUntil = Time.time + Duration;
            while (Time.time < waitUntil) {
                yield return null;
            }
            // The food or the actor may have been destroyed during the two-second wait.
            if (food == null || actor == null) yield break;
            
            if (food != null) {
                if (food.HasMeta()) {
                    var metaInfo = food.GetObjectType();
                    if (metaInfo.itemInfo != null) {
                        // Counts as a drink when the item says so or when the actor's type can
                        // drink it.
                        if (
                            metaInfo.itemInfo.IsDrink ||
                            actor.type.CanDrink(food)
                        ) {
                            // Get is called only when a need with that name exists, so actors
                            // without a Drink need skip this part.
                            if (actor.needCollection.needs.Any(n => n != null && n.needtype.name == "Drink")) {
                                actor.needCollection.Get("Drink").Fulfill(100);
                                actor.consumedDrinks.Consume(food);
                            }
                        }
                        if (
                            metaInfo.itemInfo.IsFood ||
                            actor.type.CanEat(food)
                        ) {
                            // The same check as for drink, so a single item can satisfy both
                            // needs.
                            if (actor.needCollection.needs.Any(n => n != null && n.needtype.name == "Food")) {
                                actor.needCollection.Get("Food").Fulfill(100);
                                actor.consumedFood.Consume(food);
                            }
                        }
                    }
                }
                else {
                    Debug.LogWarning("No meta for " + food.name);
                }
                // Destroyed even when it had no item info, or fed no need.
                objectDestroyer.Destroy(food, true);
            }

            yield return null;
        }

        [SerializeField] private string _food;
        public void OnBeforeSerialize() {
            SerializationUtil.GameObjectToString(food, ref _food);
        }

        public override void OnDelayedDeserialize() {
            SerializationUtil.StringToGameObject(_food, ref food);
        }
    }
}
