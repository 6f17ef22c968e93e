/// <summary>
/// The performance of a robot's work operation.
/// </summary>
public enum ERobotMode
{
    OFF,
    ECO,
    NORMAL,
    OVERCLOCKED,
}
