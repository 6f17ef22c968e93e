/*
 * Stores one component as a type name plus its JsonUtility data. Serialize keeps GetType().Name,
 * the short name without namespace or assembly. Type.GetType resolves that name only for
 * global-namespace types in the calling assembly or the core library. A type that is not found is
 * logged and skipped.
 */
using System;
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

[Serializable]
public class SerializableComponent
{
    public string type;
    public string data;

    [Inject] [NotNull] public DiContainer diContainer;

    [Inject] [NotNull] public InjectionFastPath injectionFastPath;

    public void Deserialize(GameObject go)
    {
        if (go == null)
        {
            throw new NullReferenceException(nameof(go));
        }
        if (type == null)
        {
            throw new NullReferenceException(nameof(type));
        }

        var type1 = Type.GetType(type);
        if (type1 == null)
        {
            Debug.LogError("typeClass for " + type);
            return;
        }
        
        // a component that the object factory added is injected already: inject only one added here
        var existing = go.GetComponent(type1);
        // Reuses the first component of that type already on the object, else creates one through
        // the container; a type that does not implement ISerializeComponent fails the cast.
        var component = (ISerializeComponent)(existing ?? diContainer.InstantiateComponent(type1, go));
        if (component == null)
        {
            throw new NullReferenceException(nameof(component));
        }

        // Overwrites only the fields present in the JSON; other fields keep their current values.
        JsonUtility.FromJsonOverwrite(data, component);
        var ofWorldObjectController = component as MetaWorldObjectController;
        if (ofWorldObjectController != null)
        {
            // Only a controller created here gets the fast-path injection, but every controller
            // gets InitType.
            if (existing == null)
            {
                ofWorldObjectController.InjectFrom(injectionFastPath);
            }
            ofWorldObjectController.InitType(go.GetObjectType());
        }

        InjectionChecker.CheckInjection(component);
    }

    public SerializableComponent Serialize([NotNull] ISerializeComponent serializeComponent)
    {
        if (serializeComponent == null)
        {
            throw new ArgumentNullException(nameof(serializeComponent));
        }
        type = serializeComponent.GetType().Name;
        try
        {
            data = JsonUtility.ToJson(serializeComponent);
        }
        catch (Exception e)
        {
            throw new Exception($"Error serializing component {serializeComponent}", e);
        }

        return this;
    }
}
