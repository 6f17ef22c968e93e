/*
 * Builds a fixed catalogue of task types in its constructor. Each entry links a behaviour method,
 * used as the generator, to a task group that TaskGroupRepo looks up by name. The private Add is
 * called only from the constructor, so the list never changes after construction. Other code looks
 * up entries by exact name with Contains and Get, or lists every entry in a group with ByGroup.
 * Registration order is the order in which ByGroup returns entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, scene: 9)]
public class TaskTypeRepo
{
    [NotNull]
    [ItemNotNull]
    private readonly List<TaskType> tasks = new List<TaskType>();

    /// <summary>
    /// The TaskGroupRepo passed in must resolve every group name used below: Combat, Construction,
    /// Mining, Crafting, Logistics, Power, Needs, Idle, Pasture and Agriculture. The behaviour
    /// objects supply the generators as method groups bound to these instances.
    /// </summary>
    private TaskTypeRepo(
        [NotNull] TaskGroupRepo taskGroupRepo,
        [NotNull] BehavioursProduction behavioursProduction,
        [NotNull] BehavioursConstruction behavioursConstruction,
        [NotNull] BehavioursNeeds behavioursNeeds,
        [NotNull] BehavioursIdle behavioursIdle,
        [NotNull] BehavioursLogistics behavioursLogistics,
        [NotNull] BehavioursPasture behavioursPasture,
        [NotNull] BehavioursCombat behavioursCombat,
        [NotNull] BehavioursAgriculture behavioursAgriculture)
    {
        // Task names must be unique, because Get throws when more than one entry matches.
        this.Add(name: "Attack", generator: behavioursCombat.Attack, taskGroup: taskGroupRepo.Get("Combat"));

        this.Add(name: "Rally", generator: behavioursCombat.Rally, taskGroup: taskGroupRepo.Get("Combat"));

        this.Add(name: "TrainCombat", generator: behavioursCombat.TrainCombat,
            taskGroup: taskGroupRepo.Get("Combat"));


        this.Add(name: "Construct", generator: behavioursConstruction.Construct,
            taskGroup: taskGroupRepo.Get("Construction"));

        this.Add(name: "ConstructClear", generator: behavioursConstruction.ConstructClear,
            taskGroup: taskGroupRepo.Get("Construction"));

        this.Add(name: "Deconstruct", generator: behavioursConstruction.Deconstruct,
            taskGroup: taskGroupRepo.Get("Construction"));


        // Production behaviours feed several groups. Mine goes to Mining, Produce, Upgrade and
        // Recycle go to Crafting, and Power gets its own group.
        this.Add(name: "Mine", generator: behavioursProduction.Mine, taskGroup: taskGroupRepo.Get("Mining"));

        this.Add(name: "Produce", generator: behavioursProduction.Produce,
            taskGroup: taskGroupRepo.Get("Crafting"));

        this.Add(name: "Upgrade", generator: behavioursProduction.Upgrade,
            taskGroup: taskGroupRepo.Get("Crafting"));

        this.Add(name: "Recycle", generator: behavioursProduction.Recycle,
            taskGroup: taskGroupRepo.Get("Crafting"));


        this.Add(name: "Clean", generator: behavioursLogistics.Clean, taskGroup: taskGroupRepo.Get("Logistics"));

        this.Add(name: "Unload", generator: behavioursLogistics.Unload, taskGroup: taskGroupRepo.Get("Logistics"));

        this.Add(name: "UnloadAuto", generator: behavioursLogistics.UnloadAuto,
            taskGroup: taskGroupRepo.Get("Logistics"));

        this.Add(name: "LogisticsSystem", generator: behavioursLogistics.LogisticsSystem,
            taskGroup: taskGroupRepo.Get("Logistics"));

        this.Add(name: "Export", generator: behavioursLogistics.Export,
            taskGroup: taskGroupRepo.Get("Logistics"));

        this.Add(name: "Import", generator: behavioursLogistics.Import,
            taskGroup: taskGroupRepo.Get("Logistics"));

        this.Add(name: "Stockpile", generator: behavioursLogistics.Stockpile,
            taskGroup: taskGroupRepo.Get("Logistics"));


        this.Add(name: "Power", generator: behavioursProduction.Power, taskGroup: taskGroupRepo.Get("Power"));


        this.Add(name: "Equip", generator: behavioursNeeds.Equip, taskGroup: taskGroupRepo.Get("Needs"));

        this.Add(name: "Unequip", generator: behavioursNeeds.Unequip, taskGroup: taskGroupRepo.Get("Needs"));

        this.Add(name: "Drink", generator: behavioursNeeds.Drink, taskGroup: taskGroupRepo.Get("Needs"));

        this.Add(name: "Eat", generator: behavioursNeeds.Eat, taskGroup: taskGroupRepo.Get("Needs"));

        this.Add(name: "MoveIntoHouse", generator: behavioursNeeds.MoveIntoHouse,
            taskGroup: taskGroupRepo.Get("Needs"));

        this.Add(name: "Socialize", generator: behavioursNeeds.Socialize, taskGroup: taskGroupRepo.Get("Needs"));

        this.Add(name: "Sleep", generator: behavioursNeeds.Sleep, taskGroup: taskGroupRepo.Get("Needs"));


        // The idle flag is true for Idle and Wander, and also for the two Pasture tasks below. All
        // other tasks default to false.
        this.Add(name: "Idle", generator: behavioursIdle.Idle, taskGroup: taskGroupRepo.Get("Idle"), idle: true);

        this.Add(name: "Wander", generator: behavioursIdle.Wander, taskGroup: taskGroupRepo.Get("Idle"),
            idle: true);


        this.Add(name: "Tame", generator: behavioursPasture.Tame, taskGroup: taskGroupRepo.Get("Pasture"),
            idle: true);

        this.Add(name: "YieldAnimal", generator: behavioursPasture.YieldAnimal,
            taskGroup: taskGroupRepo.Get("Pasture"), idle: true);


        this.Add(name: "PlantCrop", generator: behavioursAgriculture.PlantCrop,
            taskGroup: taskGroupRepo.Get("Agriculture"));

        this.Add(name: "PlantTree", generator: behavioursAgriculture.PlantTree,
            taskGroup: taskGroupRepo.Get("Agriculture"));

        this.Add(name: "Till", generator: behavioursAgriculture.Till, taskGroup: taskGroupRepo.Get("Agriculture"));

        // The registered name is "ClearFarm" while the generator is FarmClear, and the same holds
        // for ClearGrove. Lookups must use the registered name.
        this.Add(name: "ClearFarm", generator: behavioursAgriculture.FarmClear,
            taskGroup: taskGroupRepo.Get("Agriculture"));

        this.Add(name: "ClearGrove", generator: behavioursAgriculture.GroveClear,
            taskGroup: taskGroupRepo.Get("Agriculture"));

        this.Add(name: "FarmWater", generator: behavioursAgriculture.FarmWater,
            taskGroup: taskGroupRepo.Get("Agriculture"));

        this.Add(name: "HarvestCrop", generator: behavioursAgriculture.HarvestCrop,
            taskGroup: taskGroupRepo.Get("Agriculture"));

        this.Add(name: "HarvestTree", generator: behavioursAgriculture.HarvestTree,
            taskGroup: taskGroupRepo.Get("Agriculture"));
    }

    /// <summary>
    /// Uses exact, case-sensitive string equality. The null-conditional treats a null entry as a
    /// non-match.
    /// </summary>
    public bool Contains([NotNull] string name)
    {
        return this.tasks.Any(predicate: t => t?.name == name);
    }

    /// <summary>
    /// Requires exactly one match. For example, "Mine" gives a count of 1 and is returned. "mine"
    /// gives 0 and throws ArgumentException, as would any name registered twice. Call Contains
    /// first when a name may be absent.
    /// </summary>
    [NotNull]
    public TaskType Get([NotNull] string name)
    {
        if (name == null)
        {
            throw new ArgumentNullException(paramName: nameof(name));
        }

        // This query is deferred. Count and FirstOrDefault each enumerate the list again.
        var matches = this.tasks.Where(predicate: t => t?.name == name);

        if (matches.Count() != 1)
        {
            throw new ArgumentException(
                message: string.Format(
                    format: "TaskTypeInfo for name {0} not found (count = {1}).",
                    arg0: name,
                    arg1: matches.Count()));
        }

        return matches.FirstOrDefault();
    }

    /// <summary>
    /// Private, so entries can be added only while the constructor runs. No check for duplicate
    /// names is made here; Get reports duplicates later.
    /// </summary>
    private void Add(
        [NotNull] string name,
        [NotNull] TaskType.Gen generator,
        [NotNull] TaskGroupInfo taskGroup,
        bool idle = false)
    {
        this.tasks.Add(item: new TaskType(generator: generator, taskGroup: taskGroup, name: name, _idle: idle));
    }

    /// <summary>
    /// Returns a lazy query that matches tasks whose group == tg. Passing the instance that
    /// TaskGroupRepo returns is the reliable way to get matches.
    /// </summary>
    [NotNull]
    public IEnumerable<TaskType> ByGroup([NotNull] TaskGroupInfo tg)
    {
        return this.tasks.Where(predicate: t => t.taskGroup == tg);
    }
}
