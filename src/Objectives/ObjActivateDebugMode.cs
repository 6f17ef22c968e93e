/*
 * Objective completes as soon as the player's settings have debug mode enabled.
 */
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
	public class ObjActivateDebugMode : AbstractObjective
	{
		[Inject] [NotNull] private PlayerSettings settings;

		public override bool Done()
		{
			return settings.Debug;
		}
	}
}
