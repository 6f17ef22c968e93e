/*
 * Creates ambience audio sources: four coast sources and, when a map is injected, a center source
 * whose clip comes from the terrain. It keeps every source in one list that UpdateVolume walks.
 * UpdatePositions places the sources on the map using its size. UpdateVolume keeps them silent
 * until a size of at least 16 is known.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "audio/Ambience")]
public class AmbienceInitialiser : MonoBehaviour {
    [Inject] [NotNull] private PlayerSettings settings;
    [Inject] [NotNull] private EverySecondManager everySecondManager;
    [InjectOptional] private MapInfo map;
    [NotNull] public GameObject ambienceCoastPrefab;
    [NotNull] public GameObject ambienceCenterPrefab;

    [CanBeNull] MapSizeInfo size;

    [NotNull] private readonly List<AudioSource> ambienceSources = new List<AudioSource>();

    private bool inited;

    AudioSource a1, a2, a3, a4, a5;

    [Inject]
    void Init() {
        // The inited flag stops a second injection from creating duplicate sources.
        if (inited) return;
        inited = true;

        // Prefabs left unassigned in the inspector are loaded from Resources, and NN fails if they
        // are missing.
        if (ambienceCenterPrefab == null)
            ambienceCenterPrefab =
                Resources.Load<GameObject>("audio/Ambience/Forest/ForestAmbience").NN("ForestAmbience");

        if (ambienceCoastPrefab == null)
            ambienceCoastPrefab = Resources.Load<GameObject>("audio/Ambience/Ocean Waves/WaveAmbience")
                .NN("WaveAmbience");

        // The center source is made only when a MapInfo was injected, so a5 can stay null.
        if (map != null) a5 = SetupCenterAmbience();

        a1 = AddCoastAmbience(ambienceCoastPrefab);
        a2 = AddCoastAmbience(ambienceCoastPrefab);
        a3 = AddCoastAmbience(ambienceCoastPrefab);
        a4 = AddCoastAmbience(ambienceCoastPrefab);
        // From here on, UpdateVolume runs through the every-second manager.
        everySecondManager.Register(UpdateVolume, gameObject, "UpdateAmbienceVolume");

    }

    private void OnEnable() {
        everySecondManager.Register(UpdateVolume, gameObject, "UpdateVolume");
    }

    private AudioSource SetupCenterAmbience() {
        if (map == null) throw new NullReferenceException(nameof(map));
        var center = AddCoastAmbience(ambienceCenterPrefab);
        if (center == null) throw new NullReferenceException(nameof(center));
        if (map == null) throw new NullReferenceException(nameof(map));
        var terrainInfo = map.CI<TerrainInfo>();
        if (terrainInfo == null) throw new NullReferenceException(nameof(terrainInfo));
        string terrainAmbienceCenter = terrainInfo.ambiencetrackcenter;
        // With no track name, the center prefab keeps its own clip. A name that fails to load
        // throws instead.
        if (!string.IsNullOrEmpty(terrainAmbienceCenter)) {
            var clip = (AudioClip) Resources.Load("audio/Ambience/" + terrainAmbienceCenter);
            if (clip == null)
                throw new Exception("Ambience audio clip " + terrainAmbienceCenter + " not found.");
            center.clip = clip;
        }

        return center;
    }

    AudioSource AddCoastAmbience([NotNull] GameObject prefab) {
        if (this == null) throw new NullReferenceException("this");

        // Spawned as a child of this object, and its AudioSource is added to the list so
        // UpdateVolume reaches it. It throws if the prefab has no AudioSource.
        var s = Instantiate(prefab, transform);

        if (s == null) throw new ArgumentNullException(nameof(s));

        AudioSource audios = s.GetComponent<AudioSource>();
        if (audios == null) throw new NullReferenceException(nameof(audios));

        ambienceSources.Add(audios);
        return audios;
    }

    public void UpdatePositions([NotNull] MapSizeInfo _size) {
        size = _size;

        // The coast sources sit 8 units in from each corner. For size 64, that is (8,0,8),
        // (56,0,8), (8,0,56) and (56,0,56), with the center source at (32,0,32).
        if (!(a1 == null) && !(a1.transform == null)) a1.transform.position = new Vector3(8, 0, 8);

        if (!(a2 == null) && !(a2.transform == null)) a2.transform.position = new Vector3((int) size - 8f, 0, 8);

        if (!(a3 == null) && !(a3.transform == null)) a3.transform.position = new Vector3(8, 0, (int) size - 8f);

        if (!(a4 == null) && !(a4.transform == null))
            a4.transform.position = new Vector3((int) size - 8f, 0, (int) size - 8);

        if (!(a5 == null) && !(a5.transform == null))
            a5.transform.position = new Vector3((int) size / 2f, 0, (int) size / 2f);
    }

    public void UpdateVolume() {
        foreach (var source in ambienceSources) {
            int volume = settings.Ambience.value;

            // No size yet, or a map smaller than 16, forces silence. Otherwise, an Ambience
            // setting of 7 gives a volume of 0.7.
            if (size == null || (int) size < 16)
                volume = 0;

            source.volume = 0.1f * volume;
        }
    }
}
