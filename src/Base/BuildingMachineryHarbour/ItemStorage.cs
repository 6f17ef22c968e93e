/*
 * Counts the units of one item type held as cargo and tracks their unloading in three counters:
 * content, tounload (ordered) and beingunloaded (planned). Orders raise tounload,
 * MarkUnloadAsPlanned moves one ordered unit into beingunloaded, and TryExecuteUnload removes it
 * from content, while CancelMarkUnloadAsPlanned moves it back. Most changes fire the cargo-changed
 * signal.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
///     All item and output data for one unit type.
/// </summary>
[Serializable]
public class ItemStorage : ISerializationCallbackReceiver
{
    public string type;

    private ObjectType _objectType;
    public int quality;
    public int content;

    public int tounload;
    public int beingunloaded;

    public ObjectType objectType
    {
	    get
		{
			// Resolved from the type name on first access and cached.
			if (this._objectType == null)
			{
				if (this.type == null) throw new NullReferenceException(nameof(type));
				this._objectType = this.objectTypeRepo.Get(this.type);
			}
			return this._objectType;
		}
    }

    [Zenject.Inject][NotNull]private Signal.ShipCargoChanged shipCargoEvent;
    [Zenject.Inject][NotNull]private Signal.ItemUnLoadedFromShip itemUnLoadedFromShip;
    [Zenject.Inject][NotNull]private ObjectTypeRepo objectTypeRepo;

    public void IssueOrderToUnloadAll()
    {
	    // Orders every unit not already planned: content 5 and beingunloaded 2 give tounload 3.
	    this.tounload = this.content - this.beingunloaded;
	    this.shipCargoEvent?.Fire();
    }

	public void IssueOrderToHaltUnloadAll()
    {
	    this.tounload = 0;
	    this.shipCargoEvent?.Fire();
    }

    public void TryToCancelUnloadOrder()
    {
	    if (this.tounload > 0)
	    {
		    this.tounload--;
		    this.shipCargoEvent?.Fire();
	    }
    }

    public void TryToIssueUnloadOrder()
    {
       if(CanUnload())
    {
	    this.tounload++;
	    this.shipCargoEvent?.Fire();
    }
    }

    [Pure]
    public bool CanUnload()
    {
	    // Ordered plus planned units must stay below content: with content 5, tounload 3 and
	    // beingunloaded 2, 5 < 5 is false.
	    return this.tounload+this.beingunloaded < this.content;
    }

    public bool TryExecuteUnload()
    {
	    if (this.content > 0)
	    {
		    this.content --;
		    this.beingunloaded--;
		    this.shipCargoEvent?.Fire();
		    this.itemUnLoadedFromShip.Fire();
		    return true;
	    }
	    return false;
    }

    internal void MarkUnloadAsPlanned()
    {
	    this.beingunloaded++;
	    this.tounload--;
	    this.shipCargoEvent?.Fire();
    }

    internal void AddUnit()
    {
        this.content++;
    }


    public void OnBeforeSerialize()
    {

    }

    public void OnAfterDeserialize()
    {
	    // The injected fields are private and not serialized, so dependencies are injected again
	    // after deserialization.
	    this.Inject();
    }

    internal void CancelMarkUnloadAsPlanned()
    {
        this.tounload ++ ;
        this.beingunloaded--;
	    this.shipCargoEvent?.Fire();
    }
}
