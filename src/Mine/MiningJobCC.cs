/*
 * Marks a mineable object as ordered for mining. On its first Update it joins the shared list of
 * mining jobs and, if the player settings allow, attaches a marker above the object at its model
 * height. Mine forwards each mining step to MiningExecutor, and Cancel destroys the component.
 * OnDestroy removes it from the job list, destroys the marker and resets the scale, which
 * HitAnimation also resets after its waiter enumerator finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class MiningJobCC : WorldObjectController<MineableInfo>, ICancelableByUI
{   
    [NonSerialized] public GameObject mark;

    [Inject] private ObjectFactory objectFactory;
    [Inject] private ObjectDestroyer objectDestroyer;
    [Inject] private MiningExecutor miningExecutor;
    /// <summary>
    /// The shared list of active mining jobs; InjectFrom fills it too.
    /// </summary>
    [Inject] [NotNull] [ItemNotNull] private List<MiningJobCC> miningjobCC;
    [Inject] [NotNull] private PlayerSettings playerSettings;

    private bool inited;
    public IEnumerator waiter;

    private void OnDestroy()
    {
        if (this != null && transform != null)
        {
            transform.localScale = Vector3.one;
            miningjobCC.Remove(this);
            if (mark != null) objectDestroyer.Destroy(mark);
        }
    }

    /// <summary>
    /// Fills the fields from a prebuilt bundle instead of injection attributes; only miningExecutor
    /// must be non-null.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        this.objectFactory = injectionFastPath.objectFactory;
        this.objectDestroyer = injectionFastPath.objectDestroyer;
        this.miningExecutor = injectionFastPath.miningExecutor ?? throw new NullReferenceException(nameof(injectionFastPath.miningExecutor));
        this.miningjobCC = injectionFastPath.miningjobs;
        playerSettings = injectionFastPath.playerSettings;
    }
    
    public void Update()
    {
        // Joining the list waits until the list has been supplied, and inited makes it happen
        // once.
        if (!inited && miningjobCC != null)
        {
            inited = true;
            if (gameObject.AccessMineableContent() == null) throw new NullReferenceException("gameObject.AccessMineableContent()");
            miningjobCC.Add(this);
            if ((bool) playerSettings.ShowMarkers)
            {
                mark = objectFactory.Create("markMine");
                Transform markTransform = mark.transform;
                if (markTransform == null) throw new NullReferenceException("markTransform");
                markTransform.SetParent(gameObject.transform, false);
                markTransform.localPosition = objectType.modelInfo.Height * Vector3.up;
            }
        }
    }

    /// <param name="actor">Can be null, in which case it will spawn around the mined thing.</param>
    /// <param name="stockpiletile">Can be null. If both (this and stockpiletile) then we transport, if none, don't move the item.</param>
    [CanBeNull]
    public Actions.Task Mine([CanBeNull] ActorCC actor, [CanBeNull] Tile stockpiletile, [CanBeNull] Actions.Task originaltask, bool critical)
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        if (!gameObject.HasMeta())
        {
            Debug.LogError("No meta for " + gameObject.name);
            return null;
        }
        // Passing a null drop tile lets MiningExecutor pick the nearest free tile. Random-loot
        // content is mined without unlock registration.
        return miningExecutor.Mine(gameObject, originaltask, actor, stockpiletile, null, critical, !gameObject.Meta().randomMineableContent);
    }

    /// <summary>Cancels the mining order.</summary>
    public void Cancel()
    {
        Destroy(this);
    }

    public IEnumerator HitAnimation()
    {
        while (waiter != null && waiter.MoveNext()) yield return null;
        // After the waiter is exhausted or null, the scale is reset unless the component has been
        // destroyed meanwhile.
        if (this == null || transform == null) yield break;
        transform.localScale = Vector3.one;
    }
}
