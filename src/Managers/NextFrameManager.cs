
/// <summary>
/// Concrete deferral managers bound as new components, processing their queues every 1, 2 and 5
/// frames.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject)]
public class NextFrameManager : AbstractNextFrameManager
{
    public override int interval => 1;
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class NextFrameManager2 : AbstractNextFrameManager
{
    public override int interval => 2;
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class NextFrameManager5 : AbstractNextFrameManager
{
    public override int interval => 5;
}
