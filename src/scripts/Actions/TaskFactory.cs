/*
 * Builds fresh task and action objects and gives each one its dependencies from one injected fast
 * path before returning it. Every factory method does the same three steps: create the object with
 * new, call InjectFrom with the shared injectionFastPath, and return it. No method caches or
 * reuses instances, so every call yields a distinct object. The factory only supplies
 * dependencies. Callers such as the production behaviours call Init on each result to set its
 * targets, then put the actions into a Task that also comes from here.
 */
using System;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TaskFactory
{
    #region Injections

    /// <summary>
    /// Must be injected before any factory method runs, since every method passes it to InjectFrom.
    /// </summary>
    [Inject]
    [NotNull]
    private InjectionFastPath injectionFastPath;

    #endregion

    #region factory functions

    /// <summary>
    /// The Task comes back with no actions; callers fill it through Init(...) or by adding to its
    /// actions list, as CreateProductionTask does.
    /// </summary>
    [NotNull]
    // ReSharper disable once UnusedMember.Global
    public Task Task()
    {
        var res = new Task();
        // Injection happens here, before the object reaches the caller, so the object already has
        // its dependencies when the caller chains Init onto it.
        res.InjectFrom(injectionFastPath);
        return res;
    }

    /// <summary>
    /// A new Goto is requested for every leg of a route, so one Task usually holds several Goto
    /// instances, each with its own target.
    /// </summary>
    [NotNull]
    // ReSharper disable once UnusedMember.Global
    public Goto Goto()
    {
        var res = new Goto();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    /// <summary>
    /// Pickup and Drop are created in matching pairs by the production behaviours: one pair per
    /// carried item, with a Goto before each.
    /// </summary>
    [NotNull]
    // ReSharper disable once UnusedMember.Global
    public Pickup Pickup()
    {
        var res = new Pickup();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    // ReSharper disable once UnusedMember.Global
    public Drop Drop()
    {
        var res = new Drop();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    /// <summary>
    /// The remaining methods follow the same pattern unchanged. Adding a new action kind only needs
    /// another method of this shape.
    /// </summary>
    [NotNull]
    // ReSharper disable once UnusedMember.Global
    public Attack Attack()
    {
        var res = new Attack();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    // ReSharper disable once UnusedMember.Global
    public HarbourRegister HarbourRegister()
    {
        var res = new HarbourRegister();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Idle Idle()
    {
        var res = new Idle();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Power Power()
      {
        var res = new Power();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public CombatTrain CombatTrain()
    {
        var res = new CombatTrain();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Deconstruct Deconstruct()
    {
        var res = new Deconstruct();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Water Water()
    {
        var res = new Water();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Recycle Recycle()
    {
        var res = new Recycle();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Mine Mine()
    {
        var res = new Mine();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Wander Wander()
    {
        var res = new Wander();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Equip Equip()
    {
        var res = new Equip();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Eat Eat()
    {
        var res = new Eat();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Unequip Unequip()
    {
        var res = new Unequip();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Sleep Sleep()
    {
        var res = new Sleep();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Socialize Socialize()
    {
        var res = new Socialize();
        res.InjectFrom(injectionFastPath);
        return res;
    }
    
    [NotNull]
    public MoveIntoHouse MoveIntoHouse()
    {
        var res = new MoveIntoHouse();
        res.InjectFrom(injectionFastPath);
        return res;
    }
    
    [NotNull]
    public Tame Tame()
    {
        var res = new Tame();
        res.InjectFrom(injectionFastPath);
        return res;
    }
    
    [NotNull]
    public Till Till()
    {
        var res = new Till();
        res.InjectFrom(injectionFastPath);
        return res;
    }
    
    [NotNull]
    public Plant Plant()
    {
        var res = new Plant();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Unload Unload()
    {
        var res = new Unload();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Upgrade Upgrade()
    {
        var res = new Upgrade();
        res.InjectFrom(injectionFastPath);
        return res;
    }
    
    /// <summary>
    /// The production behaviours pair Produce with a preceding Goto to the workshop's interaction
    /// spot, and pass it the recipe, the ingredients and the reserved output tiles.
    /// </summary>
    [NotNull]
    public Produce Produce()
    {
        var res = new Produce();
        res.InjectFrom(injectionFastPath);
        return res;
    }
    
    [NotNull]
    public Construct Construct()
    {
        var res = new Construct();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    /// <summary>
    /// Like the other actions, YieldAnimal is configured afterwards by the caller's Init call, not
    /// here.
    /// </summary>
    [NotNull] 
    public YieldAnimal YieldAnimal()
    {
        var res = new YieldAnimal();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    [NotNull]
    public Harvest Harvest()
    {
        var res = new Harvest();
        res.InjectFrom(injectionFastPath);
        return res;
    }

    #endregion
}
