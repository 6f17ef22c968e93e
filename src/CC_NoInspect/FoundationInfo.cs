using System;

[Serializable]
[Documentation(Info = "Info for foundations (make a tile buildable).", Type = Documentation.EInfoType.Building)]
public class FoundationInfo : ComponentInfo {
}
