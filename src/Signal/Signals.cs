/*
 * Declares the game's Zenject signal types and registers them with a DiContainer. Signals built on
 * Signal<TSelf, ...> carry the listed parameter types, in order, whenever they are fired. The many
 * classes deriving from DynamicSignal carry no payload and are told apart only by their own type.
 * SignalInitializer.Initialize declares each of them on the container it is given; that is what
 * lets the signals be injected and fired from that container.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Signal {
    /// <summary>
    /// Carries a single string payload.
    /// </summary>
    public class LoadingPhaseChanged : Signal<LoadingPhaseChanged, string> {}


    /// <summary>
    /// Carries one MessageInfo to every listener.
    /// </summary>
    public class EventHappened : Signal<EventHappened, MessageInfo> {}
    public class TutorialMessage : Signal<EventHappened, MessageInfo> {}

    /// <summary>
    /// Parameters in order: a string, a world position, a rotation and an ObjectType.
    /// </summary>
    public class ParticleColorEvent : Signal<ParticleColorEvent, string, Vector3, Quaternion, ObjectType> {}

    /// <summary>
    /// Carries the ZoneCC involved as its only argument.
    /// </summary>
    public class ZoneRemoved : Signal<ZoneRemoved,ZoneCC> {}

    /// <summary>
    /// SoundEvent and AmbienceEvent share the same shape: a string followed by a GameObject.
    /// </summary>
    public class SoundEvent : Signal<SoundEvent, string, GameObject> {}
    public class AmbienceEvent : Signal<AmbienceEvent, string, GameObject> {}

    /// <summary>
    /// Carries one string.
    /// </summary>
    public class InputBroadcast : Signal<InputBroadcast, string>{}
    /// <summary>
    /// Carries the ObjectiveGroup as its only argument.
    /// </summary>
    public class StartObjectiveGroup : Signal<StartObjectiveGroup, ObjectiveGroup>{}
    /// <summary>
    /// Carries the ClaimCC, unlike ClaimColorChanged below, which is parameterless.
    /// </summary>
    public class ClaimColorChangedWithSource : Signal<ClaimColorChangedWithSource, ClaimCC> {}

    /// <summary>
    /// Carries two strings, in the order they are passed to Fire.
    /// </summary>
    public class VictoryEvent : Signal<VictoryEvent, string, string> {}

    /// <summary>
    /// FailEvent and CritEvent each pass only the ActorCC concerned.
    /// </summary>
    public class FailEvent : Signal<FailEvent, ActorCC> {}
    public class CritEvent : Signal<CritEvent, ActorCC> {}

    /// <summary>
    /// Parameters in order: a position, a float and a string.
    /// </summary>
    public class SmokeCloudEvent : Signal<SmokeCloudEvent, Vector3, float, string> {}

    /// <summary>
    /// Passes a GameObject plus lists of tiles and actors. The lists are references, so listeners
    /// see the same list instances the sender holds.
    /// </summary>
    public class SelectionChanged : Signal<SelectionChanged, GameObject, List<Tile>, List<ActorCC>> {}
    public class BordersChanged : Signal<BordersChanged, ClaimCC> {}

    /// <summary>
    /// Carries a single bool.
    /// </summary>
    public class ToggleUIVisibility : Signal<ToggleUIVisibility, bool> {}

    /// <summary>
    /// These subclasses derive from DynamicSignal, which is declared a few lines below; declaration
    /// order inside a C# namespace does not matter.
    /// </summary>
    public class ActorDied : DynamicSignal{}
    public class ObjectDestroyed : DynamicSignal {}
    public class EnemyClaimStateChanged : DynamicSignal {}
    public class UIActionChanged : DynamicSignal {}

    /// <summary>
    /// Parameterless base: its self type argument is DynamicSignal itself, so every subclass
    /// inherits Signal&lt;DynamicSignal&gt; rather than naming its own type.
    /// </summary>
    public class DynamicSignal : Signal<DynamicSignal>{}
    public class ClaimColorChanged : DynamicSignal {}
    public class PowerLineBuilt : DynamicSignal {}
    public class MapWon : DynamicSignal {}
    public class ColonistManagementPageChanged : DynamicSignal {}
    public class ShipCargoChanged : DynamicSignal {}
    public class TaskPriorityChanged : DynamicSignal {}
    public class WorkshopPriorityChanged : DynamicSignal {}
    public class NameChanged : DynamicSignal {}
    public class ToolChanged : DynamicSignal {}
    public class TamingStateChanged : DynamicSignal {}
    public class ProductionChanged : DynamicSignal {}
    public class AcceptedGoodsChanged : DynamicSignal {}
    public class TrainStatusChanged : DynamicSignal {}
    public class TrackLayerStateChanged : DynamicSignal {}
    public class BuildableOptionsChanged : DynamicSignal {}
    public class SkirmishSettingsChanged : DynamicSignal {}
    public class GameSettingsChanged : DynamicSignal {}
    public class HouseInhabitantsChanged : DynamicSignal {}
    public class HoverTileChanged : DynamicSignal {}
    public class TrainScheduleChanged : DynamicSignal {}
    public class RobotModeChanged : DynamicSignal { }
    public class RoadCountChanged : DynamicSignal { }
    public class EveryQuarterSecond : DynamicSignal { }
    public class EverySecond : DynamicSignal { }
    public class CombatStateChanged : DynamicSignal { }
    public class EveryFifthSecond: DynamicSignal { }
    public class EverySecondSecond: DynamicSignal { }
    public class InvalidateLogisticsPaths: DynamicSignal { }
    public class BuildingActivationChanged: DynamicSignal { }
    public class TrainStationModeChanged: DynamicSignal { }
    public class InventoryTrackerTypeAdded: DynamicSignal { }
    public class InventoryTrackerUpdate : DynamicSignal { }
    public class ClearWorldRequest : DynamicSignal { }
    public class CargoShipModeChanged : DynamicSignal { }
    public class ArrowUpdateRequest : DynamicSignal { }
    public class SettlerColorAssignmentChanged : DynamicSignal { }
    public class InfoPanelNewSelection : DynamicSignal { }
    public class PriorityChanged : DynamicSignal { }
    public class ForceVisibilityUpdate : DynamicSignal { }
    public class ItemLoadedOntoShip : DynamicSignal { }
    public class ItemUnLoadedFromShip : DynamicSignal { }
    public class RallyStateChange : DynamicSignal { }
    public class GameSpeedChanged : DynamicSignal { }
    public class TrackCountChanged : DynamicSignal { }
    public class BuildingCategoryChanged : DynamicSignal { }
    public class BuildingPlaced : DynamicSignal { }
    public class ZoneTilesChanged : DynamicSignal { }
    public class SelectedFileChanged : DynamicSignal { }
    public class BuildingRotated : DynamicSignal { }
    public class HitpointsChanged : DynamicSignal { }
    public class ChangeInventoryMode : DynamicSignal { }
    public class MiningTaskExecuted : DynamicSignal { }
    public class WarningFlagSpawnedOrRemoved : DynamicSignal { }
    public class MultiPageIPCPageChange: DynamicSignal { }
    /// <summary>
    /// Unlike most neighbours, ConveyorBeltBuilt carries the ConveyorBeltCC, while
    /// OverheadConveyorBuilt next to it is parameterless.
    /// </summary>
    public class ConveyorBeltBuilt: Signal<ConveyorBeltBuilt, ConveyorBeltCC> { }
    public class OverheadConveyorBuilt: DynamicSignal { }
    public class CampaignLoadoutChanged : DynamicSignal { }

    /// <summary>
    /// Holds only a static method and no state, so it can be called before any container-resolved
    /// object exists.
    /// </summary>
    public class SignalInitializer {
        /// <summary>
        /// Throws ArgumentNullException on a null container. Every signal class in this file except
        /// the DynamicSignal base is declared here, so a newly added signal type also needs its own
        /// DeclareSignal line here to be available from this container.
        /// </summary>
        public static void Initialize([NotNull] DiContainer Container) {
            if (Container == null) throw new ArgumentNullException(nameof(Container));
            // Each call adds one independent binding, so the order of these lines has no effect.
            Container.DeclareSignal<CampaignLoadoutChanged>();
            Container.DeclareSignal<CargoShipModeChanged>();
            Container.DeclareSignal<CombatStateChanged>();
            Container.DeclareSignal<ConveyorBeltBuilt>();
            Container.DeclareSignal<EnemyClaimStateChanged>();
            Container.DeclareSignal<EveryFifthSecond>();
            Container.DeclareSignal<EverySecondSecond>();
            Container.DeclareSignal<HitpointsChanged>();
            Container.DeclareSignal<HoverTileChanged>(); 
            Container.DeclareSignal<InvalidateLogisticsPaths>();
            Container.DeclareSignal<MapWon>();
            Container.DeclareSignal<MiningTaskExecuted>();
            Container.DeclareSignal<MultiPageIPCPageChange>();
            Container.DeclareSignal<NameChanged>();
            Container.DeclareSignal<RobotModeChanged>();
            Container.DeclareSignal<SelectedFileChanged>();
            Container.DeclareSignal<StartObjectiveGroup>();
            Container.DeclareSignal<TrainScheduleChanged>();
            Container.DeclareSignal<VictoryEvent>();
            Container.DeclareSignal<WarningFlagSpawnedOrRemoved>();
            Container.DeclareSignal<AcceptedGoodsChanged>();
            Container.DeclareSignal<ActorDied>();
            Container.DeclareSignal<AmbienceEvent>();
            Container.DeclareSignal<ArrowUpdateRequest>();
            Container.DeclareSignal<BordersChanged>();
            Container.DeclareSignal<BuildableOptionsChanged>();
            Container.DeclareSignal<BuildingActivationChanged>();
            Container.DeclareSignal<BuildingCategoryChanged>();
            Container.DeclareSignal<BuildingPlaced>();
            Container.DeclareSignal<BuildingRotated>();
            Container.DeclareSignal<ChangeInventoryMode>();
            Container.DeclareSignal<ClaimColorChanged>();
            Container.DeclareSignal<ClaimColorChangedWithSource>();
            Container.DeclareSignal<ClearWorldRequest>();
            Container.DeclareSignal<ColonistManagementPageChanged>();
            Container.DeclareSignal<CritEvent>();
            // Both EventHappened and TutorialMessage are declared as separate signal types.
            Container.DeclareSignal<EventHappened>();
            Container.DeclareSignal<EverySecond>();
            Container.DeclareSignal<EveryQuarterSecond>();
            Container.DeclareSignal<FailEvent>();
            Container.DeclareSignal<ForceVisibilityUpdate>();
            Container.DeclareSignal<GameSettingsChanged>(); 
            Container.DeclareSignal<GameSpeedChanged>();
            Container.DeclareSignal<HouseInhabitantsChanged>();
            Container.DeclareSignal<InfoPanelNewSelection>();
            Container.DeclareSignal<InputBroadcast>();
            Container.DeclareSignal<InventoryTrackerTypeAdded>();
            Container.DeclareSignal<InventoryTrackerUpdate>();
            Container.DeclareSignal<ItemLoadedOntoShip>();
            Container.DeclareSignal<ItemUnLoadedFromShip>(); 
            Container.DeclareSignal<LoadingPhaseChanged>();
            Container.DeclareSignal<OverheadConveyorBuilt>();
            Container.DeclareSignal<ParticleColorEvent>();
            Container.DeclareSignal<PowerLineBuilt>();
            Container.DeclareSignal<PriorityChanged>();
            Container.DeclareSignal<ProductionChanged>();
            Container.DeclareSignal<RallyStateChange>();
            Container.DeclareSignal<RoadCountChanged>();
            Container.DeclareSignal<SelectionChanged>();
            Container.DeclareSignal<SettlerColorAssignmentChanged>(); 
            Container.DeclareSignal<ShipCargoChanged>();
            Container.DeclareSignal<SkirmishSettingsChanged>();
            Container.DeclareSignal<SmokeCloudEvent>();
            Container.DeclareSignal<SoundEvent>();
            Container.DeclareSignal<TamingStateChanged>();
            Container.DeclareSignal<TaskPriorityChanged>();
            Container.DeclareSignal<ToggleUIVisibility>();
            Container.DeclareSignal<ToolChanged>();
            Container.DeclareSignal<TrackCountChanged>();
            Container.DeclareSignal<TrackLayerStateChanged>();
            Container.DeclareSignal<TrainStationModeChanged>();
            Container.DeclareSignal<ObjectDestroyed>();
            Container.DeclareSignal<TrainStatusChanged>();
            Container.DeclareSignal<TutorialMessage>();
            Container.DeclareSignal<UIActionChanged>();
            Container.DeclareSignal<WorkshopPriorityChanged>();
            Container.DeclareSignal<ZoneRemoved>();
            Container.DeclareSignal<ZoneTilesChanged>();
        }
    }
}
