/*
 * Declares no members; only its Bind attribute, for the main scene.
 */
using System;
using System.Linq;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class UnitySelectionSlave
{
}
