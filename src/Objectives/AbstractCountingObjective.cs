/*
 * Counting objectives are done once Current() reaches or exceeds info.Target.
 */
namespace Objectives
{
	public abstract class AbstractCountingObjective : AbstractObjective
	{
		public override bool Done()
		{
			return Current() >= info.Target;
		}
	}
}
