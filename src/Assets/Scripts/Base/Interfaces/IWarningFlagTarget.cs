using UnityEngine;

public interface IWarningFlagTarget
{
    /// <summary>
    /// Should return true if a warning is active. The function should return a useful error message.
    /// </summary>
    (bool warning, string warningReason) Warning();

    /// <summary>
    /// Should return the position of the warning flag
    /// </summary>
    /// <returns></returns>
    Vector3 WarningFlagPosition();
}
