/*
 * Shows stacked info panels for whichever game object is selected. Each panel type is built once
 * from the "ui/InfoBasePanel" resource, cached by type and hidden, either ahead of time by the
 * Initialize coroutine or on first use. When the selection changes, the panels shown for the
 * previous object are hidden, and each component or condition on the new object activates its
 * panel. The activated panel is initialised with that component and placed at a running y offset.
 * Destroying the selected object or removing its zone clears the selection. The order of the
 * checks decides the order in which panels are laid out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class InfoPanelController : MonoBehaviour
{
      [NotNull]
      [Inject]
      private DebugModeState debugModeState;

      [NotNull]
      [Inject]
      private DiContainer diContainer;

      [NotNull]
      [Inject]
      private Signal.InfoPanelNewSelection infoPanelNewSelection;

      [NotNull]
      [Inject]
      private Signal.SelectionChanged selectionChanged;

      [NotNull]
      [Inject]
      private Signal.ObjectDestroyed objectDestroyed;

      [NotNull]
      [Inject]
      private Signal.ZoneRemoved zoneRemoved;

      /// <summary>
      /// The object whose panels are shown; it is reset to null on every selection change and set
      /// again only when a new non-null object is selected.
      /// </summary>
      public GameObject                          selectedGameObject;
      /// <summary>
      /// Panels made visible for the current selection, in layout order, so the next selection
      /// change can hide exactly these.
      /// </summary>
      [NotNull] private readonly List<GameObject> currentPanels  = new List<GameObject>();
      /// <summary>
      /// One cached panel GameObject per panel type; panels are reused across selections, never
      /// rebuilt.
      /// </summary>
      [NotNull] private readonly Dictionary<Type, GameObject> storedPanels = new Dictionary<Type, GameObject>();
      /// <summary>
      /// Added after each panel's height when computing the next panel's y.
      /// </summary>
      public                     float                        gap = -24;
      /// <summary>
      /// Y position for the next panel; it is reset to 0 at the start of each selection.
      /// </summary>
      private                    float                        y;


      /// <summary>
      /// Runs after injection and subscribes the three selection-related handlers.
      /// </summary>
      [Inject]
      private void Init()
      {
            selectionChanged.Listen(OnSelect);
            objectDestroyed .Listen(Check);
            zoneRemoved     .Listen(CheckZone);
      }

      private void CheckZone([CanBeNull] ZoneCC zone)
      {
            // Only a removed zone that is the current selection clears the panels; other zones are
            // ignored.
            if (zone != null && zone.gameObject == selectedGameObject) OnSelect(null, null, null);
      }

      /// <summary>
      /// Fires for any destroyed object, but acts only when the selection itself is gone: Unity's
      /// == treats a destroyed object as null, so a destroyed selection clears the panels here.
      /// </summary>
      private void Check()
      {
            if (selectedGameObject == null) OnSelect(null, null, null);
      }

      /// <summary>
      /// Activates TPanel only if the object has a TComp component, passing that component as the
      /// panel's initialisation object.
      /// </summary>
      private void CheckCreate<TComp, TPanel>([NotNull] GameObject go) where TComp : class where TPanel : AbstractIPC
      {
            if (go == null) return;
            var comp = go.GetComponent<TComp>();
            if (comp.IsNotNull())
                  GetAndActivatePanel<TPanel>(comp);
      }

      /// <summary>
      /// Panel types not created by Initialize are built here on first request. Each call appends
      /// the panel to the current list and places it at y. For example, with y = 0, a panel of
      /// height 100 and gap -24, this panel sits at 0 and the next one at 76.
      /// </summary>
      private void GetAndActivatePanel<TPanel>([CanBeNull] object initobject = null) where TPanel : AbstractIPC
      {
            if (!storedPanels.ContainsKey(typeof(TPanel))) CreateNewPanel<TPanel>();

            var p = storedPanels[typeof(TPanel)];
            // A cached entry whose GameObject has been destroyed compares equal to null and ends
            // up here.
            if (p == null) throw new ArgumentNullException(nameof(p));
            currentPanels.Add(p);
            SetVisible(p, true);
            var panelcomp = p.GetComponent<TPanel>();
            if (panelcomp == null) throw new ArgumentNullException((nameof(panelcomp)));
            panelcomp.Initialize(initobject);
            var rectTransform = p.GetComponent<RectTransform>();
            if (rectTransform == null) throw new ArgumentNullException(nameof(rectTransform));
            rectTransform.localPosition = new Vector2(0, y);
            y                           += rectTransform.sizeDelta.y + gap;
      }

      /// <summary>
      /// Must run at most once per panel type: a second call for the same type makes
      /// storedPanels.Add throw, and the exception is rethrown wrapped with the type name.
      /// </summary>
      private void CreateNewPanel<TPanel>() where TPanel : AbstractIPC
      {
            try
            {
                  // Nullchecks
                  if (this == null) throw new NullReferenceException("this");

                  // Instantiate new Panel
                  var panel = Instantiate(Resources.Load<GameObject>("ui/InfoBasePanel"), transform);
                  if (panel == null) throw new ArgumentNullException(nameof(panel));

                  panel.name = typeof(TPanel).Name;
                  // SetVisible requires a GraphicRaycaster, so it has to be added before the panel
                  // is first hidden.
                  panel.AddComponent<GraphicRaycaster>();

                  // Instantiate Panel component
                  var panelcomp = diContainer.InstantiateComponent<TPanel>(panel);
                  if (panelcomp == null) throw new ArgumentNullException(nameof(panelcomp));

                  // Save Panel
                  storedPanels.Add(typeof(TPanel), panel);

                  // empty deactivated UI
                  panelcomp.UpdateUI();
                  // Every panel starts hidden until a selection activates it.
                  SetVisible(panel, false);
            }
            catch (Exception e)
            {
                  throw new Exception($"Error initialising panel for {typeof(TPanel)}", e);
            }
      }

      /// <summary>
      /// When run as a coroutine, each yield null defers the next group of panel creations to the
      /// following frame, so about four panels are built per frame instead of all at once.
      /// </summary>
      [NotNull]
      public IEnumerator Initialize()
      {
            CreateNewPanel<PlayerClaimIPC>();
            CreateNewPanel<HarbourIPC>();
            CreateNewPanel<GenericIPC>();
            CreateNewPanel<HouseIPC>();
            yield return null;
            CreateNewPanel<HitpointIPC>();
            CreateNewPanel<ActorIPC>();
            CreateNewPanel<ColorZoneAssignmentIPC>();
            yield return null;
            CreateNewPanel<ShipIPC>();
            CreateNewPanel<PriorityIPC>();
            CreateNewPanel<CargoShipIPC>();
            CreateNewPanel<TrainIPC>();
            yield return null;
            CreateNewPanel<CarriageIPC>();
            CreateNewPanel<TrainFactoryIPC>();
            CreateNewPanel<CancellableIPC>();
            CreateNewPanel<LogisticsClientIPC>();
            yield return null;
            CreateNewPanel<TypeFilterIPC>();
            CreateNewPanel<ProductionStatusIPC>();
            CreateNewPanel<TrainStationIPC>();
            CreateNewPanel<UpgradeWorkshopIPC>();
            yield return null;
            CreateNewPanel<ProductionSelectorIPC>();
            CreateNewPanel<ConstructionStatusIPC>();
            CreateNewPanel<MineableIPC>();
            CreateNewPanel<DisableableBuildingIPC>();
            yield return null;
            CreateNewPanel<EnemyClaimIPC>();
            CreateNewPanel<PetIPC>();
            CreateNewPanel<ItemIPC>();
            CreateNewPanel<RobotIPC>();
            yield return null;
            CreateNewPanel<FarmProductionSelectorIPC>();
            CreateNewPanel<PastureIPC>();
            CreateNewPanel<PastureAnimalIPC>();
            CreateNewPanel<NameIPC>();
            CreateNewPanel<ToolIPC>();
            CreateNewPanel<DebugIPC>();
            yield return null;
            CreateNewPanel<PlantIPC>();
            CreateNewPanel<ToolAndTaskAndWorkshopPriorityIPC>();
      }

      /// <summary>
      /// Hides a panel by scaling it to zero and disabling its raycaster, so it neither renders nor
      /// takes clicks; the GameObject itself stays active.
      /// </summary>
      private void SetVisible([NotNull] GameObject go, bool v)
      {
            if (go == null) return;
            go.GetComponentNotNull<GraphicRaycaster>().SetEnabled(v);
            var rectTransform = go.GetComponent<RectTransform>();
            if (rectTransform == null) throw new ArgumentNullException(nameof(rectTransform));
            rectTransform.localScale = v ? new Vector3(1, 1, 1) : new Vector3(0, 0, 0);
      }

      /// <summary>
      /// Handler for SelectionChanged; the tile and actor collections are ignored. Passing null for
      /// go just hides everything.
      /// </summary>
      private void OnSelect
      (
            [CanBeNull] GameObject            go,
            [CanBeNull] IEnumerable<Tile>     _,
            [CanBeNull] IEnumerable<ActorCC>  __
      )
      {
            // Clean old panels
            foreach (var p in currentPanels)
                  SetVisible(p, false);
            // Cleared before any new activation, so Check and CheckZone see no selection while the
            // old panels are gone.
            selectedGameObject = null;
            currentPanels.Clear();

            if (go != null)
                  ActivateMatchingInfoPanel(go);
      }

      /// <summary>
      /// Each matching check appends one panel below the previous one, so moving a line here
      /// changes where its panel appears.
      /// </summary>
      private void ActivateMatchingInfoPanel([NotNull] GameObject go)
      {
            this.selectedGameObject = go;
            y                       = 0;


            CheckCreate<PlayerClaimCC, PlayerClaimIPC>             (go);
            CheckCreate<EnemyClaimCC,  EnemyClaimIPC>              (go);
            CheckCreate<HarbourCC,     HarbourIPC>                 (go);
            CheckCreate<HouseCC,       HouseIPC>                   (go);
            CheckCreate<PastureAnimalCC, PastureAnimalIPC>         (go);
            CheckCreate<LocomotiveCC,  TrainIPC> (go);
            CheckCreate<CarriageCC,    CarriageIPC>   (go);
            CheckCreate<ShipCC,        ShipIPC>       (go);
            CheckCreate<CargoShipCC,   CargoShipIPC>  (go);
            CheckCreate<TrainFactoryCC, TrainFactoryIPC>(go);
            CheckCreate<BackerRaftCC,  BackerRaftIPC> (go);
            var actor = go.GetComponent<ActorCC>();
            // Only player-faction actors get these panels, and robots are left out of the priority
            // panel.
            if (actor != null && actor.faction == Faction.Player)
            {
                  if (!go.HasComponent<RobotCC>())
                        GetAndActivatePanel<ToolAndTaskAndWorkshopPriorityIPC>(go.GetComponent<ActorCC>());
                  GetAndActivatePanel<ToolIPC>(go.GetComponent<ActorCC>());
                  GetAndActivatePanel<ColorZoneAssignmentIPC>(go.GetComponent<ActorCC>());
            }

            // Mineable and item panels are chosen by a condition on the object rather than by a
            // component and receive the GameObject itself.
            if (go.CanBeMined()) GetAndActivatePanel<MineableIPC>(go);
            CheckCreate<IProductionSelection, ProductionSelectorIPC>(go);
            CheckCreate<ActorCC, ActorIPC>                          (go);
            CheckCreate<ITypeFilterOwner, TypeFilterIPC>            (go);
            CheckCreate<ICancelableByUI, CancellableIPC>            (go);
            CheckCreate<ToolCC, ToolIPC>                            (go);
            if (go.HasMeta() && go.GetObjectType().IsItem) GetAndActivatePanel<ItemIPC>(go);
            CheckCreate<PetCC,   PetIPC>  (go);
            CheckCreate<RobotCC, RobotIPC>(go);
            CheckCreate<IDisableableBuilding, DisableableBuildingIPC>(go);
            CheckCreate<HitpointCC, HitpointIPC>                     (go);
            CheckCreate<UpgradeWorkshopCC, UpgradeWorkshopIPC>       (go);
            CheckCreate<IProductionStatus, ProductionStatusIPC>      (go);
            CheckCreate<IFarmProductionSelection, FarmProductionSelectorIPC>(go);
            CheckCreate<PastureZoneCC, PastureIPC>                          (go);
            CheckCreate<ILogisticsClient, LogisticsClientIPC>               (go);
            CheckCreate<ConstructionJobCC, ConstructionStatusIPC>           (go);
            CheckCreate<PlantCC, PlantIPC>(go);
            CheckCreate<VeinCC,  VeinIPC> (go);
            CheckCreate<TrainStationCC,  TrainStationIPC>(go);
            CheckCreate<IPriorityOwner,  PriorityIPC>    (go);

            // Any object with meta gets the generic panel, placed after all type-specific panels.
            if (go.HasMeta()) GetAndActivatePanel<GenericIPC>(go);
            CheckCreate<INameOwner, NameIPC>(go);

            // Fired only after every panel for the new selection has been initialised and placed.
            infoPanelNewSelection.Fire();
      }
}
