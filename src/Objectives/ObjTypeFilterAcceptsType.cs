/*
 * An objective that is met once the type filter on the object named by info.ObjectID accepts the
 * object type named by info.ObjectType. That named object is also the target.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Objectives
{
	public class ObjTypeFilterAcceptsType : AbstractObjective
	{
		public override bool HasTarget()
		{
			return true;
		}

		[CanBeNull]
		public override GameObject Target()
		{
			return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
		}

		public override bool Done()
		{
			var filterOwner = exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID")).GetComponent<ITypeFilterOwner>().NN("type filter owner " + info.ObjectID);
			var objectType = objectTypeRepo.Get(info.ObjectType.NN("objecttype"));
			return filterOwner.GetTypeFilter().AcceptsType(objectType);
		}
	}
}
