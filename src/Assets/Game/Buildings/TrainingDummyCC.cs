/*
 * Training dummy building whose on/off state is one public flag that starts true and is flipped by
 * the toggle.
 */
using System;

[Serializable]
public class TrainingDummyCC : BuildingCC<TrainingDummyInfo>, IDisableableBuilding
{
    public bool active = true;
    public void ToggleBuildingEnabled()
    {
        this.active = !this.active;
    }

    public bool IsBuildingEnabled()
    {
        return this.active;
    }
}
