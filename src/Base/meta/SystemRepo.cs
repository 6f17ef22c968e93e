/*
 * Connects game objects to the meta systems that track them. For each component description of an
 * object's type that names a system type, that system is resolved from the container, and the
 * object is registered with it or removed from it. A resolved value that is not a
 * MetaAbstractSystem throws.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class SystemRepo
{
	[Inject]
	[NotNull]
	private DiContainer diContainer;

	public void Register([NotNull] GameObject go)
	{
		if (go == null)
		{
			throw new ArgumentNullException("go");
		}
		ObjectType objectType = go.GetObjectType();
		foreach (ComponentInfo element in objectType.elements)
		{
			if (element.SystemType != null)
			{
				if (!(diContainer.Resolve(element.SystemType) is MetaAbstractSystem metaAbstractSystem))
				{
					throw new NullReferenceException("system");
				}
				metaAbstractSystem.Register(element, go);
			}
		}
	}

	public void UnRegister([NotNull] GameObject go)
	{
		if (go == null)
		{
			throw new ArgumentNullException("go");
		}
		ObjectType type;
		try
		{
			// Objects whose meta data cannot be read are skipped silently instead of failing the
			// removal.
			type = go.Meta().type;
		}
		catch (Exception)
		{
			return;
		}
		foreach (ComponentInfo element in type.elements)
		{
			if (element.SystemType != null)
			{
				if (!(diContainer.Resolve(element.SystemType) is MetaAbstractSystem metaAbstractSystem))
				{
					throw new NullReferenceException("system");
				}
				metaAbstractSystem.UnRegister(go);
			}
		}
	}
}
