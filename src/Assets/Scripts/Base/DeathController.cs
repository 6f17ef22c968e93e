/*
 * Fades out a dead object. Start switches to the Dead animation and removes the navmesh agent.
 * Each frame then lowers the model's alpha, and the object is destroyed once progress reaches 1.
 */
using System;
using Zenject;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class DeathController : MonoBehaviour, ISerializeComponent, IDynamicRepo {
	[Inject]
	[NotNull]
	private ObjectDestroyer objectDestroyer;

	[Inject]
	[NotNull]
	private TransparencyManager transparencyManager;

	public float deathProgress;
	private void Start() {
		base.gameObject.GetComponent<AnimationCC>()?.SetAnimation("Dead");
		ExtGameObjectComponents.SafeRemoveComponent<UnityEngine.AI.NavMeshAgent>(base.gameObject);
	}

	private void Update() {
		// At the default 0.5 per second the fade takes two seconds. Alpha is (1 − progress) × the
		// model alpha, so progress 0.25 with alpha 0.8 gives 0.6.
		deathProgress += deathPerSecond * Time.deltaTime;
		TransparencyManager transparencyManager = this.transparencyManager;
		GameObject gameObject = base.gameObject;
		bool immediately = true;
		transparencyManager.MakeTransparent(gameObject, (1f - deathProgress) * ExtMetaGameObject.GetObjectType(base.gameObject).modelInfo.Alpha, in immediately);
		if (deathProgress >= 1f) {
			objectDestroyer.Destroy(base.gameObject, true);
		}
	}
	public float deathPerSecond = 0.5f;
}
