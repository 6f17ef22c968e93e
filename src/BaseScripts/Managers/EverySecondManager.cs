using Schedule;

[Bind]
public class EverySecondManager : GenericRepeatManager
{
    public EverySecondManager() : base(1f)
    {
    }
}

[Bind]
public class EverySecondSecondManager : GenericRepeatManager
{
    public EverySecondSecondManager() : base(2f)
    {
    }
}

[Bind]
public class EveryFifthSecondManager : GenericRepeatManager
{
    public EveryFifthSecondManager() : base(5f)
    {
    }
}

[Bind]
public class EveryQuarterSecondManager : GenericRepeatManager
{
    public EveryQuarterSecondManager() : base(0.25f)
    {
    }
}

[Bind]
public class EveryThirdMinuteManager : GenericRepeatManager
{
    public EveryThirdMinuteManager() : base(3 * 60)
    {
    }
}
