/*
 * Holds the settings for an enemy-spawning building and the runtime component that
 * InstantiationType names. Init sets a random first spawn time, each Update ramps activation
 * toward 1 and checks that timer, and each due spawn creates the SpawnType object on a random
 * nearby tile and records it in spawned.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("A building that spawns enemies over time.", DocumentationAttribute.EInfoType.Building)]
public class EnemySpawnerInfo : BuildingInfo
{
    [Documentation("Interval inbetween spawns in seconds.")]
    public float SpawnInterval = 1;
    
    [Documentation("How long to wait until first spawn.")]
    public float SpawnTimeToActivate;
    
    [NotNull] [Documentation("What to spawn?")]
    public string SpawnType;

    public override Type InstantiationType => typeof(EnemySpawnerCC);
}

[Serializable]
public class EnemySpawnerCC : BuildingCC<EnemySpawnerInfo>
{
    /// <summary>
    /// Multiplier in (0, 1] that divides the interval, so spawns start ten times slower than
    /// SpawnInterval.
    /// </summary>
    public float activation = 0.1f;

    public float nextspread;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [NotNull] public readonly List<GameObject> spawned = new List<GameObject>();
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        objectFactory = injectionFastPath.objectFactory;
        tileEnumerator = injectionFastPath.tileEnumerator;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
    }

    public void Update()
    {
        // With SpawnTimeToActivate 2 and a frame of 0.5 s, activation rises by 0.25; zero skips
        // the ramp.
        activation = type.SpawnTimeToActivate == 0 ? 1f : Mathf.Clamp01(activation + Time.deltaTime / type.SpawnTimeToActivate);
        SpawnNewEnemy();
    }

    private void SpawnNewEnemy()
    {
        if (Time.time > nextspread)
        {
            if (this == null) throw new NullReferenceException("this");
            if (gameObject == null) throw new NullReferenceException("gameObject");
            // Added to the old due time rather than Time.time, so a late timer fires once per
            // frame until caught up.
            nextspread += type.SpawnInterval / activation;
            var tile = tileEnumerator.TilesAround(gameObject, 3, default).RandomOrDefault();
            // With no tile, this spawn is skipped, but the timer has already moved on.
            if (tile == null) return;
            var spawnedGo = objectFactory.Create(objectTypeRepo.Get(type.SpawnType), tile);
            spawned.Add(spawnedGo);
        }
    }

    public override void Init(EnemySpawnerInfo _type, ObjectType _objectType)
    {
        base.Init(_type, _objectType);
        // The random offset keeps spawners from firing on the same frame.
        nextspread = Time.time + UnityEngine.Random.value * type.SpawnInterval;
    }
}
