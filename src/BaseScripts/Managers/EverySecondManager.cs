
/// <summary>
/// Fixed-interval variants of GenericRepeatManager, each bound as a new component on its own
/// GameObject, passing its cycle length in seconds to the base constructor.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject)]
public class EverySecondManager : GenericRepeatManager
{
    public EverySecondManager() : base(1f)
    {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class EverySecondSecondManager : GenericRepeatManager
{
    public EverySecondSecondManager() : base(2f)
    {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class EveryFifthSecondManager : GenericRepeatManager
{
    public EveryFifthSecondManager() : base(5f)
    {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class EveryQuarterSecondManager : GenericRepeatManager
{
    /// <summary>
    /// A quarter-second cycle.
    /// </summary>
    public EveryQuarterSecondManager() : base(0.25f)
    {
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class EveryThirdMinuteManager : GenericRepeatManager
{
    /// <summary>
    /// The interval is in seconds, so 3 * 60 gives a 180-second cycle.
    /// </summary>
    public EveryThirdMinuteManager() : base(3 * 60)
    {
    }
}
