using System;

/// <summary>
/// A building that colonists work to generate power (e.g. a treadmill). Every tick of their work turns it one animation frame on.
/// </summary>
[Serializable]
public class PowerGeneratorCC : BuildingCC<PowerGeneratorInfo>
{
    public void GenerateTick()
    {
        var animationCC = GetComponent<AnimationCC>();
        if (animationCC != null)
        {
            animationCC.SetToNextFrame();
        }
    }
}
