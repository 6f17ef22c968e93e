/*
 * Builds one shared list that pairs every item type, hidden ones included, with quality 0; tool
 * items come last and also get entries for qualities 1 and 2.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ItemTypesWithQuality : List<(ObjectType, int)>
{
	[Inject]
	void Init([NotNull] ObjectTypeRepo r)
	{
		foreach (var o in r.objecttypes.Values.Where(ot => ot != null && ot.IsItem).OrderBy(ot => ot.toolInfo != null))
		{
			Add((o, 0));
			if (o.toolInfo != null)
			{
				Add((o, 1));
				Add((o, 2));
			}
		}
	}
}
