/*
 * Class-level attribute that holds binding settings for a type: where instances come from, single
 * or transient lifetime, laziness, an optional resource path, constructor arguments, a scene
 * bitmask and whether the binding is used across scenes.
 */
#region usings
using System;
using JetBrains.Annotations;
#endregion
/// <summary>
/// Inherited = false means a subclass does not pick up this attribute from its base class.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class Bind : Attribute
{
    public enum From
    {
        New = 0,
        NewComponentOnNewGameObject = 1,
        PrefabInstance = 2,
        ComponentInHierarchy = 3
    }

    public enum As
    {
        Single,
        Transient
    }

    /// <summary>
    /// Scene values are bit flags combined with |. SceneAll is 63, which sets one bit beyond the
    /// five named scenes (1+2+4+8+16 = 31).
    /// </summary>
    public const short SceneAll = 63;
    public const short SceneMain = 1;
    public const short SceneMenu = 2;
    public const short SceneWorldMap = 4;
    public const short SceneTest = 8;
    public const short SceneLoader = 16;

    /// <summary>
    /// ScenesWithObjects is 8|1|2 = 11 and NoTestScene is 1|2|4 = 7. Neither includes SceneLoader.
    /// </summary>
    public const short ScenesWithObjects = SceneTest | SceneMain | SceneMenu;
    public const short NoTestScene = SceneMain | SceneMenu | SceneWorldMap;

    [CanBeNull]
    public string resource;

    public From bindFrom;
    public As bindAs;
    public bool bindLazy;
    [CanBeNull]
    public object[] arguments;
    public short scene;
    public bool useAcrossScenes;

    public Bind(From bindFrom = From.New,
                As bindAs = As.Single,
                bool lazy = true,
                [CanBeNull] string prefab = null,
                [CanBeNull] object[] arguments = null,
                short scene = SceneAll,
                bool useAcrossScenes = false)
    {
        this.bindFrom = bindFrom;
        this.bindAs = bindAs;
        bindLazy = lazy;
        // The constructor's prefab parameter is stored in the resource field.
        this.resource = prefab;
        this.arguments = arguments;
        this.scene = scene;
        this.useAcrossScenes = useAcrossScenes;
    }
}
