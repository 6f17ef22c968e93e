/// <summary>
/// Contract for objects holding an integer priority that can be set and read.
/// </summary>
public interface IPriorityOwner
{
    void SetPriority(int val);

    int GetPriority();
}
