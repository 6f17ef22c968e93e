/*
 * Configures a picker building whose instances are created as AutoFarmCC, with a Grove flag
 * choosing farm or grove.
 */
using System;

[Documentation("Adds the behavior of an automated farm.", DocumentationAttribute.EInfoType.Building)]
public class AutoFarmInfo : PickerInfo
{
    [Documentation("0 for farm, 1 for grove", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Grove;

    public override Type InstantiationType => typeof(AutoFarmCC);
}
