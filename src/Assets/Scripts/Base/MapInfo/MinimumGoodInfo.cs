/*
 * Serializable map-modifier component that only stores the tutorial goods list as raw text;
 * nothing here parses or validates it.
 */
using System;
using Zenject;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;

[Serializable]
[Documentation("Minimum goods to ensure (tutorials).", DocumentationAttribute.EInfoType.MapModifier)]
public class MinimumGoodInfo : ComponentInfo
{
    [Documentation("List of goods, e.g. 5*log,5*minedrock.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Goods;
}
