/*
 * Builds one shared list of item types that are visible to the user, taken from the repository
 * when injection runs; types without tool info come before those with it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ItemTypes : List<ObjectType>
{
	[Inject]
	void Init([NotNull] ObjectTypeRepo r)
	{
		foreach (var o in r.objecttypes.Values.Where(ot => ot != null && ot.IsItem && !ot.InvisibleToUser)
			.OrderBy(ot => ot.toolInfo != null))
		{
			Add(o);
		}
	}
}
