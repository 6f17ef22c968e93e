/*
 * A single injected list of enemy camp entries, shared through its binding.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class EnemyCampRepo : List<EnemyCampInfo>
{
}
