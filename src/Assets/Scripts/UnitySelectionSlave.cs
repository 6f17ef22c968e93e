using System;
using System.Linq;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 1, false)]
public class UnitySelectionSlave
{
}
