/*
 * Action that works on a pasture animal until a success roll passes, then has the animal produce
 * its yield at an output tile. Each round is five steps of smoke, sound and a wait. A failed roll
 * fires FailEvent and repeats the round. After success, the task returned by the animal's
 * YieldAnimal method, if any, is queued on the actor. The animal is saved as a string and the
 * output tile as a position, and OnDelayedDeserialize restores both.
 */
using JetBrains.Annotations;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Signal;
using Zenject;
using Random = UnityEngine.Random;

namespace Actions
{
    [Serializable]
    public class YieldAnimal : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject] [NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;
        [Inject] [NotNull] private FailEvent failEvent;
        
        [NotNull] private PastureAnimalCC animal;
        /// <summary>
        /// Tile where the yield is placed; passed to the animal's YieldAnimal call.
        /// </summary>
        [NotNull] private Tile outputPlace;
        
        [SerializeField] private string _animal;
        [SerializeField] private Vector3 _outputPlace;
        
        public override float Duration => 12;
        public override string Animation => "Work";

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
            soundEvent = injectionFastPath.soundEvent;
            failEvent = injectionFastPath.failEvent;
        }
        
        public YieldAnimal Init([NotNull] PastureAnimalCC __animal, [NotNull] Tile __outputPlace)
        {
            if (!__animal)
                throw new ArgumentNullException(nameof(__animal));
            animal = __animal;

            outputPlace = __outputPlace ?? throw new ArgumentNullException(nameof(__outputPlace));

            return this;
        }
        
        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(animal);
            Resources.Add(outputPlace);
        }
        
        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            // make sounds until succeed
            do
            {
                for (int step = 0; step < 5; ++step)
                {
                    // A destroyed actor or animal ends the action with a warning and no yield.
                    if (!actor)
                    {
                        Debug.LogWarning("actor == null");
                        yield break;
                    }
                    
                    if (!animal)
                    {
                        Debug.LogWarning("animal");
                        yield break;
                    }
                    
                    smokeCloudEvent.Fire(animal.SafePosition(), 0, "TillCloud");
                    
                    if (actor == null)
                        throw new NullReferenceException(nameof(actor));
                    
                    soundEvent.Fire("Till", actor.gameObject);

                    // Each step waits a tenth of EffectiveDuration(level), which is half of it per
                    // five-step round.
                    var waitUntil = Time.time + EffectiveDuration(level) / 10.0f;
                    while (Time.time < waitUntil)
                        yield return null;
                }

                // With successChance 0.5, about every second round succeeds and ends the loop.
                if (Random.value < successChance)
                    break;
                
                failEvent.Fire(actor);
            } while (true);
            
            // The animal is checked again because it may be gone after the last wait.
            if (animal)
                smokeCloudEvent.Fire(animal.SafePosition(), 0, "TillCloud");

            // go and yield
            if (animal && outputPlace != null)
            {
                // A null result queues nothing.
                var task = animal.YieldAnimal(actor, outputPlace);
                if (task != null)
                    actor.workSystem.QueueTask(task);
            }
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(animal, ref _animal);
            _outputPlace = outputPlace;
        }

        public override void OnDelayedDeserialize()
        {
            // Unlike the GetNotNull lookups elsewhere, a missing tile here throws an
            // ArgumentException that includes the saved position.
            outputPlace = TileManager.Get(_outputPlace) ?? throw new ArgumentException($"outputplace invalid {_outputPlace}");
            SerializationUtil.StringToMonoBehaviour(_animal, ref animal);
        }
    }
}
