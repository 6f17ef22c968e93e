/*
 * Marks a building for deconstruction and carries it out when an actor arrives. Start joins the
 * shared deconstructionJobs list and hangs a markMine marker above the object at its model height,
 * and OnDestroy removes both again. Deconstruct drops each recipe ingredient, with probability
 * recoveryChance, on the nearest free tile, then either hands over to an IDeconstructable
 * component or destroys the whole object.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;
using Vector3 = UnityEngine.Vector3;

[Serializable]
public class DeconstructCC : MonoBehaviour, ISerializeComponent, IDynamicRepo, ICancelableByUI
{
    /// <summary>
    /// Chance, per ingredient, of getting it back: 0 recovers none, 0.5 about half.
    /// </summary>
    public float recoveryChance = 1;
    [NonSerialized] public GameObject mark;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private RecipieUtil recipieUtil;
    [Inject] [NotNull] [ItemNotNull] private List<DeconstructCC> deconstructionJobs;

    private void Start()
    {
        deconstructionJobs.Add(this);
        mark = objectFactory.Create("markMine");
        if (this != null && mark != null && mark.transform != null)
        {
            mark.transform.SetParent(transform, false);
            var objectType = gameObject.GetObjectType();
            mark.transform.localPosition = objectType.modelInfo.Height * Vector3.up;
        }
    }

    public void OnDestroy()
    {
        if (mark != null) objectDestroyer.Destroy(mark);
        deconstructionJobs.Remove(this);
        Destroy(this);
    }

    /// <summary>Cancels the deconstruction order.</summary>
    public void Cancel()
    {
        // Removing the component runs OnDestroy, which clears the marker and the list entry.
        Destroy(this);
    }

    public void Deconstruct([NotNull] ActorCC actor)
    {
        if (actor == null) throw new ArgumentNullException(nameof(actor));
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        var info = gameObject.Meta().type.recipeInfo;
        // first drop items, then destroy tower
        if (info != null)
            foreach (var ingredient in recipieUtil.BuiltFrom(info))
            {
                if (UnityEngine.Random.value < recoveryChance)
                {
                    // Each recovered ingredient searches for its own nearest free tile; one that
                    // finds none is not created.
                    var tile = tileEnumerator.NearestTileWhere(gameObject, TileExt.Free);
                    if (tile != null) objectFactory.Create(ingredient, tile);
                }
            }


        if (mark != null) objectDestroyer.Destroy(mark);
        var deconstructable = gameObject.GetComponent<IDeconstructable>();
        if (deconstructable != null)
        {
            deconstructable.BeginDeconstruction();
            // Removing this component means the object no longer counts as marked, and OnDestroy
            // then drops it from the list.
            Destroy(this); // mark as deconstructed
        }
        else
        {
            objectDestroyer.Destroy(gameObject);
        }
    }
}
