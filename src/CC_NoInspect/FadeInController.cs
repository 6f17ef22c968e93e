/*
 * Advances a fade-in progress value each frame; on reaching 1, it applies the object's first model
 * prefab and removes itself.
 */
using UnityEngine;
using Zenject;

public class FadeInController : MonoBehaviour {
  public float fadeinPerSecond = 0.1f;

  public float fadeinProgress;

  [Inject] VoxelModel voxelModel;

  void Start() {
    Debug.Log("fade in gameObject.name = " + gameObject.name);
  }

  void Update() {
    // At the default rate of 0.1 per second, this takes ten seconds.
    fadeinProgress += fadeinPerSecond * Time.deltaTime;
    if(fadeinProgress >= 1) {
      voxelModel.Apply(gameObject.Meta().type.modelInfo.GetPrefabs(0)[0].NN());
      Destroy(this);
    }
  }
}
