/*
 * Builds the see-through preview object shown at the cursor while a building is being placed.
 * Create instantiates the prefab for the chosen variation and, when the type has workshop info,
 * attaches arrows at its input and output spots. It then applies transparency and, if the model
 * asks for it, adds one more IndicationArrow. The single bound instance is shared, and each call
 * returns a new object.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class BuildCursorGenerator
{
    [NotNull]
    [Inject]
    private ObjectTypeRepo objectTypeRepo;

    [NotNull]
    [Inject]
    private ObjectFactory objectFactory;

    [NotNull]
    [Inject]
    private VoxelInitializer voxelInitializer;

    [NotNull]
    [Inject]
    private SimpleObjectCreator simpleObjectCreator;

    [NotNull]
    [Inject]
    private TransparencyManager transparencyManager;

    [NotNull]
    public GameObject Create([NotNull] ObjectType type, int variation, int rotation)
    {
        if (type == null) throw new System.ArgumentNullException(nameof(type));
        GameObject go = voxelInitializer.Instantiate(type.modelInfo.PrefabFullForVariation(variation));
        if (go == null) throw new System.NullReferenceException(nameof(go));

        AutomaticWorkshopInfo ws = type.automaticWorkshopInfo;

        if (ws != null)
        {
            AddProductPlacementIndicator(go, ws, rotation);
        }

        // Runs after the spot arrows are parented to go, but before the ShowIndicationArrow arrow
        // is created.
        transparencyManager.MakeTransparent(go, .3f, true);


        if (type.modelInfo.ShowIndicationArrow)
        {
            objectFactory.Create(
                objectTypeRepo.Get("IndicationArrow"),
                0,
                0f,
                go,
                1f,
                0f,
                -1,
                Faction.Neutral,
                true);
        }

        return go;
    }

    private void AddProductPlacementIndicator(
        [NotNull] GameObject go,
        [NotNull]AbstractWorkshopInfo ws,
        int rotation
        )
    {
        // Only the x and z of each spot are used, so spot heights are ignored; every arrow gets
        // the same rotation.
        foreach (Vector3 spot in ws.InputSpots)
        {
            simpleObjectCreator.Create(
                objectTypeRepo.Get("IndicationArrow"),
                spot.x,
                spot.z,
                0,
                rotation
            ).SetParent(go);
        }

        // Output spots get the same arrow type as input spots, so the two kinds look alike.
        foreach (Vector3 spot in ws.OutputSpots)
        {
            simpleObjectCreator.Create(
                objectTypeRepo.Get("IndicationArrow"),
                spot.x,
                spot.z,
                0,
                rotation
            ).SetParent(go);
        }
    }
}
