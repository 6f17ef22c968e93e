/*
 * Starts every ObjectMeshCombiner found in the scene, then yields once per frame until all of them
 * are gone, so a coroutine can wait for the whole combine pass.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectMeshCombinerStarter
{
	[NotNull]
	public IEnumerator StartAndWaitForCompletion()
	{
		ObjectMeshCombiner[] combiners = ObjectMeshCombiner.FindObjectsOfType<ObjectMeshCombiner>().NN("?");
		foreach (ObjectMeshCombiner item in combiners.Where((ObjectMeshCombiner c) => c != null))
		{
			item.BeginCombinationProcess();
		}
		// Destroyed Unity objects compare equal to null, so this loop ends only when each found
		// combiner has been destroyed.
		while (combiners.Any((ObjectMeshCombiner c) => c != null))
		{
			yield return null;
		}
	}
}
