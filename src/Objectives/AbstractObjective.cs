/*
 * Base class for objectives: Init stores the ObjectiveInfo and checks injections, Update latches
 * the done flag from the subclass's Done(), and TextGen and DescGen build localized texts from the
 * info. Both pass positional arguments to keys built from info.Type, so argument order must match
 * the localized templates.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
	public abstract class AbstractObjective
	{
		/// <summary>
		/// Once set by Update it stays true, and Done() is not evaluated again.
		/// </summary>
		public bool done;
		[CheckInjection] [NotNull] public ObjectiveInfo info;

		[Inject] [NotNull] protected Localization localization;
		[Inject] [NotNull] protected ObjectTypeRepo objectTypeRepo;

		/// <summary>
		/// When non-empty, DescGen passes this instead of the task group icon.
		/// </summary>
		protected string additionalString = "";
		[Inject] [NotNull] protected TaskGroupRepo taskGroupRepo;
		[Inject] [NotNull] protected ExactSpawner exactSpawner;

		public abstract bool Done();

		public virtual bool HasTarget()
		{
			return false;
		}

		[CanBeNull]
		public virtual GameObject Target()
		{
			return null;
		}

		/// <summary>
		/// Must run before the text builders, which read info; a null argument throws before the
		/// injection check.
		/// </summary>
		public void Init([NotNull] ObjectiveInfo _info)
		{
			info = _info ?? throw new ArgumentNullException(nameof(_info));
			InjectionChecker.CheckInjection(this);
		}

		public virtual int Current()
		{
			return 0;
		}

		public virtual string TextGen()
		{
			var typeObject1 = !String.IsNullOrEmpty(info.ObjectType) ? objectTypeRepo.Get(info.ObjectType).localizedName : "";
			var typeObject2 = !String.IsNullOrEmpty(info.TaskGroup) ? taskGroupRepo.Get(info.TaskGroup).LocalizedName : "";

			string icon;
			// Target 3, for example, looks up UI.Color3.
			if (!String.IsNullOrEmpty(info.TaskGroup))
				icon = taskGroupRepo.Get(info.TaskGroup).Icon;
			else if (info.Target > 0)
				icon = localization.Get($"UI.Color{info.Target}"); // support checkcolor objective
			else
				icon = "";

			GetNamedObjectTypes(out var typeObjectId1, out var typeObjectId2);
			// Argument order: object type name, current, target, task group name, both raw IDs,
			// both named-object names, icon.
			return localization.Get("Objective." + info.Type, typeObject1, Current().ToString(), info.Target.ToString(),
				typeObject2, info.ObjectID, info.Object2ID, typeObjectId1, typeObjectId2,
				icon);
		}

		/// <summary>
		/// Each ID gives its type name if the object has meta, else a zone name if it has a ZoneCC,
		/// else "?"; an empty ID also gives "?".
		/// </summary>
		private void GetNamedObjectTypes(out string typeObject1, out string typeObject2)
		{
			typeObject1 = "?";
			if (!string.IsNullOrEmpty(info.ObjectID))
			{
				var namedObject = exactSpawner.GetNamedObject(info.ObjectID);
				if (namedObject.HasMeta())
				{
					typeObject1 = namedObject.GetObjectType().localizedName;
				}
				else if (namedObject.GetComponent<ZoneCC>() != null)
				{
					typeObject1 = namedObject.GetComponentNotNull<ZoneCC>().GetLocalizedZoneName();
				}
				else
				{
					typeObject1 = "?";
				}
			}

			typeObject2 = "?";
			if (!string.IsNullOrEmpty(info.Object2ID))
			{
				var namedObject = exactSpawner.GetNamedObject(info.Object2ID);
				if (namedObject.HasMeta())
				{
					typeObject2 = namedObject.GetObjectType().localizedName;
				}
				else if (namedObject.GetComponent<ZoneCC>() != null)
				{
					typeObject2 = namedObject.GetComponentNotNull<ZoneCC>().GetLocalizedZoneName();
				}
				else
				{
					typeObject2 = "?";
				}
			}
		}

		public virtual string DescGen()
		{
			var typeObject1 = !String.IsNullOrEmpty(info.ObjectType) ? objectTypeRepo.Get(info.ObjectType).localizedName : "";
			var typeObject2 = !String.IsNullOrEmpty(info.TaskGroup) ? taskGroupRepo.Get(info.TaskGroup).LocalizedName : "";

			GetNamedObjectTypes(out var typeObjectId1, out var typeObjectId2);
			var icon = !String.IsNullOrEmpty(info.TaskGroup) ? taskGroupRepo.Get(info.TaskGroup).Icon : "";
			
			// Unlike TextGen, the seventh argument is additionalString or the icon, and the
			// named-object names come after it.
			return localization.Get("Objective." + info.Type + ".Desc", typeObject1, Current().ToString(),
				info.Target.ToString(), typeObject2, info.ObjectID, info.Object2ID,
				additionalString != "" ? additionalString : icon, typeObjectId1, typeObjectId2);
		}

		public void Update()
		{
			if (!done && Done())
				done = true;
		}
	}
}
