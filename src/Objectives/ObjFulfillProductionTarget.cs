/*
 * Objective completes when the injected production target tracker reports completion, with no
 * target object.
 */
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
	public class ObjFulfillProductionTarget : AbstractObjective
	{
		[Inject] [NotNull] private ProductionTargetTracker targetTracker;

		public override bool Done()
		{
			return targetTracker.Complete();
		}
	}
}
