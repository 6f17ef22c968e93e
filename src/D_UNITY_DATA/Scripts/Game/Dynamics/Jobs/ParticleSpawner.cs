/*
 * Spawns particle effects on request. On Start it listens for ParticleColorEvent and instantiates
 * the Resources prefab at particles/name/name as a child of this object, then sets the rotation of
 * the first ParticleSystem inside it. It also listens for ClearWorldRequest and destroys every
 * spawned child. The event's ObjectType argument is ignored.
 */
using System;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(bindFrom: Bind.From.NewComponentOnNewGameObject, bindAs: Bind.As.Single, lazy: false, scene: Bind.SceneMain | Bind.SceneTest)]
public class ParticleSpawner : MonoBehaviour
{
    [Inject, NotNull] private ParticleColorEvent particleColorEvent;
    [Inject, NotNull] private ClearWorldRequest clearWorld;

    private void Start()
    {
        particleColorEvent.Listen(
            (string a, Vector3 b, Quaternion c, ObjectType d) => Spawn(_name: a.NN("?"), position: b, rotation: c));
        clearWorld.Listen(() =>
        {
            // Skips the clear once this component or its object has been destroyed.
            if (this != null && gameObject != null) gameObject.ClearChildren();
        });
    }

    private void Spawn([NotNull] string _name, Vector3 position, Quaternion rotation)
    {
        // A name of "smoke" loads "particles/smoke/smoke".
        var particlePrefab = Resources.Load<GameObject>("particles/" + _name + "/" + _name);
        if (this == null) throw new NullReferenceException("this");

        var p = Object.Instantiate(
                    original: particlePrefab,
                    position: position,
                    rotation: Quaternion.identity,
                    parent: transform)
                .NN("?").GetComponentInChildren<ParticleSystem>();
        if (p == null) throw new ArgumentNullException("particlesystem");
        p.transform.NN("?").rotation = rotation;
    }
}
