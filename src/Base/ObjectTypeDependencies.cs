/*
 * Registers Zenject bindings whose values come from the object receiving the injection.
 * ObjectType, ModelInfo and BaseInfo are read through GetObjectType on the MonoBehaviour being
 * injected. VoxelModel is built new for the injecting component's GameObject. GameObject members
 * are looked up in the scene by their member name. Every binding is transient, so each injection
 * point runs its factory again.
 */
using System;
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using VolumetricFogAndMist;
using Zenject;
using Object = UnityEngine.Object;
using Random = System.Random;

internal static class ObjectTypeDependencies {
    public static void Bind([NotNull] DiContainer Container)
    {
        if (Container == null) throw new ArgumentNullException(nameof(Container));
        Container.Bind<ObjectType>()
            .FromMethod(e =>
            {
                if (e == null) throw new NullReferenceException(nameof(e));

                // The When clause below lets this factory run only for MonoBehaviour targets, so
                // this cast succeeds there.
                var mb = (MonoBehaviour)e.ObjectInstance;
                if (mb == null) throw new ArgumentNullException("argObjectInstance");

                return mb.GetObjectType();
            })
            .AsTransient()
            .When(e => e?.ObjectInstance is MonoBehaviour && e.MemberName == "objectType");
        
        Container.Bind<ModelInfo>()
            .FromMethod(e =>
            {
                if (e == null) throw new NullReferenceException(nameof(e));

                var mb = (MonoBehaviour)e.ObjectInstance;
                if (mb == null) throw new NullReferenceException("temp");

                return mb.GetObjectType().modelInfo;
            })
            .AsTransient()
            .When(e => e?.ObjectInstance is MonoBehaviour);
        
        Container.Bind<BaseInfo>()
            .FromMethod(e =>
            {
                if (e == null) throw new NullReferenceException(nameof(e));

                var mb = (MonoBehaviour)e.ObjectInstance;
                if (mb == null) throw new NullReferenceException("argObjectInstance");

                return mb.GetObjectType().baseInfo;
            })
            .AsTransient()
            .When(e => e?.ObjectInstance is MonoBehaviour);
        
        Container
            .Bind<VoxelModel>()
            .FromMethod(e =>
                {
                    if (e == null) throw new NullReferenceException(nameof(e));

                    // No When clause guards this binding, so a target that is not a Component
                    // reaches the exception below.
                    var mb = e.ObjectInstance as Component;
                    if (mb == null) throw new NullReferenceException($"monoBehaviour für {e.MemberName} {e.MemberType} {e.ParentContext?.MemberName}");
                    
                    // Container.Instantiate lets the VoxelModel receive its own injections before
                    // Init ties it to the host GameObject.
                    var element = Container.Instantiate<VoxelModel>();
                    var go = mb.gameObject;
                    // The Equals(null) test also catches GameObjects that Unity has destroyed,
                    // since those compare equal to null.
                    if( go == null || go.Equals(null)) throw new NullReferenceException($"monoBehaviour.gameObject für {e.MemberName} {e.MemberType} {e.ParentContext?.MemberName}");
                    element.Init(go);
                    return element;
                }
            )
            .AsTransient();

        Container
            .Bind<GameObject>()
            .FromMethod(x =>
            {
                if (x == null) throw new NullReferenceException(nameof(x));
                
                // The field or parameter name must match the name of an active scene object,
                // because GameObject.Find returns null when nothing matches.
                return GameObject.Find(x.MemberName);
            })
            .AsTransient();
    }
}
