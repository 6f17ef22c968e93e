/*
 * Completes when GetWorkshopPriority for the configured object type returns true on the named
 * actor's work preference.
 */
namespace Objectives{
    public class ObjSetActorTaskGroup : AbstractObjective{
        public override bool Done(){
            return exactSpawner.GetNamedObject<ActorCC>(info.ObjectID.NN("Object ID"))
                .workSystem.preference.GetWorkshopPriority(info.ObjectType.NN("?"));
        }
    }
}
