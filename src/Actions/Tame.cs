/*
 * Coroutine action in which an actor works on a pasture animal in rounds of five timed steps, each
 * with smoke and sound. After each failed success roll it starts a new round, and after a success
 * it assigns the animal to the pasture. Init must set both targets first, and RequestResources
 * then reports them as the resources the action needs. Before serialization the two target
 * references are written to string fields, and OnDelayedDeserialize resolves them back.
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
    public class Tame : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject][NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;
        [Inject] [NotNull] private FailEvent failEvent;
        
        [NotNull] private PastureAnimalCC animal;
        [NotNull] private PastureZoneCC pasture;
        
        /// <summary>
        /// Serialized string forms of pasture and animal, filled by OnBeforeSerialize and read by
        /// OnDelayedDeserialize.
        /// </summary>
        [SerializeField] private string _pasture;
        [SerializeField] private string _animal;
        
        public override float Duration => 12;
        public override string Animation => "Work";

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
            soundEvent = injectionFastPath.soundEvent;
            failEvent = injectionFastPath.failEvent;
        }
        
        public Tame Init([NotNull] PastureAnimalCC __animal, [NotNull] PastureZoneCC __pasture)
        {
            // The Unity bool test rejects a destroyed component as well as a null reference.
            if (!__animal)
                throw new ArgumentNullException(nameof(__animal));
            animal = __animal;
            
            if (!__pasture)
                throw new ArgumentNullException(nameof(__pasture));
            pasture = __pasture;
            
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(animal);
            Resources.Add(pasture);
        }
        
        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            do
            {
                // Each step waits a tenth of EffectiveDuration(level), so one round of five steps
                // lasts half of it.
                for (int step = 0; step < 5; ++step)
                {
                    // Checked on every step because any of the three may be destroyed while the
                    // coroutine waits; the action then ends without taking effect.
                    if (!actor)
                        yield break;
                    if (!animal)
                        yield break;
                    if (!pasture)
                        yield break;
                    smokeCloudEvent.Fire(animal.SafePosition(), 0, "TillCloud");
                    soundEvent.Fire("Till", actor.gameObject);

                    var waitUntil = Time.time + EffectiveDuration(level) / 10.0f;
                    while (Time.time < waitUntil)
                        yield return null;
                }

                // Rolled once per full round: with successChance 0.75 a round succeeds about three
                // times in four. On failure FailEvent fires and another full round starts.
                if (Random.value < successChance)
                    break;
                
                failEvent.Fire(actor);
            } while (true);
            
            smokeCloudEvent.Fire(animal.SafePosition(), 0, "TillCloud");
            if (pasture && animal)
            {
                animal.SetPasture(pasture);
            }
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(pasture, ref _pasture);
            SerializationUtil.MonoBehaviourToString(animal, ref _animal);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToMonoBehaviour(_pasture, ref pasture);
            SerializationUtil.StringToMonoBehaviour(_animal, ref animal);
        }
    }
}
