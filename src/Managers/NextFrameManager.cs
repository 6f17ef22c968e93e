using Schedule;

[Bind]
public class NextFrameManager : AbstractNextFrameManager
{
    public override int interval => 1;
}

[Bind]
public class NextFrameManager2 : AbstractNextFrameManager
{
    public override int interval => 2;
}

[Bind]
public class NextFrameManager5 : AbstractNextFrameManager
{
    public override int interval => 5;
}
