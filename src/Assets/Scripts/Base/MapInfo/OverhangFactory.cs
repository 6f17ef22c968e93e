/*
 * Places decorative overhang objects along tile borders. For every tile and every overhang rule
 * from OverhangRepo, it looks at the four orthogonal neighbours. Wherever a neighbour has the
 * rule's target tile type, an object of the rule's type is created on the source tile, rotated to
 * face that neighbour.
 */
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class OverhangFactory
{
    [Inject]
    [NotNull]
    OverhangRepo overhangRepo;

    [Inject]
    [NotNull]
    SimpleObjectCreator simpleObjectCreator;

    public void CreateOverhangsForTiles()
    {
        if(TileManager.tiles == null)
            throw new System.NullReferenceException("TileManager.tiles");
        Tile[,] array = TileManager.tiles;
        // Upper bounds are inclusive, hence the <= loop conditions below.
        int length = array.GetUpperBound(0);
        int length2 = array.GetUpperBound(1);
        for(int i = array.GetLowerBound(0); i <= length; i++)
        {
            for(int j = array.GetLowerBound(1); j <= length2; j++)
            {
                Tile t = array[i, j];
                CreateOverhangsForTile(t);
            }
        }
    }

    void CreateOverhangsForTile([NotNull] Tile t)
    {
        foreach(OverhangInfo oi in overhangRepo.GetInfos())
        {
            // Rotation by neighbour: y-1 → 270, y+1 → 90, x-1 → 0, x+1 → 180. A tile bordering
            // targets on two sides gets two objects. The ?. makes a null from TileManager.Get
            // count as no match.
            if(t != null && t.type == oi.from)
            {
                if(TileManager.Get(t.x, t.y - 1)?.type == oi.to)
                    CreateOverhang(oi.type, t.x, t.y, 270);
                if(TileManager.Get(t.x, t.y + 1)?.type == oi.to)
                    CreateOverhang(oi.type, t.x, t.y, 90);
                if(TileManager.Get(t.x - 1, t.y)?.type == oi.to)
                    CreateOverhang(oi.type, t.x, t.y);
                if(TileManager.Get(t.x + 1, t.y)?.type == oi.to)
                    CreateOverhang(oi.type, t.x, t.y, 180);
            }
        }
    }

    void CreateOverhang([NotNull] ObjectType type, float x, float y, float rot = 0)
    {
        // Height comes from the overhang type's model HeightOverride, not from the tile.
        simpleObjectCreator.Create(type, x, y, type.modelInfo.HeightOverride, rot);
    }
}
