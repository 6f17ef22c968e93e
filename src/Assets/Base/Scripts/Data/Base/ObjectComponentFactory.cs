/*
 * Turns a freshly created game object into a working world object by attaching what its ObjectType
 * describes: a box collider and navmesh obstacle, effect prefabs with lights, an animation
 * component, the controller components listed in its elements, and optional companion objects
 * placed around it. Setup runs these steps in a fixed order and registers the object with the
 * system repo only after all of them returned, since a failing step throws first. Companions
 * created here are recorded in the object's meta additionalSpawns list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Adds default components to game objects like AC or CC components or special effects.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectComponentFactory {
    [Inject]
    [NotNull]
    PlayerSettings settings;

    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    ObjectFactory objectFactory;

    [Inject]
    [NotNull]
    SystemRepo systemRepo;

    [Inject]
    [NotNull]
    InjectionFastPath injectionFastPath;

    /// <summary>
    /// Creates all additional components like lights or controllers.
    /// </summary>
    public void Setup([NotNull] GameObject go, [NotNull] ObjectType type, bool addedSpawns) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        if (type == null) {
            throw new ArgumentNullException(nameof(type));
        }
        AddCollider(go, type, type.modelInfo);
        AddSpecialEffects(go, type.modelInfo);
        AddAnimationController(go, type.modelInfo, type);
        AddControllers(go, type, type.elements);
        if (addedSpawns) AddAdditionalSpawns(go, type);
        systemRepo.Register(go);
    }

    /// <summary>
    /// This functions adds additional objects (like field for res).
    /// </summary>
    void AddAdditionalSpawns([NotNull] GameObject go, [NotNull] ObjectType basetype) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        if (basetype == null) {
            throw new ArgumentNullException(nameof(basetype));
        }
        // AdditionalSpawns holds one spawn per line in the form type,x,height,z,rotation. A line
        // with any other field count, or with an unknown type name, aborts with an exception.
        string toCheck = basetype.baseInfo.AdditionalSpawns;
        if (toCheck == null) {
            return;
        }
        foreach (string s in toCheck.Trim().Split('\n').Where(e => e != null).Select(s => s.Trim())) {
            string[] splitted = s.Split(',');
            if (splitted.Length != 5) {
                throw new Exception("Invalid additional spawn: " + s);
            }
            ObjectType type = objectTypeRepo.Get(splitted[0].NN());
            if (type == null) {
                throw new NullReferenceException("type " + splitted[0] + " in " + s);
            }
            float x = splitted[1].NN().ToFloat();
            float h = splitted[2].NN().ToFloat();
            float z = splitted[3].NN().ToFloat();
            Vector3 offset = new Vector3(x, h, z);
            // Offset and rotation are relative to the parent: the offset is turned by the parent's
            // rotation and the yaw is added to the parent's. Example: a parent at (10, 0, 10)
            // facing 90 degrees with the line type,2,0,0,0 gives offset (0, 0, -2), position (10,
            // 0, 8) and yaw 90.
            float rot = splitted[4].NN().ToFloat() + go.SafeRotation().eulerAngles.y;
            Vector3 pos = go.SafePosition() + go.SafeRotation() * offset;
            // Companions are neutral and are listed in the parent's meta, so ObjectDestroyer
            // removes them together with the parent.
            GameObject go1 = objectFactory.Create(type, pos.x, pos.z, null, pos.y, rot, -1, Faction.Neutral);
            if (go.Meta().additionalSpawns == null) {
                go.Meta().additionalSpawns = new List<GameObject>();
            }
            go.Meta().additionalSpawns.Add(go1);
        }
    }

    /// <summary>
    /// Adds box collider if needed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void AddCollider([NotNull] GameObject go, [NotNull] ObjectType type, [NotNull] ModelInfo mi) {
        // Only types flagged NeedsCollisionBox get a collider. The size comes from the first mesh
        // of the first prefab, with x and z clamped to 0.5..5, so a mesh 7 wide gets 5 and one 0.2
        // wide gets 0.5.
        if (type.NeedsCollisionBox) {
            BoxCollider bc = go.AddComponentNotNull<BoxCollider>();
            Bounds bounds = mi.Prefabs[0].NN()[0].NN().mesh.bounds;
            float x = Mathf.Max(0.5f, Mathf.Min(5f, bounds.size.x)); // box size x
            float y = Mathf.Max(0.5f, Mathf.Min(0.25f, bounds.size.y)); // box size y
            float z = Mathf.Max(0.5f, Mathf.Min(5f, bounds.size.z)); // box size z
            if (type.actorInfo != null) { // add padding for actors since order blocks are quite small
                x += 0.125f;
                y += 0.125f;
                z += 0.125f;
            }
            if (type.mountainInfo != null) {
                y = 2;
            }
            bc.size = new Vector3(x, y, z);
            // custom bounding box size
            const float min = 0.33f;
            // A non-zero BoundingBoxExtent from the model replaces the computed size entirely,
            // with each axis floored at 0.33. The navmesh obstacle below still uses the computed x
            // and z.
            if (mi.BoundingBoxExtent != Vector3.zero) {
                bc.size = new Vector3(Mathf.Max(min, mi.BoundingBoxExtent.x), Mathf.Max(min, mi.BoundingBoxExtent.y),
                    Mathf.Max(min, mi.BoundingBoxExtent.z));
            }
            // nav mesh dynamic
            if (type.baseInfo.AddCollider) {
                // The obstacle is 2 high, centred half a unit up, and carves the navmesh so agents
                // path around the object.
                NavMeshObstacle navMeshObstacle = go.AddComponent<NavMeshObstacle>();
                if (navMeshObstacle == null) {
                    throw new NullReferenceException(nameof(bc));
                }
                navMeshObstacle.center = new Vector3(0, 0.5f, 0);
                navMeshObstacle.size = new Vector3(x, 2f, z);
                navMeshObstacle.carving = true;
            }
        }
    }

    /// <summary>
    /// Adds an animation controller for animations.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddAnimationController([NotNull] GameObject go, [NotNull] ModelInfo type,
        [NotNull] ObjectType objecttype) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        if (type == null) {
            throw new ArgumentNullException(nameof(type));
        }
        if (objecttype == null) {
            throw new ArgumentNullException(nameof(objecttype));
        }
        // Models with one frame or none get no animation component at all.
        if (type.AnimationFrames <= 1) {
            return;
        }
        // The component is injected from the fast path before Init, and only after that is the
        // auto animation started. Auto-sync models use the AutoAnimationSync clip name instead of
        // AutoAnimation.
        AnimationCC ac = go.AddComponentNotNull<AnimationCC>();
        ac.InjectFrom(injectionFastPath);
        ac.Init(type, objecttype);
        if (type.AnimationAutoStart) {
            ac.SetAnimation(type.AnimationAutoSync ? "AutoAnimationSync" : "AutoAnimation");
        }
    }

    /// <summary>
    /// Adds components by mapping the type to components.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void AddControllers([NotNull] GameObject go, [NotNull] ObjectType type,
        [NotNull] IEnumerable<ComponentInfo> components) {
        // Each element becomes one component of its InstantiationType, which must derive from
        // MetaWorldObjectController. Entries that are null or lack a type are skipped.
        foreach (ComponentInfo componentInfo in components) {
            if (componentInfo == null || componentInfo.InstantiationType == null) {
                continue;
            }
            // randomize some entries
            if (componentInfo.GetType() == typeof(AudioInfo) &&
                Random.value > ((AudioInfo) componentInfo).SpawnChance) {
                // Only entries whose exact type is AudioInfo are rolled. Random.value lies in
                // 0..1, so a SpawnChance of 0.3 keeps the sound on roughly three objects in ten,
                // and 1 keeps it always.
                continue;
            }
            try {
                object component = go.AddComponent(componentInfo.InstantiationType);
                MetaWorldObjectController rc = component as MetaWorldObjectController;
                if (rc == null) {
                    throw new NullReferenceException(nameof(component));
                }
                rc.InjectFrom(injectionFastPath);
                // Init is found by name among the public methods and called with the component
                // info and the object type, so each controller needs an Init accepting exactly
                // those two arguments in that order.
                rc.GetType().GetMethod("Init")
                    .NN("GetMethod")
                    .Invoke(rc, new object[] {componentInfo, type});

            } catch (Exception e) {
                // Any failure is logged and rethrown, wrapped with the component type and object
                // name, which aborts Setup before the object is registered.
                Debug.LogError(e);
                throw new Exception(string.Format("Error instantiating {0} for {1}", componentInfo.InstantiationType,
                    go.name), e);
            }
        }
    }

    /// <summary>
    /// Adds visual effects like a torch with flame.
    /// </summary>
    void AddSpecialEffects([NotNull] GameObject go, [NotNull] ModelInfo mi) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        // SpecialPrefabs is a semicolon-separated list of entries in the form name or name,x,y,z.
        // Each name loads the prefab at effects/name/name from Resources; blank names are skipped
        // and a missing prefab throws.
        foreach (string i in mi.SpecialPrefabs.Trim().Split(';')) {
            string[] splitted = i.Split(',');
            string res = splitted[0].NN("elements[0]").Trim();
            if (string.IsNullOrEmpty(res)) {
                continue;
            }
            GameObject prefab = Resources.Load("effects/" + res + "/" + res) as GameObject;
            if (prefab == null) {
                throw new Exception("Prefab " + res + " could not be loaded.");
            }
            // create an instance from the pre-loaded prefab
            GameObject ego = Object.Instantiate(prefab, go.transform, false).NN("instantiate");
            if (ego == null) {
                throw new NullReferenceException(nameof(ego));
            }
            // change height
            if (Math.Abs(mi.SpecialHeight) > 0.01f) {
                ego.transform.NN().localPosition = mi.SpecialHeight * Vector3.up;
            }
            // Offsets apply only when all three coordinates are present; entries with one or two
            // numbers use just the name.
            if (splitted.Length >= 4) {
                float x = splitted[1].NN().ToFloat();
                float y = splitted[2].NN().ToFloat();
                float z = splitted[3].NN().ToFloat();
                ego.transform.localPosition += new Vector3(x, y, z);
            }
            // lights
            Light[] compic = ego.GetComponentsInChildren<Light>().NN("compic");
            foreach (Light light in compic) {
                // Shadow setting 2 maps to soft shadows, 1 to hard, and any other value to none.
                light.shadows = settings.Shadows.value == 2
                    ? LightShadows.Soft
                    : (settings.Shadows.value == 1 ? LightShadows.Hard : LightShadows.None);
                // Intensity, colour and range override the prefab's light only when set: positive
                // values, and any colour other than fully transparent black.
                if (mi.SpecialLightIntensity > 0) {
                    light.intensity = mi.SpecialLightIntensity;
                }
                if (mi.SpecialLightColor != new Color(0, 0, 0, 0)) {
                    light.color = mi.SpecialLightColor;
                }
                if (mi.SpecialLightRange > 0) {
                    light.range = mi.SpecialLightRange;
                }
                // With lights disabled in the settings, each Light is removed here, and each
                // Flicker is removed in the loop below.
                if (!settings.Lights) {
                    Object.Destroy(light);
                }
                // Bitmask of layers 0, 1, 2, 4, 5, 8 and 10.
                light.cullingMask = 1 << 0 | 1 << 1 | 1 << 2 | 1 << 4 | 1 << 5 | 1 << 8 | 1 << 10;
            }
            // flicker
            if (mi.SpecialLightFlicker > 0) {
                foreach (Flicker flicker in ego.GetComponentsInChildren<Flicker>().NN("CompIC")) {
                    flicker.amplitude = mi.SpecialLightFlicker;
                }
            }
            foreach (Flicker flicker in ego.GetComponentsInChildren<Flicker>().NN("CompIC")) {
                if (!settings.Lights) {
                    Object.Destroy(flicker);
                }
            }
        }
    }
}
