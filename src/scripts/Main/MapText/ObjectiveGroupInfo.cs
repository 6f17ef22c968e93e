/*
 * Map data for one group of objectives. The strings hold the group's text and its links to other
 * groups, and the numbers set delays and the tutorial index.
 */
using System;

[Serializable]
[DocumentationAttribute("A group of objectives (e.g. setup a workshop). ", DocumentationAttribute.EInfoType.MapModifier)]
public class ObjectiveGroupInfo : ComponentInfo {
    [DocumentationAttribute("Description string of this objective group.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Description;
    [DocumentationAttribute("String to display when objective group is complete.", DocumentationAttribute.EInfoType.Unspecified)]
    public string OutroText;
    [DocumentationAttribute("String to display on loading screen.", DocumentationAttribute.EInfoType.Unspecified)]
    public string IntroText;
    [DocumentationAttribute("ID of this group (use in related ObjectiveInfos).", DocumentationAttribute.EInfoType.Unspecified)]
    public string GroupID;
    [DocumentationAttribute("Wait for group with this id befor beginning this group.", DocumentationAttribute.EInfoType.Unspecified)]
    public string WaitFor;
    [DocumentationAttribute("Buttons to unlock when this group begins.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] UnlockButtons;
    [DocumentationAttribute("Wait for x seconds before showing this group. ", DocumentationAttribute.EInfoType.Unspecified)]
    public int WaitForSeconds;
    [DocumentationAttribute("Optional objective group, can complete map without doing this.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Bonus;
    [DocumentationAttribute("Number of this tutorial. Leave at -1 if no tutorial.", DocumentationAttribute.EInfoType.Unspecified)]
    public int TutorialNum = -1;
}
